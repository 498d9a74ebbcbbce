namespace MediaPlayer.UI.Backends;

/// <summary>
/// Describes a selectable playback backend for display and availability checks.
/// </summary>
public interface IMediaPlaybackBackend
{
    /// <summary>
    /// The friendly name displayed to the user.
    /// </summary>
    string Name { get; }

    /// <summary>
    /// Current status of the backend.
    /// </summary>
    string Status { get; }

    /// <summary>
    /// Indicates if the backend is ready to use.
    /// </summary>
    bool IsInstalled { get; }
}
