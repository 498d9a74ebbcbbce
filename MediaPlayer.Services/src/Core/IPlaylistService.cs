/*
 * Saves media items to M3U and XSPF playlist files and loads them back as read-only lists, with
 * one async save and one async load per format.
 */
using MediaPlayer.Models;

namespace MediaPlayer.Core;

public interface IPlaylistService
{
    Task SaveM3uAsync(IEnumerable<MediaItem> items, string filePath, CancellationToken cancellationToken = default);

    Task<IReadOnlyList<MediaItem>> LoadM3uAsync(string filePath, CancellationToken cancellationToken = default);

    Task SaveXspfAsync(IEnumerable<MediaItem> items, string filePath, CancellationToken cancellationToken = default);

    Task<IReadOnlyList<MediaItem>> LoadXspfAsync(string filePath, CancellationToken cancellationToken = default);
}
