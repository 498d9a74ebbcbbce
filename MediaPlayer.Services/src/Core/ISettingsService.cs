/*
 * Loads and saves the whole AppSettings object asynchronously, as one unit.
 */
using MediaPlayer.Settings;

namespace MediaPlayer.Core;

public interface ISettingsService
{
    Task<AppSettings> LoadAsync(CancellationToken cancellationToken = default);

    Task SaveAsync(AppSettings settings, CancellationToken cancellationToken = default);
}
