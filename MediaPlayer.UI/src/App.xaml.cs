using System.Windows;
using MediaPlayer.Services;
using MediaPlayer.UI.ViewModels;
using Microsoft.Extensions.Logging;

namespace MediaPlayer.UI;

/// <summary>
/// Starts the player: creates the services, the main view model and the main window; on exit the
/// playback service, and libvlc with it, is released.
/// </summary>
public partial class App : Application
{
    private ILoggerFactory? _loggerFactory;
    private PlaybackService? _playback;

    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);
        LibVLCSharp.Shared.Core.Initialize();
        _loggerFactory = LoggerFactory.Create(builder => builder.AddDebug());
        _playback = new PlaybackService(_loggerFactory.CreateLogger<PlaybackService>());
        var viewModel = new MainViewModel(
            _playback,
            new SettingsService(),
            new PlaylistService(),
            new LibVlcVideo3DEngine(_playback, _loggerFactory.CreateLogger<LibVlcVideo3DEngine>()),
            _loggerFactory.CreateLogger<MainViewModel>());
        MainWindow = new MainWindow(viewModel);
        MainWindow.Show();
    }

    protected override void OnExit(ExitEventArgs e)
    {
        _playback?.Dispose();
        _loggerFactory?.Dispose();
        base.OnExit(e);
    }
}
