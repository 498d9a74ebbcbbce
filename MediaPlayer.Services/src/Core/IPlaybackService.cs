/*
 * Declares the playback contract: opening a MediaItem, transport and seeking, snapshots and
 * subtitle files, applying video, audio, subtitle and 3D settings, and reading media information
 * and track lists. State is read through the properties, and the two events signal state and
 * position changes.
 */
using MediaPlayer.Models;

namespace MediaPlayer.Core;

/// <summary>
/// Plays media through LibVLC; the members are the ones the view model and the 3D engine call.
/// </summary>
public interface IPlaybackService : IDisposable
{
    /// <summary>
    /// Exposes the libvlc player itself, so callers can read or set its values directly.
    /// </summary>
    LibVLCSharp.Shared.MediaPlayer MediaPlayer { get; }

    MediaItem? Current { get; }

    bool IsPlaying { get; }

    /// <summary>
    /// Length and Time are in milliseconds: the ten-second test clip reports a Length of 10000.
    /// </summary>
    long Length { get; }

    long Time { get; }

    float Position { get; }

    event EventHandler? PlaybackStateChanged;

    event EventHandler? PositionChanged;

    Task OpenAsync(MediaItem item, TimeSpan? startPosition = null, CancellationToken cancellationToken = default);

    Task PlayAsync(CancellationToken cancellationToken = default);

    Task PauseAsync(CancellationToken cancellationToken = default);

    Task StopAsync(CancellationToken cancellationToken = default);

    Task SeekAsync(float position, CancellationToken cancellationToken = default);

    Task SeekRelativeAsync(TimeSpan delta, CancellationToken cancellationToken = default);

    Task StepFrameAsync(CancellationToken cancellationToken = default);

    Task TakeSnapshotAsync(string filePath, CancellationToken cancellationToken = default);

    Task AddSubtitleAsync(string filePath, CancellationToken cancellationToken = default);

    void ApplyVideoAdjustments(VideoAdjustments adjustments);

    void ApplyAudioSettings(AudioSettings settings);

    void ApplySubtitleSettings(SubtitleSettings settings);

    void SetThreeDMode(ThreeDMode mode);

    MediaInformation GetMediaInformation();

    /// <summary>
    /// Both track lists hold an entry with Id -1, even when no media is open.
    /// </summary>
    IReadOnlyList<MediaTrackOption> GetAudioTracks();

    IReadOnlyList<MediaTrackOption> GetSubtitleTracks();

    bool SetAudioTrack(int id);

    bool SetSubtitleTrack(int id);
}
