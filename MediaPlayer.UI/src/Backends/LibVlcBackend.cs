/*
 * Backend descriptor for LibVLC that always reports itself as installed.
 */
namespace MediaPlayer.UI.Backends;

public sealed class LibVlcBackend : IMediaPlaybackBackend
{
    public string Name => "LibVLC Stable";

    public string Status => "Installed";

    public bool IsInstalled => true;
}
