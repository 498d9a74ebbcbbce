/*
 * Saves and loads AppSettings through separate SettingsService instances, with the settings kept
 * under a temp config folder. It also checks that a missing file or null JSON gives defaults.
 */
using MediaPlayer.Services;
using MediaPlayer.Settings;

namespace MediaPlayer.Tests;

/// <summary>
/// On Linux the application data folder follows XDG_CONFIG_HOME, which each test points at its own
/// temp folder.
/// </summary>
public sealed class SettingsServiceTests : IDisposable
{
    private readonly TempFolder _temp = new();
    /// <summary>
    /// The field initializer runs before the constructor body changes the variable, so this
    /// captures the old value for Dispose to restore.
    /// </summary>
    private readonly string? _previous = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");

    public SettingsServiceTests() => Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _temp.Path);

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _previous);
        _temp.Dispose();
    }

    [Fact]
    public async Task SavedSettingsComeBackInANewInstance()
    {
        var settings = new AppSettings { DefaultVolume = 42, ScreenshotFolder = "/shots", RecentFiles = ["a.mp4"] };
        settings.Skin.AccentColor = "#FF112233";
        await new SettingsService().SaveAsync(settings);

        var loaded = await new SettingsService().LoadAsync();

        Assert.Equal(42, loaded.DefaultVolume);
        Assert.Equal("/shots", loaded.ScreenshotFolder);
        Assert.Equal(["a.mp4"], loaded.RecentFiles);
        Assert.Equal("#FF112233", loaded.Skin.AccentColor);
    }

    [Fact]
    public async Task MissingOrNullFileGivesDefaults()
    {
        var service = new SettingsService();
        Assert.Equal(80, (await service.LoadAsync()).DefaultVolume);

        // Loading with no file leaves exactly one folder under the config home, the one meant for
        // settings.json. Writing the JSON literal null there must still give the default volume of
        // 80.
        var folder = Directory.GetDirectories(_temp.Path).Single();
        await File.WriteAllTextAsync(Path.Combine(folder, "settings.json"), "null");

        Assert.Equal(80, (await service.LoadAsync()).DefaultVolume);
    }
}
