/*
 * Persists application settings as indented JSON in a fixed file inside an application folder
 * under the user's roaming application data directory, creating that folder when the service is
 * constructed.
 */
using System.Text.Json;
using MediaPlayer.Core;
using MediaPlayer.Settings;

namespace MediaPlayer.Services;

public sealed class SettingsService : ISettingsService {
    private readonly string _settingsPath;
    private static readonly JsonSerializerOptions JsonOptions = new() { WriteIndented = true };

    public SettingsService() {
        string directory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ReachVideoStudio");
        // CreateDirectory does nothing when the folder already exists, so constructing the service
        // repeatedly is harmless.
        Directory.CreateDirectory(directory);
        _settingsPath = Path.Combine(directory, "settings.json");
    }

    public async Task<AppSettings> LoadAsync(CancellationToken cancellationToken = default) {
        // A missing file, or JSON that deserializes to null such as the literal null, yields
        // default settings instead of an error.
        if (!File.Exists(_settingsPath)) {
            return new AppSettings();
        }

        await using FileStream stream = File.OpenRead(_settingsPath);
        AppSettings? settings = await JsonSerializer.DeserializeAsync<AppSettings>(stream, JsonOptions, cancellationToken).ConfigureAwait(false);
        return settings ?? new AppSettings();
    }

    public async Task SaveAsync(AppSettings settings, CancellationToken cancellationToken = default) {
        // File.Create truncates any existing file, so the whole settings object replaces the
        // previous content.
        await using FileStream stream = File.Create(_settingsPath);
        await JsonSerializer.SerializeAsync(stream, settings, JsonOptions, cancellationToken).ConfigureAwait(false);
    }
}
