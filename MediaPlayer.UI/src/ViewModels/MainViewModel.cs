/*
 * Connects the main window's bindings to the playback service, the settings store, the playlist
 * file service and the 3D engine, and turns user commands into calls on them. Commands open media
 * into the Playlist collection, and each open ends in PlaySelectedAsync, which marks the current
 * item and refreshes tracks, media information and recent files. A 250 ms dispatcher timer and the
 * service's state and position events all lead to RefreshPlaybackState, which reads position,
 * duration, tracks and end-of-media from the player. Settings load asynchronously after
 * construction, so Settings holds a fresh AppSettings until the load finishes. The 3D properties
 * change a shared ThreeDRenderSettings object in place, so each change is followed by a batch of
 * explicit property notifications.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using LibVLCSharp.Shared;
using Microsoft.Extensions.Logging;
using MediaPlayer.Core;
using MediaPlayer.Helpers;
using MediaPlayer.Models;
using MediaPlayer.Settings;
using MediaPlayer.UI.Rendering3D;
using IVideo3DEngine = MediaPlayer.Core.IVideo3DEngine;
using ThreeDMode = MediaPlayer.Models.ThreeDMode;

namespace MediaPlayer.UI.ViewModels;

public sealed class MainViewModel : ObservableObject
{
    private readonly IPlaybackService _playback;
    private readonly IVideo3DEngine _video3DEngine;
    private readonly ISettingsService _settingsService;
    private readonly IPlaylistService _playlistService;
    private readonly ILogger<MainViewModel> _logger;
    /// <summary>
    /// A DispatcherTimer raises Tick on the dispatcher of the thread that created it. Every 250 ms
    /// it drives RefreshPlaybackState, so time, position and track lists update about four times a
    /// second even when the player raises no events.
    /// </summary>
    private readonly System.Windows.Threading.DispatcherTimer _timer = new()
    {
        Interval = TimeSpan.FromMilliseconds(250)
    };
    /// <summary>
    /// True only while RefreshPlaybackState writes SeekValue. This lets the SeekValue setter tell a
    /// position report from a user drag, so reporting the player's own position never seeks the
    /// player.
    /// </summary>
    private bool _isInternalPositionUpdate;
    /// <summary>
    /// Set once the end of the current item has been acted on, and cleared when the player leaves
    /// the Ended state, so each end starts one repeat however many events and ticks report it.
    /// </summary>
    private bool _isMediaEndHandled;
    private MediaItem? _selectedItem;
    private string _searchText = string.Empty;
    private string _statusText = "Ready";
    private AppSettings _settings = new();
    private VideoAdjustments _videoAdjustments = VideoAdjustments.Default;
    private AudioSettings _audioSettings = new();
    private SubtitleSettings _subtitleSettings = new();
    private ThreeDSettings _threeDSettings = new();
    private ThreeDRenderSettings _threeDRenderSettings = new();
    private MediaInformation _mediaInformation = new();
    private float _seekValue;
    private MediaTrackOption? _selectedAudioTrack;
    private MediaTrackOption? _selectedSubtitleTrack;
    /// <summary>
    /// Starts at 1.0, which is also an entry in PlaybackSpeeds, so the speed selector has a
    /// matching item before settings load.
    /// </summary>
    private double _selectedPlaybackSpeed = 1.0;
    private ThreeDMode _selectedThreeDMode;
    private PlaybackRepeatMode _repeatMode;
    private bool _shuffle;
    private MediaItem? _currentItem;
    private bool _isPlaylistPanelOpen;
    private bool _isAdvancedPanelOpen;
    private bool _isAdvancedPanelPinned;
    private bool _isVideoSectionExpanded = true;
    private bool _isPictureSectionExpanded;
    private bool _isThreeDSectionExpanded = true;
    private bool _isSimulatedThreeDSectionExpanded;
    private bool _isAudioSectionExpanded;
    private bool _isSubtitlesSectionExpanded;
    private bool _isInfoSectionExpanded;
    private RendererKind _selectedRendererKind;
    private bool _isSimpleTwoDToThreeDActive;
    /// <summary>
    /// True while a 3D render mode or input type change is being applied, and false again
    /// afterwards even if the change throws. Views can read it through IsUpdatingThreeDSelection.
    /// </summary>
    private bool _isUpdatingThreeDSelection;
    private string _directXRendererStatus = "DirectX renderer is experimental.";
    private string _threeDRendererStateText = "3D Renderer: Inactive";
    private string _audioSyncStatusText = "Audio sync: stable";
    private string _simpleTwoDToThreeDStatus = "3D engine disabled for now. 2D to 3D will be handled later.";

    public ObservableCollection<MediaItem> Playlist { get; } = [];
    public ObservableCollection<Bookmark> Bookmarks { get; } = [];
    public ObservableCollection<MediaTrackOption> AudioTracks { get; } = [];
    public ObservableCollection<MediaTrackOption> SubtitleTracks { get; } = [];
    /// <summary>
    /// Each choice pairs an enum value with its display label, and the list order is the order in
    /// which the choices are offered.
    /// </summary>
    public IReadOnlyList<RenderChoice<RendererKind>> RendererChoices { get; } =
    [
        new(RendererKind.LibVlc, "Normal Renderer: LibVLC Stable"),
        new(RendererKind.DirectX, "Experimental 3D Renderer: DirectX/Bitmap 3D")
    ];
    /// <summary>
    /// The fully qualified name picks the renderer's mode enum and not the Models ThreeDMode alias
    /// imported above.
    /// </summary>
    public IReadOnlyList<RenderChoice<MediaPlayer.UI.Rendering3D.ThreeDMode>> ThreeDRenderModeChoices { get; } =
    [
        new(MediaPlayer.UI.Rendering3D.ThreeDMode.Off, "Off"),
        new(MediaPlayer.UI.Rendering3D.ThreeDMode.Simulated2DTo3D, "Simulated 2D to 3D"),
        new(MediaPlayer.UI.Rendering3D.ThreeDMode.Stereoscopic3D, "Stereoscopic 3D")
    ];
    public IReadOnlyList<RenderChoice<ThreeDRenderInputType>> ThreeDInputChoices { get; } =
    [
        new(ThreeDRenderInputType.Normal2D, "Normal 2D"),
        new(ThreeDRenderInputType.SideBySide, "Side-by-Side"),
        new(ThreeDRenderInputType.TopBottom, "Top-Bottom")
    ];
    public IReadOnlyList<RenderChoice<StereoscopicOutputMode>> StereoscopicOutputChoices { get; } =
    [
        new(StereoscopicOutputMode.AnaglyphRedCyan, "Anaglyph Red/Cyan"),
        new(StereoscopicOutputMode.AnaglyphGreenMagenta, "Anaglyph Green/Magenta"),
        new(StereoscopicOutputMode.SideBySideFull, "Side-by-Side Full"),
        new(StereoscopicOutputMode.SideBySideHalf, "Side-by-Side Half"),
        new(StereoscopicOutputMode.TopBottomFull, "Top-Bottom Full"),
        new(StereoscopicOutputMode.TopBottomHalf, "Top-Bottom Half"),
        new(StereoscopicOutputMode.InterlacedRows, "Interlaced Rows"),
        new(StereoscopicOutputMode.InterlacedColumns, "Interlaced Columns"),
        new(StereoscopicOutputMode.LeftEyeOnly, "Left Eye Only"),
        new(StereoscopicOutputMode.RightEyeOnly, "Right Eye Only"),
        new(StereoscopicOutputMode.OriginalSplitView, "Original Split View")
    ];
    /// <summary>
    /// SelectedPlaybackSpeed accepts any double, so a DefaultPlaybackSpeed loaded from settings
    /// that is not in this list is still stored and passed on to the audio settings.
    /// </summary>
    public IReadOnlyList<double> PlaybackSpeeds { get; } = [0.5, 1.0, 1.25, 1.5, 2.0];

    /// <summary>
    /// Wires the commands, the filtered playlist view, the timer and the playback events, then
    /// starts InitializeAsync without awaiting it. The constructor therefore returns before
    /// settings are loaded.
    /// </summary>
    public MainViewModel(
        IPlaybackService playback,
        ISettingsService settingsService,
        IPlaylistService playlistService,
        IVideo3DEngine video3DEngine,
        ILogger<MainViewModel> logger)
    {
        _playback = playback;
        _video3DEngine = video3DEngine;
        _settingsService = settingsService;
        _playlistService = playlistService;
        _logger = logger;
        // Builds ten bands, each holding its position 0 to 9 as its index. ApplyAudioSettings
        // reads their Gain values in this same order into AudioSettings.EqualizerBands.
        EqualizerBands = new ObservableCollection<EqualizerBandViewModel>(
            new[] { "31", "62", "125", "250", "500", "1K", "2K", "4K", "8K", "16K" }
                .Select((label, index) => new EqualizerBandViewModel(label, index)));

        OpenFilesCommand = new AsyncRelayCommand(_ => OpenFilesAsync());
        OpenFolderCommand = new AsyncRelayCommand(_ => OpenFolderAsync());
        OpenStreamCommand = new AsyncRelayCommand(_ => OpenStreamAsync());
        PlayPauseCommand = new AsyncRelayCommand(_ => PlayPauseAsync());
        StopCommand = new AsyncRelayCommand(_ => StopPlaybackAsync());
        NextCommand = new AsyncRelayCommand(_ => PlayNextAsync());
        PreviousCommand = new AsyncRelayCommand(_ => PlayPreviousAsync());
        FrameCommand = new AsyncRelayCommand(_ => _playback.StepFrameAsync());
        ScreenshotCommand = new AsyncRelayCommand(_ => ScreenshotAsync());
        AddSubtitleCommand = new AsyncRelayCommand(_ => AddSubtitleAsync());
        SavePlaylistCommand = new AsyncRelayCommand(_ => SavePlaylistAsync());
        LoadPlaylistCommand = new AsyncRelayCommand(_ => LoadPlaylistAsync());
        ResetVideoCommand = new RelayCommand(_ => ResetVideo());
        ToggleThemeCommand = new RelayCommand(_ => ToggleTheme());
        BookmarkCommand = new RelayCommand(_ => AddBookmark());
        ClearPlaylistCommand = new RelayCommand(_ => ClearPlaylist());
        RemoveSelectedCommand = new RelayCommand(_ => RemoveSelected());
        PlaySelectedCommand = new AsyncRelayCommand(_ => PlaySelectedAsync());
        // The command parameter is the recent path. A parameter that is not a string becomes null,
        // and OpenRecentAsync returns at once for null or blank input.
        OpenRecentCommand = new AsyncRelayCommand(parameter => OpenRecentAsync(parameter as string));
        OpenFileLocationCommand = new RelayCommand(_ => OpenSelectedFileLocation());
        ToggleMuteCommand = new RelayCommand(_ => ToggleMute());
        // Each click moves the delay by 100 ms. ChangeAudioDelay and ChangeSubtitleDelay keep the
        // result between -5000 and 5000 ms.
        AudioDelayDownCommand = new RelayCommand(_ => ChangeAudioDelay(-100));
        AudioDelayUpCommand = new RelayCommand(_ => ChangeAudioDelay(100));
        SubtitleDelayDownCommand = new RelayCommand(_ => ChangeSubtitleDelay(-100));
        SubtitleDelayUpCommand = new RelayCommand(_ => ChangeSubtitleDelay(100));
        PreferencesCommand = new RelayCommand(_ => StatusText = "Open Preferences from the Tools menu.");
        ResetAudioCommand = new RelayCommand(_ => ResetAudio());
        ResetSubtitleCommand = new RelayCommand(_ => ResetSubtitle());
        ResetThreeDCommand = new RelayCommand(_ => ResetThreeD());
        ResetSimulatedThreeDCommand = new RelayCommand(_ => ResetSimulatedThreeD());
        ResetAllSettingsCommand = new RelayCommand(_ => ResetAllSettings());

        // The default view is shared with anything else bound to Playlist, so the filter applies
        // there too. FilterPlaylist reads SearchText again on every Refresh.
        PlaylistView = System.Windows.Data.CollectionViewSource.GetDefaultView(Playlist);
        PlaylistView.Filter = FilterPlaylist;
        // Any add, remove or clear re-runs the filter and re-raises PlaylistSummary, so the count
        // and total duration follow the list without callers notifying.
        Playlist.CollectionChanged += (_, _) =>
        {
            PlaylistView.Refresh();
            OnPropertyChanged(nameof(PlaylistSummary));
        };

        // The timer and both playback events end in the same refresh. The events go through
        // SafeRefreshPlaybackState because they may be raised off the UI thread.
        _timer.Tick += (_, _) => RefreshPlaybackState();
        _timer.Start();
        _playback.PlaybackStateChanged += (_, _) => SafeRefreshPlaybackState();
        _playback.PositionChanged += (_, _) => SafeRefreshPlaybackState();

        // The task is discarded. InitializeAsync catches every exception itself and puts the
        // message in StatusText.
        _ = InitializeAsync();
    }

    /// <summary>
    /// Returns the same player instance the playback service drives, so a bound video view shows
    /// what the service plays.
    /// </summary>
    public LibVLCSharp.Shared.MediaPlayer VlcMediaPlayer => _playback.MediaPlayer;

    public ObservableCollection<EqualizerBandViewModel> EqualizerBands { get; }

    public ICollectionView PlaylistView { get; }

    /// <summary>
    /// Each of these returns a new array of all values of its enum on every read, for use as item
    /// sources of selectors.
    /// </summary>
    public Array ThreeDModes => Enum.GetValues(typeof(ThreeDMode));
    public Array ThreeDRenderModes => Enum.GetValues(typeof(MediaPlayer.UI.Rendering3D.ThreeDMode));
    public Array RendererKinds => Enum.GetValues(typeof(RendererKind));
    public Array RepeatModes => Enum.GetValues(typeof(PlaybackRepeatMode));
    public Array AspectRatios => Enum.GetValues(typeof(VideoAspectRatio));
    public Array CropModes => Enum.GetValues(typeof(VideoCropMode));
    public Array Rotations => Enum.GetValues(typeof(VideoRotation));
    public Array ThreeDInputTypes => Enum.GetValues(typeof(ThreeDInputType));
    public Array StereoscopicFormats => Enum.GetValues(typeof(StereoscopicFormat));

    public MediaItem? SelectedItem
    {
        get => _selectedItem;
        set => SetProperty(ref _selectedItem, value);
    }

    public string SearchText
    {
        get => _searchText;
        set
        {
            if (SetProperty(ref _searchText, value))
            {
                PlaylistView.Refresh();
            }
        }
    }

    public string StatusText
    {
        get => _statusText;
        set => SetProperty(ref _statusText, value);
    }

    /// <summary>
    /// Uses a 0 to 1000 scale of the player's position fraction. A user value of 250 calls
    /// SeekAsync(0.25), and a reported position of 0.4 shows as 400.
    /// </summary>
    public float SeekValue
    {
        get => _seekValue;
        set
        {
            if (SetProperty(ref _seekValue, value) && !_isInternalPositionUpdate)
            {
                // The seek runs without being awaited, so the setter returns at once while the
                // slider keeps moving.
                _ = _playback.SeekAsync(value / 1000f);
            }
        }
    }

    /// <summary>
    /// Negative times from the player are raised to zero before formatting; for example, 3,725,000
    /// ms shows as 01:02:05.
    /// </summary>
    public string TimeText => $"{TimeSpan.FromMilliseconds(Math.Max(0, _playback.Time)):hh\\:mm\\:ss} / {TimeSpan.FromMilliseconds(Math.Max(0, _playback.Length)):hh\\:mm\\:ss}";
    public bool IsPlaying => _playback.IsPlaying;
    public AppSettings Settings
    {
        get => _settings;
        set => SetProperty(ref _settings, value);
    }
    public VideoAdjustments VideoAdjustments
    {
        get => _videoAdjustments;
        set => SetProperty(ref _videoAdjustments, value);
    }
    public AudioSettings AudioSettings
    {
        get => _audioSettings;
        set => SetProperty(ref _audioSettings, value);
    }
    public SubtitleSettings SubtitleSettings
    {
        get => _subtitleSettings;
        set => SetProperty(ref _subtitleSettings, value);
    }
    public ThreeDSettings ThreeDSettings
    {
        get => _threeDSettings;
        set => SetProperty(ref _threeDSettings, value);
    }
    /// <summary>
    /// The two dependents read from the settings object, so they are re-raised whenever the whole
    /// object is replaced.
    /// </summary>
    public ThreeDRenderSettings ThreeDRenderSettings
    {
        get => _threeDRenderSettings;
        set
        {
            if (SetProperty(ref _threeDRenderSettings, value))
            {
                OnPropertyChanged(nameof(ThreeDRenderStatusText));
                OnPropertyChanged(nameof(IsThreeDRenderDepthEnabled));
            }
        }
    }
    public MediaInformation MediaInformation
    {
        get => _mediaInformation;
        set => SetProperty(ref _mediaInformation, value);
    }

    public string PlayPauseText => IsPlaying ? "Pause" : "Play";
    public string MuteText => AudioSettings.IsMuted ? "Unmute" : "Mute";
    public bool HasSelectedItem => SelectedItem is not null;
    public string CurrentTitle => _currentItem?.Title ?? "No media loaded";
    public string? CurrentMediaSource => _currentItem?.Source;
    public bool IsMediaLoaded => _currentItem is not null;
    public bool IsEmptyStateVisible => !IsMediaLoaded;
    /// <summary>
    /// The custom image is used only when the option is on, the path is not blank and the file
    /// exists when the property is read. Otherwise it falls back to the packaged splash resource.
    /// NotifyImageSkinProperties re-raises this property so the existence check runs again.
    /// </summary>
    public string EmptyBackgroundImageSource
    {
        get
        {
            if (Settings.UseCustomBackgroundImage &&
                !string.IsNullOrWhiteSpace(Settings.CustomBackgroundImagePath) &&
                File.Exists(Settings.CustomBackgroundImagePath))
            {
                return Settings.CustomBackgroundImagePath;
            }

            return "pack://application:,,,/Assets/ReachVideoStudioSplash.png";
        }
    }
    /// <summary>
    /// Center and Tile both map to no stretching; Tile is told apart by IsBackgroundTileMode. Any
    /// other string, null included, gives UniformToFill.
    /// </summary>
    public System.Windows.Media.Stretch EmptyBackgroundStretch => Settings.BackgroundStretchMode switch
    {
        "Uniform" => System.Windows.Media.Stretch.Uniform,
        "Fill" => System.Windows.Media.Stretch.Fill,
        "Center" => System.Windows.Media.Stretch.None,
        "Tile" => System.Windows.Media.Stretch.None,
        _ => System.Windows.Media.Stretch.UniformToFill
    };
    public bool IsBackgroundTileMode => Settings.BackgroundStretchMode == "Tile";
    /// <summary>
    /// Stored opacity is clamped for display; a saved 1.5 shows as 1.0 and -0.2 as 0.0.
    /// </summary>
    public double BackgroundImageOpacity => Math.Clamp(Settings.BackgroundImageOpacity, 0.0, 1.0);
    /// <summary>
    /// Returns null unless the skin option is on and the path names an existing file. Both
    /// visibility flags below depend on this null.
    /// </summary>
    public string? SkinImageSource
    {
        get
        {
            if (!Settings.UseCustomSkinImage ||
                string.IsNullOrWhiteSpace(Settings.CustomSkinImagePath) ||
                !File.Exists(Settings.CustomSkinImagePath))
            {
                return null;
            }

            return Settings.CustomSkinImagePath;
        }
    }
    public double SkinImageOpacity => Math.Clamp(Settings.SkinImageOpacity, 0.0, 1.0);
    /// <summary>
    /// A target of "Both" makes both the app and panel skin images visible; any other value shows
    /// neither.
    /// </summary>
    public bool IsAppSkinImageVisible => SkinImageSource is not null && Settings.SkinImageTarget is "AppBackground" or "Both";
    public bool IsPanelSkinImageVisible => SkinImageSource is not null && Settings.SkinImageTarget is "Panels" or "Both";
    public string BrandLogoSource
    {
        get
        {
            if (Settings.UseCustomBrandLogo &&
                !string.IsNullOrWhiteSpace(Settings.CustomBrandLogoPath) &&
                File.Exists(Settings.CustomBrandLogoPath))
            {
                return Settings.CustomBrandLogoPath;
            }

            return "pack://application:,,,/Assets/ReachVideoStudioLogo.png";
        }
    }
    /// <summary>
    /// Asks the 3D engine on every read, so it reflects the engine's capabilities rather than any
    /// stored flag.
    /// </summary>
    public bool IsDepthControlEnabled => _video3DEngine.Supports(Video3DCapability.DepthAdjustment);
    public string ThreeDStatusText => _video3DEngine.GetStatus(ThreeDSettings);
    /// <summary>
    /// Changing the renderer rewrites the three status texts. For LibVLC, the state text depends on
    /// whether the render mode is Off. The status message is copied into StatusText last, so the
    /// bar shows the message chosen in this setter.
    /// </summary>
    public RendererKind SelectedRendererKind
    {
        get => _selectedRendererKind;
        set
        {
            if (SetProperty(ref _selectedRendererKind, value))
            {
                if (value == RendererKind.DirectX)
                {
                    ThreeDRenderSettings.StatusMessage = "Switching to DirectX 3D renderer...";
                    ThreeDRendererStateText = "3D Renderer: Starting...";
                    AudioSyncStatusText = "Audio sync: experimental";
                }
                else
                {
                    ThreeDRenderSettings.StatusMessage = "Renderer: LibVLC Stable";
                    ThreeDRendererStateText = ThreeDRenderSettings.Mode == MediaPlayer.UI.Rendering3D.ThreeDMode.Off
                        ? "3D Renderer: Inactive"
                        : "3D Renderer: LibVLC filter";
                    AudioSyncStatusText = "Audio sync: stable";
                }
                OnPropertyChanged(nameof(IsDirectXRendererSelected));
                OnPropertyChanged(nameof(RendererStatusText));
                OnPropertyChanged(nameof(ThreeDRenderStatusText));
                OnPropertyChanged(nameof(IsThreeDRenderDepthEnabled));
                OnPropertyChanged(nameof(IsThreeDRenderModeActive));
                StatusText = ThreeDRenderSettings.StatusMessage;
            }
        }
    }
    public bool IsDirectXRendererSelected => SelectedRendererKind == RendererKind.DirectX;
    public bool IsThreeDRenderModeActive => ThreeDRenderSettings.Mode != MediaPlayer.UI.Rendering3D.ThreeDMode.Off;
    /// <summary>
    /// Depth is adjustable only with the DirectX renderer and a render mode other than Off; either
    /// condition alone is not enough.
    /// </summary>
    public bool IsThreeDRenderDepthEnabled => IsDirectXRendererSelected &&
                                              ThreeDRenderSettings.Mode != MediaPlayer.UI.Rendering3D.ThreeDMode.Off;
    /// <summary>
    /// An equal value returns at once and applies nothing. Otherwise Simulated3D is stored and
    /// ApplyThreeDSettings runs, and that call sets the renderer to LibVLC and both 3D modes to
    /// Off.
    /// </summary>
    public bool IsSimpleTwoDToThreeDEnabled
    {
        get => ThreeDSettings.Simulated3D;
        set
        {
            if (ThreeDSettings.Simulated3D == value)
            {
                return;
            }

            ThreeDSettings.Simulated3D = value;
            ApplyThreeDSettings();
            OnPropertyChanged(nameof(IsSimpleTwoDToThreeDEnabled));
            OnPropertyChanged(nameof(ThreeDSettings));
        }
    }
    public bool IsSimpleTwoDToThreeDActive
    {
        get => _isSimpleTwoDToThreeDActive;
        private set => SetProperty(ref _isSimpleTwoDToThreeDActive, value);
    }
    public bool IsSimpleTwoDToThreeDDepthEnabled => false;
    public string SimpleTwoDToThreeDStatus
    {
        get => _simpleTwoDToThreeDStatus;
        private set => SetProperty(ref _simpleTwoDToThreeDStatus, value);
    }
    public bool IsUpdatingThreeDSelection => _isUpdatingThreeDSelection;
    /// <summary>
    /// There are three cases. With depth enabled it shows the value, for example a Depth of 35.4
    /// gives "Depth: 35". With mode Off it explains that 3D is off. Otherwise it tells the user to
    /// pick the DirectX renderer.
    /// </summary>
    public string DepthUsageText => IsThreeDRenderDepthEnabled
        ? $"Depth: {ThreeDRenderSettings.Depth:0}"
        : ThreeDRenderSettings.Mode == MediaPlayer.UI.Rendering3D.ThreeDMode.Off
            ? "Depth disabled: 3D mode is off."
            : "Select Experimental 3D Renderer to use depth, SBS, Top-Bottom, and simulated 3D.";
    public string ThreeDRenderStatusText => ThreeDRenderSettings.StatusMessage;
    public string RendererStatusText => "Renderer: LibVLC Stable";
    public string DirectXRendererStatus
    {
        get => _directXRendererStatus;
        set => SetProperty(ref _directXRendererStatus, value);
    }
    public string ThreeDRendererStateText
    {
        get => _threeDRendererStateText;
        set => SetProperty(ref _threeDRendererStateText, value);
    }
    public string AudioSyncStatusText
    {
        get => _audioSyncStatusText;
        set => SetProperty(ref _audioSyncStatusText, value);
    }
    /// <summary>
    /// There is no backing field; the getter and setter work on ThreeDRenderSettings.Mode, so
    /// replacing that object changes what this property reports.
    /// </summary>
    public MediaPlayer.UI.Rendering3D.ThreeDMode SelectedThreeDRenderMode
    {
        get => ThreeDRenderSettings.Mode;
        set
        {
            if (ThreeDRenderSettings.Mode == value)
            {
                return;
            }

            try
            {
                // The flag is raised before any change and lowered in finally, so a throwing apply
                // does not leave it set.
                _isUpdatingThreeDSelection = true;
                ThreeDRenderSettings.Mode = value;
                // Simulated 2D to 3D works from a flat picture, so the input type is forced back
                // to Normal2D.
                if (value == MediaPlayer.UI.Rendering3D.ThreeDMode.Simulated2DTo3D)
                {
                    ThreeDRenderSettings.InputType = ThreeDRenderInputType.Normal2D;
                }
                ApplyThreeDModeSelection(value);
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Could not apply 3D render mode {Mode}", value);
                StatusText = "3D mode change failed. Returned to a safe renderer.";
                FallbackToLibVlcRenderer("DirectX 3D failed, returned to LibVLC Stable");
            }
            finally
            {
                _isUpdatingThreeDSelection = false;
            }

            // Runs after finally because the settings were changed in place, and SetProperty would
            // not see that change.
            NotifyThreeDRenderProperties();
        }
    }
    public ThreeDRenderInputType SelectedThreeDInputType
    {
        get => ThreeDRenderSettings.InputType;
        set
        {
            if (ThreeDRenderSettings.InputType == value)
            {
                return;
            }

            try
            {
                _isUpdatingThreeDSelection = true;
                ThreeDRenderSettings.InputType = value;
                // Side-by-side or top-bottom input implies stereoscopic output. For example, mode
                // Off plus SideBySide becomes Stereoscopic3D, and ApplyThreeDModeSelection then
                // switches the renderer to DirectX. Normal2D keeps the current mode.
                if (value is ThreeDRenderInputType.SideBySide or ThreeDRenderInputType.TopBottom)
                {
                    ThreeDRenderSettings.Mode = MediaPlayer.UI.Rendering3D.ThreeDMode.Stereoscopic3D;
                    ThreeDRenderSettings.StatusMessage = value == ThreeDRenderInputType.SideBySide
                        ? "Side-by-Side 3D enabled"
                        : "Top-Bottom 3D enabled";
                }

                ApplyThreeDModeSelection(ThreeDRenderSettings.Mode);
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Could not apply 3D input type {InputType}", value);
                FallbackToLibVlcRenderer("DirectX 3D failed, returned to LibVLC Stable");
            }
            finally
            {
                _isUpdatingThreeDSelection = false;
            }

            NotifyThreeDRenderProperties();
        }
    }
    /// <summary>
    /// The output mode is only stored and announced; unlike the mode and input setters, it does not
    /// switch renderers or apply anything.
    /// </summary>
    public StereoscopicOutputMode SelectedStereoscopicOutputMode
    {
        get => ThreeDRenderSettings.OutputMode;
        set
        {
            if (ThreeDRenderSettings.OutputMode == value)
            {
                return;
            }

            ThreeDRenderSettings.OutputMode = value;
            NotifyThreeDRenderProperties();
        }
    }
    public bool IsPlaylistPanelOpen
    {
        get => _isPlaylistPanelOpen;
        set => SetProperty(ref _isPlaylistPanelOpen, value);
    }
    public bool IsAdvancedPanelOpen
    {
        get => _isAdvancedPanelOpen;
        set => SetProperty(ref _isAdvancedPanelOpen, value);
    }
    public bool IsAdvancedPanelPinned
    {
        get => _isAdvancedPanelPinned;
        set => SetProperty(ref _isAdvancedPanelPinned, value);
    }
    public bool IsVideoSectionExpanded
    {
        get => _isVideoSectionExpanded;
        set => SetProperty(ref _isVideoSectionExpanded, value);
    }
    public bool IsPictureSectionExpanded
    {
        get => _isPictureSectionExpanded;
        set => SetProperty(ref _isPictureSectionExpanded, value);
    }
    public bool IsThreeDSectionExpanded
    {
        get => _isThreeDSectionExpanded;
        set => SetProperty(ref _isThreeDSectionExpanded, value);
    }
    public bool IsSimulatedThreeDSectionExpanded
    {
        get => _isSimulatedThreeDSectionExpanded;
        set => SetProperty(ref _isSimulatedThreeDSectionExpanded, value);
    }
    public bool IsAudioSectionExpanded
    {
        get => _isAudioSectionExpanded;
        set => SetProperty(ref _isAudioSectionExpanded, value);
    }
    public bool IsSubtitlesSectionExpanded
    {
        get => _isSubtitlesSectionExpanded;
        set => SetProperty(ref _isSubtitlesSectionExpanded, value);
    }
    public bool IsInfoSectionExpanded
    {
        get => _isInfoSectionExpanded;
        set => SetProperty(ref _isInfoSectionExpanded, value);
    }
    /// <summary>
    /// Shows at most the first ten entries; AddRecent also trims the stored list to ten.
    /// </summary>
    public IEnumerable<string> RecentFiles => Settings.RecentFiles.Take(10);
    public string PlaylistSummary
    {
        get
        {
            // Adds the Duration of every item, starting from zero, so an empty list totals zero
            // and shows the dash placeholder.
            var total = Playlist.Aggregate(TimeSpan.Zero, (current, item) => current + item.Duration);
            // Whole hours are written out, so a list over a day long shows 25:00:00, not 01:00:00.
            var durationText = total > TimeSpan.Zero ? $"{(int)total.TotalHours:00}:{total:mm\\:ss}" : "--:--:--";
            // The singular is used only for exactly one item. For example, three items lasting 1 h
            // 5 min 30 s in total give "3 items | 01:05:30".
            return $"{Playlist.Count} item{(Playlist.Count == 1 ? string.Empty : "s")} | {durationText}";
        }
    }
    /// <summary>
    /// The setter clamps to 0 to 300, so 350 is stored as 300 and -5 as 0. It has no equality
    /// check, so setting the same value applies the audio settings again.
    /// </summary>
    public int Volume
    {
        get => AudioSettings.VolumeBoost;
        set
        {
            AudioSettings.VolumeBoost = Math.Clamp(value, 0, 300);
            OnPropertyChanged();
            ApplyAudioSettings();
        }
    }
    public double SelectedPlaybackSpeed
    {
        get => _selectedPlaybackSpeed;
        set
        {
            if (SetProperty(ref _selectedPlaybackSpeed, value))
            {
                // The speed travels inside AudioSettings, so the service applies it together with
                // volume, delay and equalizer.
                AudioSettings.PlaybackSpeed = value;
                ApplyAudioSettings();
            }
        }
    }
    public MediaTrackOption? SelectedAudioTrack
    {
        get => _selectedAudioTrack;
        set
        {
            // Null, as when the list is emptied, updates the field but switches no track.
            if (SetProperty(ref _selectedAudioTrack, value) && value is not null)
            {
                SetAudioTrack(value);
            }
        }
    }
    public MediaTrackOption? SelectedSubtitleTrack
    {
        get => _selectedSubtitleTrack;
        set
        {
            if (SetProperty(ref _selectedSubtitleTrack, value) && value is not null)
            {
                SetSubtitleTrack(value);
            }
        }
    }
    public ThreeDMode SelectedThreeDMode
    {
        get => _selectedThreeDMode;
        set
        {
            // The Models mode is copied into ThreeDSettings and passed through
            // ApplyThreeDSettings, which sets the 3D state back to Off.
            if (SetProperty(ref _selectedThreeDMode, value))
            {
                ThreeDSettings.Mode = value;
                OnPropertyChanged(nameof(ThreeDSettings));
                ApplyThreeDSettings();
            }
        }
    }
    /// <summary>
    /// HandleMediaEnd reads this each time the player reaches the end of an item.
    /// </summary>
    public PlaybackRepeatMode RepeatMode
    {
        get => _repeatMode;
        set => SetProperty(ref _repeatMode, value);
    }
    /// <summary>
    /// Only PlayNextAsync reads this; PlayPreviousAsync always steps back in list order.
    /// </summary>
    public bool Shuffle
    {
        get => _shuffle;
        set => SetProperty(ref _shuffle, value);
    }

    public RelayCommand ResetVideoCommand { get; }
    public RelayCommand ToggleThemeCommand { get; }
    public RelayCommand BookmarkCommand { get; }
    public RelayCommand ClearPlaylistCommand { get; }
    public RelayCommand RemoveSelectedCommand { get; }
    public AsyncRelayCommand PlaySelectedCommand { get; }
    public AsyncRelayCommand OpenRecentCommand { get; }
    public RelayCommand OpenFileLocationCommand { get; }
    public RelayCommand ToggleMuteCommand { get; }
    public RelayCommand AudioDelayDownCommand { get; }
    public RelayCommand AudioDelayUpCommand { get; }
    public RelayCommand SubtitleDelayDownCommand { get; }
    public RelayCommand SubtitleDelayUpCommand { get; }
    public RelayCommand PreferencesCommand { get; }
    public RelayCommand ResetAudioCommand { get; }
    public RelayCommand ResetSubtitleCommand { get; }
    public RelayCommand ResetThreeDCommand { get; }
    public RelayCommand ResetSimulatedThreeDCommand { get; }
    public RelayCommand ResetAllSettingsCommand { get; }
    public AsyncRelayCommand OpenFilesCommand { get; }
    public AsyncRelayCommand OpenFolderCommand { get; }
    public AsyncRelayCommand OpenStreamCommand { get; }
    public AsyncRelayCommand PlayPauseCommand { get; }
    public AsyncRelayCommand StopCommand { get; }
    public AsyncRelayCommand NextCommand { get; }
    public AsyncRelayCommand PreviousCommand { get; }
    public AsyncRelayCommand FrameCommand { get; }
    public AsyncRelayCommand ScreenshotCommand { get; }
    public AsyncRelayCommand AddSubtitleCommand { get; }
    public AsyncRelayCommand SavePlaylistCommand { get; }
    public AsyncRelayCommand LoadPlaylistCommand { get; }

    /// <summary>
    /// Opens SelectedItem at its resume position, then marks it current, optionally auto-loads a
    /// sidecar subtitle and records it in recent files. ConfigureAwait(true) keeps the continuation
    /// on the UI thread for these bound updates. The item is taken once, so a selection changed
    /// while it opens does not change which item is marked.
    /// </summary>
    public async Task PlaySelectedAsync()
    {
        var item = SelectedItem;
        if (item is null)
        {
            StatusText = "Select a media item to play.";
            return;
        }

        try
        {
            StatusText = "Opening media...";
            await _playback.OpenAsync(item, item.ResumePosition).ConfigureAwait(true);

            // The item is marked current only after OpenAsync returns without throwing. A failed
            // open keeps the previous current item and empty-state flags.
            MarkCurrentItem(item);
            if (Settings.AutoLoadSubtitles)
            {
                await AutoLoadSubtitleAsync(item).ConfigureAwait(true);
            }

            // The source is recorded only after a successful open, so sources that fail to open
            // never reach the recent list.
            AddRecent(item.Source);
            StatusText = "Playback started";
            // Tracks and media information are read now, so they show before the next timer tick.
            RefreshTrackLists();
            RefreshMediaInformation();
            OnPropertyChanged(nameof(CurrentTitle));
            OnPropertyChanged(nameof(CurrentMediaSource));
            OnPropertyChanged(nameof(IsMediaLoaded));
            OnPropertyChanged(nameof(IsEmptyStateVisible));
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Could not open media {Source}", item.Source);
            StatusText = $"Unable to open file: {ex.Message}";
        }
    }

    /// <summary>
    /// Unsupported files are dropped without notice. Playback starts with the first playlist entry
    /// only when nothing is selected, so adding to a list with a selection just appends.
    /// </summary>
    public async Task AddFilesAsync(IEnumerable<string> files)
    {
        foreach (var file in files.Where(MediaFormatHelper.IsSupportedMediaFile))
        {
            Playlist.Add(CreateItem(file));
        }

        if (SelectedItem is null && Playlist.Count > 0)
        {
            SelectedItem = Playlist[0];
            await PlaySelectedAsync().ConfigureAwait(true);
        }
    }

    /// <summary>
    /// ReportUnsupportedVideoTransforms runs after a successful apply and may replace the status
    /// text with its rotate/flip notice.
    /// </summary>
    public void ApplyVideoAdjustments()
    {
        try
        {
            _playback.ApplyVideoAdjustments(VideoAdjustments);
            ReportUnsupportedVideoTransforms();
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Could not apply video adjustments");
            StatusText = "This video setting is not supported by the current LibVLC output.";
        }
    }

    /// <summary>
    /// The band gains are copied into AudioSettings first, so the service always receives the
    /// equalizer values shown on screen.
    /// </summary>
    public void ApplyAudioSettings()
    {
        AudioSettings.EqualizerBands = EqualizerBands.Select(band => band.Gain).ToArray();
        try
        {
            _playback.ApplyAudioSettings(AudioSettings);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Could not apply audio settings");
            StatusText = "This audio setting is not supported for the current media.";
        }
        // LastVolume is updated even when applying failed. It is only stored in memory here and
        // reaches disk with the next settings save.
        Settings.LastVolume = AudioSettings.VolumeBoost;
        OnPropertyChanged(nameof(Volume));
        OnPropertyChanged(nameof(MuteText));
    }

    public void ApplySubtitleSettings()
    {
        try
        {
            _playback.ApplySubtitleSettings(SubtitleSettings);
            // Track lists are read again after subtitle changes, so the subtitle list and its
            // selected entry follow what the player now reports.
            RefreshTrackLists();
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Could not apply subtitle settings");
            StatusText = "This subtitle setting is not supported for the current media.";
        }
    }

    /// <summary>
    /// Always goes through ApplySimpleTwoDToThreeDSettings, then announces every 3D property and
    /// shows the result's message in the status bar.
    /// </summary>
    public void ApplyThreeDSettings()
    {
        var result = ApplySimpleTwoDToThreeDSettings();
        OnPropertyChanged(nameof(SelectedThreeDMode));
        OnPropertyChanged(nameof(ThreeDStatusText));
        OnPropertyChanged(nameof(IsSimpleTwoDToThreeDEnabled));
        OnPropertyChanged(nameof(IsSimpleTwoDToThreeDDepthEnabled));
        NotifyThreeDRenderProperties();
        StatusText = result.Message;
    }

    /// <summary>
    /// The current-item state is cleared only after the stop completes, so the empty view does not
    /// appear while the player is still stopping.
    /// </summary>
    private async Task StopPlaybackAsync()
    {
        await _playback.StopAsync().ConfigureAwait(true);
        ClearCurrentMediaState();
        StatusText = "Stopped";
    }

    /// <summary>
    /// The SelectedRendererKind setter runs its own LibVLC branch first. The failure texts set
    /// afterwards then replace its state and status messages. Mode, input and enabled flag are
    /// reset directly on the shared settings object.
    /// </summary>
    public void FallbackToLibVlcRenderer(string reason)
    {
        DirectXRendererStatus = reason;
        _isUpdatingThreeDSelection = true;
        SelectedRendererKind = RendererKind.LibVlc;
        ThreeDRenderSettings.Mode = MediaPlayer.UI.Rendering3D.ThreeDMode.Off;
        ThreeDRenderSettings.InputType = ThreeDRenderInputType.Normal2D;
        ThreeDRenderSettings.IsEnabled = false;
        _isUpdatingThreeDSelection = false;
        ThreeDRendererStateText = "3D Renderer: Failed, using LibVLC";
        AudioSyncStatusText = "Audio sync: stable";
        StatusText = "DirectX 3D failed, returned to LibVLC Stable";
        NotifyThreeDRenderProperties();
    }

    /// <summary>
    /// Off always returns to LibVLC. Both 3D modes force the DirectX renderer, and the active texts
    /// are then set for DirectX. So a 3D mode never stays on LibVLC through this path.
    /// </summary>
    private void ApplyThreeDModeSelection(MediaPlayer.UI.Rendering3D.ThreeDMode mode)
    {
        if (mode == MediaPlayer.UI.Rendering3D.ThreeDMode.Off)
        {
            SelectedRendererKind = RendererKind.LibVlc;
            ThreeDRendererStateText = "3D Renderer: Inactive";
            AudioSyncStatusText = "Audio sync: stable";
            ThreeDRenderSettings.StatusMessage = "Renderer: LibVLC Stable";
            return;
        }

        if (mode is MediaPlayer.UI.Rendering3D.ThreeDMode.Simulated2DTo3D or MediaPlayer.UI.Rendering3D.ThreeDMode.Stereoscopic3D &&
            SelectedRendererKind != RendererKind.DirectX)
        {
            SelectedRendererKind = RendererKind.DirectX;
        }

        if (SelectedRendererKind == RendererKind.DirectX)
        {
            ThreeDRendererStateText = "3D Renderer: Active";
            AudioSyncStatusText = "Audio sync: experimental";
            ThreeDRenderSettings.StatusMessage = "DirectX 3D renderer active. Depth and intensity are applied by GPU shader. Audio sync is experimental.";
        }
    }

    /// <summary>
    /// The 3D properties read from objects changed in place, so every dependent binding is raised
    /// by hand after each change.
    /// </summary>
    private void NotifyThreeDRenderProperties()
    {
        OnPropertyChanged(nameof(SelectedThreeDRenderMode));
        OnPropertyChanged(nameof(SelectedThreeDInputType));
        OnPropertyChanged(nameof(SelectedStereoscopicOutputMode));
        OnPropertyChanged(nameof(ThreeDRenderSettings));
        OnPropertyChanged(nameof(ThreeDRenderStatusText));
        OnPropertyChanged(nameof(IsDepthControlEnabled));
        OnPropertyChanged(nameof(IsThreeDRenderDepthEnabled));
        OnPropertyChanged(nameof(IsThreeDRenderModeActive));
        OnPropertyChanged(nameof(DepthUsageText));
        OnPropertyChanged(nameof(RendererStatusText));
    }

    private Video3DResult ApplyRenderThreeDSettings()
    {
        Video3DResult WithMessage(Video3DResult result, string message) =>
            new()
            {
                Applied = result.Applied,
                RequiresRestart = result.RequiresRestart,
                Message = message
            };

        if (IsDirectXRendererSelected)
        {
            ThreeDRendererStateText = "3D Renderer: Active";
            AudioSyncStatusText = "Audio sync: experimental";
            ThreeDRenderSettings.StatusMessage =
                "DirectX 3D renderer active. Depth and intensity are applied by GPU shader. Audio sync is experimental.";
            return new Video3DResult
            {
                Applied = true,
                Message = ThreeDRenderSettings.StatusMessage
            };
        }

        if (ThreeDRenderSettings.Mode == MediaPlayer.UI.Rendering3D.ThreeDMode.Off)
        {
            ThreeDSettings = new ThreeDSettings();
            _selectedThreeDMode = ThreeDMode.Off;
            var normalResult = _video3DEngine.Apply(ThreeDSettings);
            ThreeDRenderSettings.StatusMessage = "Renderer: LibVLC Stable. 3D render layer is off.";
            return WithMessage(normalResult, ThreeDRenderSettings.StatusMessage);
        }

        ThreeDSettings.Mode = ThreeDMode.Off;
        ThreeDSettings.Simulated3D = false;
        _selectedThreeDMode = ThreeDMode.Off;
        _ = _video3DEngine.Apply(ThreeDSettings);

        ThreeDRenderSettings.StatusMessage = "Select Experimental 3D Renderer to use depth, SBS, Top-Bottom, and simulated 3D.";
        return new Video3DResult
        {
            Applied = IsDirectXRendererSelected,
            Message = ThreeDRenderSettings.StatusMessage
        };
    }

    /// <summary>
    /// Whatever was requested, this sets the renderer to LibVLC, both modes to Off and rendering to
    /// disabled. It still calls the engine so its RequiresRestart flag is passed on, and it reports
    /// Applied as false.
    /// </summary>
    private Video3DResult ApplySimpleTwoDToThreeDSettings()
    {
        SelectedRendererKind = RendererKind.LibVlc;
        ThreeDSettings.Mode = ThreeDMode.Off;
        ThreeDRenderSettings.Mode = MediaPlayer.UI.Rendering3D.ThreeDMode.Off;
        ThreeDRenderSettings.IsEnabled = false;
        var legacyResult = _video3DEngine.Apply(ThreeDSettings);
        IsSimpleTwoDToThreeDActive = false;
        SimpleTwoDToThreeDStatus = "3D engine disabled for now. 2D to 3D will be handled later.";
        return new Video3DResult
        {
            Applied = false,
            RequiresRestart = legacyResult.RequiresRestart,
            Message = SimpleTwoDToThreeDStatus
        };
    }

    /// <summary>
    /// Window bounds are copied only when remembering is on, but the settings are saved in either
    /// case. ConfigureAwait(false) is used because nothing after the save touches the UI.
    /// </summary>
    public async Task SaveWindowAsync(System.Windows.Window window)
    {
        if (Settings.RememberWindowPosition)
        {
            Settings.WindowLeft = window.Left;
            Settings.WindowTop = window.Top;
            Settings.WindowWidth = window.Width;
            Settings.WindowHeight = window.Height;
        }

        await _settingsService.SaveAsync(Settings).ConfigureAwait(false);
    }

    public async Task SaveSettingsAsync()
    {
        Settings.DefaultPlaybackSpeed = SelectedPlaybackSpeed;
        // Saving preferences replaces the current volume with the clamped default volume, so a
        // volume changed during playback is reset to the default here.
        AudioSettings.VolumeBoost = Math.Clamp(Settings.DefaultVolume, 0, 300);
        Settings.LastVolume = AudioSettings.VolumeBoost;
        // The save is awaited before the theme and audio are applied, so a failing save throws
        // before any of the new visual or audio settings take effect.
        await _settingsService.SaveAsync(Settings).ConfigureAwait(true);
        ApplyTheme();
        NotifyImageSkinProperties();
        ApplyAudioSettings();
        OnPropertyChanged(nameof(RecentFiles));
        StatusText = "Preferences saved.";
    }

    public Task SeekRelativeAsync(TimeSpan delta) => _playback.SeekRelativeAsync(delta);
    /// <summary>
    /// Clamped here and again in the Volume setter; for example, 295 plus 10 gives 300.
    /// </summary>
    public void AdjustVolume(int delta) => Volume = Math.Clamp(Volume + delta, 0, 300);
    public void ApplyVisualSettings()
    {
        ApplyTheme();
        NotifyImageSkinProperties();
    }

    private async Task InitializeAsync()
    {
        try
        {
            // ConfigureAwait(true) brings the rest of the method back to the UI thread, because it
            // sets bound properties and applies the theme.
            var settings = await _settingsService.LoadAsync().ConfigureAwait(true);
            // The default can only turn always-on-top on; it never clears a saved true value. It is
            // merged before Settings is set, so the window is placed with the merged value.
            settings.AlwaysOnTop = settings.DefaultAlwaysOnTop || settings.AlwaysOnTop;
            Settings = settings;
            // A positive default volume wins; with a default of 0 and a last volume of 65,
            // playback starts at 65.
            AudioSettings.VolumeBoost = Settings.DefaultVolume > 0 ? Settings.DefaultVolume : Settings.LastVolume;
            if (Settings.StartInDarkTheme)
            {
                // This runs on every start, so the option overrides whatever theme was saved last
                // time.
                Settings.Theme = ThemeMode.Dark;
            }

            if (string.IsNullOrWhiteSpace(Settings.ScreenshotFolder))
            {
                // A blank screenshot folder becomes a fixed subfolder of the user's Pictures
                // folder; ScreenshotAsync uses the same fallback.
                Settings.ScreenshotFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyPictures), "ReachVideoStudio");
            }

            // Going through the property setter also copies the speed into AudioSettings, so the
            // ApplyAudioSettings call below uses it.
            SelectedPlaybackSpeed = Settings.DefaultPlaybackSpeed;
            ApplyTheme();
            NotifyImageSkinProperties();
            ApplyAudioSettings();
            OnPropertyChanged(nameof(RecentFiles));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Could not load settings");
            StatusText = ex.Message;
        }
    }

    /// <summary>
    /// The dialog filter only narrows what is shown. "All files" lets anything through, and
    /// AddFilesAsync filters again with the media helper.
    /// </summary>
    private async Task OpenFilesAsync()
    {
        var dialog = new Microsoft.Win32.OpenFileDialog
        {
            Title = "Open media",
            Multiselect = true,
            Filter = "Media files|*.mp4;*.mkv;*.avi;*.mov;*.flv;*.wmv;*.webm;*.mpeg;*.mpg;*.ts;*.mts;*.m2ts;*.3gp;*.ogg;*.ogv;*.vob;*.iso;*.mp3;*.aac;*.flac;*.wav;*.m4a;*.ac3;*.dts;*.opus|All files|*.*"
        };

        if (dialog.ShowDialog() == true)
        {
            await AddFilesAsync(dialog.FileNames).ConfigureAwait(true);
        }
    }

    private async Task OpenFolderAsync()
    {
        // The Windows Forms dialog is disposable, so using releases it when the method returns.
        using var dialog = new System.Windows.Forms.FolderBrowserDialog
        {
            Description = "Open folder",
            UseDescriptionForTitle = true
        };

        if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
        {
            return;
        }

        // Walks every subfolder, hidden ones too, and skips those it may not read.
        var files = Directory.EnumerateFiles(dialog.SelectedPath, "*.*", new EnumerationOptions { RecurseSubdirectories = true, AttributesToSkip = 0 })
            .Where(MediaFormatHelper.IsSupportedMediaFile);
        await AddFilesAsync(files).ConfigureAwait(true);
    }

    private async Task OpenStreamAsync()
    {
        var dialog = new InputDialog("Open network stream", "RTSP, HTTP, HTTPS, HLS, or YouTube URL");
        if (dialog.ShowDialog() == true && !string.IsNullOrWhiteSpace(dialog.Value))
        {
            // The URL is trimmed before it becomes the item's source and title, so pasted
            // surrounding spaces do not reach the player.
            var item = CreateItem(dialog.Value.Trim());
            Playlist.Add(item);
            SelectedItem = item;
            await PlaySelectedAsync().ConfigureAwait(true);
        }
    }

    private async Task OpenRecentAsync(string? source)
    {
        if (string.IsNullOrWhiteSpace(source))
        {
            return;
        }

        // Only local paths are checked. A missing local file is removed from the recent list,
        // while network sources are opened without any check.
        if (!MediaFormatHelper.IsNetworkSource(source) && !File.Exists(source))
        {
            Settings.RecentFiles.Remove(source);
            OnPropertyChanged(nameof(RecentFiles));
            StatusText = "Recent file is missing and was removed from the list.";
            return;
        }

        // Opening a recent entry always appends a new playlist item, even when the same source is
        // already in the list.
        var item = CreateItem(source);
        Playlist.Add(item);
        SelectedItem = item;
        await PlaySelectedAsync().ConfigureAwait(true);
    }

    private async Task PlayPauseAsync()
    {
        // When nothing has been opened yet, a selected item is opened instead of toggling. With no
        // current item and no selection, the player is still told to play or pause.
        if (_currentItem is null && SelectedItem is not null)
        {
            await PlaySelectedAsync().ConfigureAwait(true);
            return;
        }

        if (_playback.IsPlaying)
        {
            await _playback.PauseAsync().ConfigureAwait(true);
        }
        else
        {
            await _playback.PlayAsync().ConfigureAwait(true);
        }
    }

    private async Task PlayNextAsync()
    {
        if (Playlist.Count == 0)
        {
            return;
        }

        // Missing selection and a selection not found in the list both give -1, which steps to
        // index 0. With three items, index 2 wraps to 0. Shuffle picks uniformly and may pick the
        // current item again.
        var index = SelectedItem is null ? -1 : Playlist.IndexOf(SelectedItem);
        if (Shuffle)
        {
            index = Random.Shared.Next(Playlist.Count);
        }
        else
        {
            index = (index + 1) % Playlist.Count;
        }

        SelectedItem = Playlist[index];
        await PlaySelectedAsync().ConfigureAwait(true);
    }

    private async Task PlayPreviousAsync()
    {
        if (Playlist.Count == 0)
        {
            return;
        }

        // Index 0, a missing selection and an item not found all go to the last item; with three
        // items, index 0 goes to 2 and index 2 to 1.
        var index = SelectedItem is null ? 0 : Playlist.IndexOf(SelectedItem);
        index = index <= 0 ? Playlist.Count - 1 : index - 1;
        SelectedItem = Playlist[index];
        await PlaySelectedAsync().ConfigureAwait(true);
    }

    private async Task ScreenshotAsync()
    {
        var folder = string.IsNullOrWhiteSpace(Settings.ScreenshotFolder)
            ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyPictures), "ReachVideoStudio")
            : Settings.ScreenshotFolder;
        // The name holds the local time to the second, year first. The snapshot call receives the
        // full path, including the folder.
        var path = Path.Combine(folder, $"snapshot-{DateTime.Now:yyyyMMdd-HHmmss}.png");

        try
        {
            await _playback.TakeSnapshotAsync(path).ConfigureAwait(true);
            StatusText = $"Screenshot saved: {path}";
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Screenshot failed");
            StatusText = $"Screenshot failed: {ex.Message}";
        }
    }

    private async Task AddSubtitleAsync()
    {
        var dialog = new Microsoft.Win32.OpenFileDialog
        {
            Title = "Open subtitle",
            Filter = "Subtitle files|*.srt;*.ass;*.ssa;*.sub|All files|*.*"
        };

        if (dialog.ShowDialog() == true)
        {
            try
            {
                await _playback.AddSubtitleAsync(dialog.FileName).ConfigureAwait(true);
                StatusText = $"Subtitle loaded: {Path.GetFileName(dialog.FileName)}";
            }
            catch (Exception ex)
            {
                StatusText = $"Subtitle failed: {ex.Message}";
            }
        }
    }

    private async Task SavePlaylistAsync()
    {
        var dialog = new Microsoft.Win32.SaveFileDialog
        {
            Title = "Save playlist",
            Filter = "M3U playlist|*.m3u|XSPF playlist|*.xspf"
        };

        if (dialog.ShowDialog() != true)
        {
            return;
        }

        // Only a .xspf extension, compared case-insensitively, chooses XSPF; every other name is
        // saved as M3U.
        if (Path.GetExtension(dialog.FileName).Equals(".xspf", StringComparison.OrdinalIgnoreCase))
        {
            await _playlistService.SaveXspfAsync(Playlist, dialog.FileName).ConfigureAwait(true);
        }
        else
        {
            await _playlistService.SaveM3uAsync(Playlist, dialog.FileName).ConfigureAwait(true);
        }
    }

    private async Task LoadPlaylistAsync()
    {
        var dialog = new Microsoft.Win32.OpenFileDialog
        {
            Title = "Open playlist",
            Filter = "Playlists|*.m3u;*.m3u8;*.xspf|All files|*.*"
        };

        if (dialog.ShowDialog() != true)
        {
            return;
        }

        IReadOnlyList<MediaItem> items;
        // Anything other than .xspf, including .m3u8, is read as M3U.
        if (Path.GetExtension(dialog.FileName).Equals(".xspf", StringComparison.OrdinalIgnoreCase))
        {
            items = await _playlistService.LoadXspfAsync(dialog.FileName).ConfigureAwait(true);
        }
        else
        {
            items = await _playlistService.LoadM3uAsync(dialog.FileName).ConfigureAwait(true);
        }

        // The loaded items replace the list; the selection and current item are not changed here.
        Playlist.Clear();
        foreach (var item in items)
        {
            Playlist.Add(item);
        }

        OnPropertyChanged(nameof(PlaylistSummary));
    }

    private void ResetVideo()
    {
        VideoAdjustments = VideoAdjustments.Default;
        ApplyVideoAdjustments();
        StatusText = "Video settings reset.";
    }

    private void ResetAudio()
    {
        // The volume falls back to 80 when no positive default is configured.
        AudioSettings = new AudioSettings { VolumeBoost = Settings.DefaultVolume > 0 ? Settings.DefaultVolume : 80 };
        foreach (var band in EqualizerBands)
        {
            // Gains are zeroed before ApplyAudioSettings, because that call copies them into the
            // new AudioSettings.
            band.Gain = 0;
        }

        SelectedPlaybackSpeed = 1.0;
        ApplyAudioSettings();
        StatusText = "Audio settings reset.";
    }

    private void ResetThreeD()
    {
        // Both settings objects are replaced before the selections are reset, so the selection
        // setters write into the fresh objects.
        ThreeDSettings = new ThreeDSettings();
        ThreeDRenderSettings = new ThreeDRenderSettings();
        SelectedThreeDMode = ThreeDMode.Off;
        SelectedRendererKind = RendererKind.LibVlc;
        ThreeDRenderSettings.InputType = ThreeDRenderInputType.Normal2D;
        ApplyThreeDSettings();
        OnPropertyChanged(nameof(ThreeDStatusText));
        OnPropertyChanged(nameof(ThreeDRenderStatusText));
        OnPropertyChanged(nameof(IsDepthControlEnabled));
        OnPropertyChanged(nameof(IsThreeDRenderDepthEnabled));
        OnPropertyChanged(nameof(IsSimpleTwoDToThreeDEnabled));
        OnPropertyChanged(nameof(IsSimpleTwoDToThreeDDepthEnabled));
        StatusText = "3D settings reset.";
    }

    private void ResetSimulatedThreeD()
    {
        // Depth returns to 35 and intensity to 45 in both the Models settings and the render
        // settings, so the two sets agree.
        ThreeDSettings.Simulated3D = false;
        ThreeDSettings.Depth = 35;
        ThreeDSettings.SimulationIntensity = 45;
        ThreeDRenderSettings.Mode = MediaPlayer.UI.Rendering3D.ThreeDMode.Off;
        ThreeDRenderSettings.Depth = 35;
        ThreeDRenderSettings.Intensity = 45;
        ThreeDRenderSettings.InputType = ThreeDRenderInputType.Normal2D;
        ThreeDRenderSettings.IsEnabled = false;
        SelectedRendererKind = RendererKind.LibVlc;
        IsSimpleTwoDToThreeDActive = false;
        SimpleTwoDToThreeDStatus = "3D engine disabled for now. 2D to 3D will be handled later.";
        OnPropertyChanged(nameof(ThreeDSettings));
        OnPropertyChanged(nameof(ThreeDRenderSettings));
        OnPropertyChanged(nameof(IsSimpleTwoDToThreeDEnabled));
        OnPropertyChanged(nameof(IsSimpleTwoDToThreeDDepthEnabled));
        OnPropertyChanged(nameof(RendererStatusText));
        ApplyThreeDSettings();
        StatusText = "2D to 3D settings reset.";
    }

    private void ResetSubtitle()
    {
        // Keeps the configured default subtitle style and resets everything else, delay included.
        SubtitleSettings = new SubtitleSettings { Style = Settings.DefaultSubtitleStyle };
        ApplySubtitleSettings();
        StatusText = "Subtitle settings reset.";
    }

    private void ResetAllSettings()
    {
        // Video, 3D, audio and subtitles are reset in turn, each with its own status message. The
        // last line then sets the combined message.
        ResetVideo();
        ResetThreeD();
        ResetAudio();
        ResetSubtitle();
        Settings.Theme = ThemeMode.Dark;
        // The skin is reset first, and its accent colour is then copied into Settings. This way
        // ApplyTheme copies the preset accent back rather than an old custom one.
        SkinService.Reset(Settings);
        Settings.AccentColor = Settings.Skin.AccentColor;
        ApplyTheme();
        StatusText = "All playback settings reset.";
    }

    private void ClearPlaylist()
    {
        // Stop is started but not awaited, so the playlist and current state are cleared while the
        // player may still be stopping.
        _ = _playback.StopAsync();
        Playlist.Clear();
        SelectedItem = null;
        ClearCurrentMediaState();
        StatusText = "Playlist cleared.";
    }

    /// <summary>
    /// Clears the current marker on every item and resets the loaded-media state, then refreshes
    /// the view so the highlight disappears.
    /// </summary>
    private void ClearCurrentMediaState()
    {
        foreach (var item in Playlist)
        {
            item.IsCurrent = false;
        }

        _currentItem = null;
        MediaInformation = new MediaInformation();
        SeekValue = 0f;
        OnPropertyChanged(nameof(CurrentTitle));
        OnPropertyChanged(nameof(CurrentMediaSource));
        OnPropertyChanged(nameof(IsMediaLoaded));
        OnPropertyChanged(nameof(IsEmptyStateVisible));
        OnPropertyChanged(nameof(HasSelectedItem));
        OnPropertyChanged(nameof(PlaylistSummary));
        PlaylistView.Refresh();
    }

    private void RemoveSelected()
    {
        if (SelectedItem is null)
        {
            StatusText = "Select a playlist item to remove.";
            return;
        }

        var index = Playlist.IndexOf(SelectedItem);
        Playlist.Remove(SelectedItem);
        // The item at the removed position is selected next, or the new last item. Removing index
        // 2 of 3 leaves 2 items and selects index 1; removing index 0 selects the new first item.
        SelectedItem = Playlist.Count == 0 ? null : Playlist[Math.Clamp(index, 0, Playlist.Count - 1)];
        OnPropertyChanged(nameof(HasSelectedItem));
        OnPropertyChanged(nameof(PlaylistSummary));
    }

    private void OpenSelectedFileLocation()
    {
        if (SelectedItem is null || MediaFormatHelper.IsNetworkSource(SelectedItem.Source) || !File.Exists(SelectedItem.Source))
        {
            StatusText = "File location is not available.";
            return;
        }

        try
        {
            // Explorer's /select switch opens the folder with the file highlighted. The path is
            // quoted so spaces in it stay one argument.
            Process.Start(new ProcessStartInfo
            {
                FileName = "explorer.exe",
                Arguments = $"/select,\"{SelectedItem.Source}\"",
                UseShellExecute = true
            });
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Could not open file location");
            StatusText = "Could not open file location.";
        }
    }

    private void ToggleMute()
    {
        AudioSettings.IsMuted = !AudioSettings.IsMuted;
        ApplyAudioSettings();
    }

    private void ChangeAudioDelay(int deltaMs)
    {
        AudioSettings.AudioDelayMs = Math.Clamp(AudioSettings.AudioDelayMs + deltaMs, -5000, 5000);
        OnPropertyChanged(nameof(AudioSettings));
        ApplyAudioSettings();
    }

    private void ChangeSubtitleDelay(int deltaMs)
    {
        SubtitleSettings.DelayMs = Math.Clamp(SubtitleSettings.DelayMs + deltaMs, -5000, 5000);
        OnPropertyChanged(nameof(SubtitleSettings));
        ApplySubtitleSettings();
    }

    private void AddBookmark()
    {
        // A bookmark needs a current item on the player; without one the command does nothing.
        if (_playback.Current is null)
        {
            return;
        }

        // The position is clamped at zero the same way as in TimeText, so the label and the stored
        // Position agree.
        Bookmarks.Add(new Bookmark
        {
            MediaSource = _playback.Current.Source,
            Position = TimeSpan.FromMilliseconds(Math.Max(0, _playback.Time)),
            Label = $"{_playback.Current.Title} - {TimeSpan.FromMilliseconds(Math.Max(0, _playback.Time)):hh\\:mm\\:ss}"
        });
    }

    private void ToggleTheme()
    {
        // ApplyPreset sets Theme: the light preset from dark, the default preset (Reset) from light.
        if (Settings.Theme == ThemeMode.Dark)
        {
            SkinService.ApplyPreset(Settings, "Light Simple");
        }
        else
        {
            SkinService.Reset(Settings);
        }

        ApplyTheme();
    }

    private void ApplyTheme()
    {
        // A missing skin is created before the accent is copied in, so settings loaded without a
        // skin still apply.
        Settings.Skin ??= new ThemeSettings();
        if (!string.IsNullOrWhiteSpace(Settings.AccentColor))
        {
            Settings.Skin.AccentColor = Settings.AccentColor;
        }

        SkinService.Apply(Settings.Skin);
        NotifyImageSkinProperties();
    }

    private void NotifyImageSkinProperties()
    {
        OnPropertyChanged(nameof(EmptyBackgroundImageSource));
        OnPropertyChanged(nameof(EmptyBackgroundStretch));
        OnPropertyChanged(nameof(IsBackgroundTileMode));
        OnPropertyChanged(nameof(BackgroundImageOpacity));
        OnPropertyChanged(nameof(SkinImageSource));
        OnPropertyChanged(nameof(SkinImageOpacity));
        OnPropertyChanged(nameof(IsAppSkinImageVisible));
        OnPropertyChanged(nameof(IsPanelSkinImageVisible));
        OnPropertyChanged(nameof(BrandLogoSource));
    }

    private void RefreshPlaybackState()
    {
        // End handling runs first, so a repeat or next item starts on the same refresh that sees
        // the end.
        HandleMediaEnd();
        if (_playback.Current is not null && _playback.Length > 0)
        {
            // The player's length in milliseconds becomes the item's duration, which feeds
            // PlaylistSummary; a length of 0 or less leaves the duration alone.
            _playback.Current.Duration = TimeSpan.FromMilliseconds(_playback.Length);
            RefreshMediaInformation();
            OnPropertyChanged(nameof(PlaylistSummary));
        }

        _isInternalPositionUpdate = true;
        // The position fraction is scaled to the slider range and clamped; for example, 0.37
        // becomes 370. The flag around the write keeps the setter from seeking.
        SeekValue = Math.Clamp(_playback.Position * 1000, 0, 1000);
        _isInternalPositionUpdate = false;
        OnPropertyChanged(nameof(TimeText));
        OnPropertyChanged(nameof(IsPlaying));
        OnPropertyChanged(nameof(PlayPauseText));
        OnPropertyChanged(nameof(HasSelectedItem));
        OnPropertyChanged(nameof(CurrentTitle));
        OnPropertyChanged(nameof(CurrentMediaSource));
        RefreshTrackLists();
    }

    /// <summary>
    /// At the end of the current item, One plays it again from the start, All plays the next item
    /// as Next does, and None leaves playback stopped.
    /// </summary>
    private void HandleMediaEnd()
    {
        // Any state other than Ended re-arms the flag, so the next end is handled again.
        if (_playback.MediaPlayer.State != VLCState.Ended)
        {
            _isMediaEndHandled = false;
            return;
        }

        if (_isMediaEndHandled)
        {
            return;
        }

        _isMediaEndHandled = true;
        // Repeat One replays the last opened item from its resume position. Repeat All behaves
        // like Next, shuffle included. None does nothing, and One with no current item falls
        // through without action.
        if (RepeatMode == PlaybackRepeatMode.One && _currentItem is not null)
        {
            SelectedItem = _currentItem;
            // The task is discarded; PlaySelectedAsync catches open failures and reports them in
            // StatusText.
            _ = PlaySelectedAsync();
        }
        else if (RepeatMode == PlaybackRepeatMode.All)
        {
            _ = PlayNextAsync();
        }
    }

    private void SafeRefreshPlaybackState()
    {
        var dispatcher = System.Windows.Application.Current?.Dispatcher;
        // With no Application, or already on its thread, the refresh runs inline; otherwise it is
        // queued to the UI thread.
        if (dispatcher is null || dispatcher.CheckAccess())
        {
            RefreshPlaybackState();
            return;
        }

        // BeginInvoke queues the refresh and returns without waiting.
        dispatcher.BeginInvoke(new Action(RefreshPlaybackState));
    }

    private void RefreshMediaInformation()
    {
        MediaInformation = _playback.GetMediaInformation();
    }

    private void RefreshTrackLists()
    {
        ReplaceTracks(AudioTracks, _playback.GetAudioTracks());
        ReplaceTracks(SubtitleTracks, _playback.GetSubtitleTracks());

        // The player's active track is matched by Id; when none matches, the first listed track is
        // shown.
        var audio = AudioTracks.FirstOrDefault(track => track.Id == _playback.MediaPlayer.AudioTrack) ?? AudioTracks.FirstOrDefault();
        if (!Equals(_selectedAudioTrack, audio))
        {
            // The backing field is written directly, so the setter's track switch and status
            // message do not run on every refresh.
            _selectedAudioTrack = audio;
            OnPropertyChanged(nameof(SelectedAudioTrack));
        }

        var subtitle = SubtitleTracks.FirstOrDefault(track => track.Id == _playback.MediaPlayer.Spu) ?? SubtitleTracks.FirstOrDefault();
        if (!Equals(_selectedSubtitleTrack, subtitle))
        {
            _selectedSubtitleTrack = subtitle;
            OnPropertyChanged(nameof(SelectedSubtitleTrack));
        }
    }

    private static void ReplaceTracks(ObservableCollection<MediaTrackOption> target, IReadOnlyList<MediaTrackOption> source)
    {
        // The collection is left alone when ids and names match pair by pair. This avoids clearing
        // it on every tick, which would reset any bound selection.
        if (target.Count == source.Count && target.Zip(source).All(pair => pair.First.Id == pair.Second.Id && pair.First.Name == pair.Second.Name))
        {
            return;
        }

        target.Clear();
        foreach (var track in source)
        {
            target.Add(track);
        }
    }

    private void SetAudioTrack(MediaTrackOption track)
    {
        // The service reports success as a bool, and a failed switch shows a message instead of
        // throwing.
        if (!_playback.SetAudioTrack(track.Id))
        {
            StatusText = "Could not switch audio track.";
            return;
        }

        StatusText = $"Audio track: {track.Name}";
    }

    private void SetSubtitleTrack(MediaTrackOption track)
    {
        // Id -1 stands for no subtitles: Enabled becomes false and the status reads that subtitles
        // are disabled.
        SubtitleSettings.Enabled = track.Id != -1;
        if (!_playback.SetSubtitleTrack(track.Id))
        {
            StatusText = "Could not switch subtitle track.";
            return;
        }

        StatusText = track.Id == -1 ? "Subtitles disabled." : $"Subtitle track: {track.Name}";
    }

    private void ReportUnsupportedVideoTransforms()
    {
        // Any rotation or flip replaces the status text with this notice, even after a successful
        // apply.
        if (VideoAdjustments.Rotation != VideoRotation.Rotate0 || VideoAdjustments.FlipHorizontal || VideoAdjustments.FlipVertical)
        {
            StatusText = "Rotate/flip are experimental: LibVLCSharp.WPF does not expose safe live transform controls.";
        }
    }

    private async Task AutoLoadSubtitleAsync(MediaItem item)
    {
        // Network sources and blank paths have no folder to search, so no subtitle is looked for.
        if (MediaFormatHelper.IsNetworkSource(item.Source) || string.IsNullOrWhiteSpace(item.Source))
        {
            return;
        }

        var directory = Path.GetDirectoryName(item.Source);
        var baseName = Path.GetFileNameWithoutExtension(item.Source);
        if (string.IsNullOrWhiteSpace(directory) || string.IsNullOrWhiteSpace(baseName))
        {
            return;
        }

        // The first existing file in this extension order wins; for a file named movie.mkv,
        // movie.srt is tried first and movie.sub last.
        var candidate = new[] { ".srt", ".ass", ".ssa", ".sub" }
            .Select(extension => Path.Combine(directory, baseName + extension))
            .FirstOrDefault(File.Exists);

        if (candidate is not null)
        {
            try
            {
                await _playback.AddSubtitleAsync(candidate).ConfigureAwait(true);
                StatusText = $"Auto-loaded subtitle: {Path.GetFileName(candidate)}";
            }
            catch (Exception ex)
            {
                StatusText = $"Subtitle failed: {ex.Message}";
            }
        }
    }

    private void AddRecent(string source)
    {
        if (!Settings.RememberRecentFiles)
        {
            return;
        }

        // Removing before inserting moves an existing entry to the front instead of duplicating
        // it. The loop then drops entries from the end until ten remain.
        Settings.RecentFiles.Remove(source);
        Settings.RecentFiles.Insert(0, source);
        while (Settings.RecentFiles.Count > 10)
        {
            Settings.RecentFiles.RemoveAt(Settings.RecentFiles.Count - 1);
        }

        OnPropertyChanged(nameof(RecentFiles));
    }

    private bool FilterPlaylist(object item)
    {
        // Items that are not MediaItem and a blank search always pass, so an empty search shows
        // the whole list.
        if (item is not MediaItem mediaItem || string.IsNullOrWhiteSpace(SearchText))
        {
            return true;
        }

        // The match is a case-insensitive substring on either title or source; for example, "mkv"
        // matches every item whose path contains ".mkv".
        return mediaItem.Title.Contains(SearchText, StringComparison.OrdinalIgnoreCase)
               || mediaItem.Source.Contains(SearchText, StringComparison.OrdinalIgnoreCase);
    }

    private void MarkCurrentItem(MediaItem item)
    {
        // Every item is cleared first, so only the given item keeps IsCurrent.
        foreach (var playlistItem in Playlist)
        {
            playlistItem.IsCurrent = false;
        }

        item.IsCurrent = true;
        _currentItem = item;
        PlaylistView.Refresh();
        OnPropertyChanged(nameof(CurrentMediaSource));
        OnPropertyChanged(nameof(IsMediaLoaded));
        OnPropertyChanged(nameof(IsEmptyStateVisible));
    }

    private static MediaItem CreateItem(string source)
    {
        // Network sources keep the full source string as title. Local files use the file name
        // without extension, and a .iso extension in any case marks the item as an ISO image.
        var isNetwork = MediaFormatHelper.IsNetworkSource(source);
        var isIso = Path.GetExtension(source).Equals(".iso", StringComparison.OrdinalIgnoreCase);

        return new MediaItem
        {
            Source = source,
            Title = isNetwork ? source : Path.GetFileNameWithoutExtension(source),
            Kind = isNetwork
                ? MediaSourceKind.NetworkStream
                : isIso ? MediaSourceKind.Iso : MediaSourceKind.File
        };
    }
}
