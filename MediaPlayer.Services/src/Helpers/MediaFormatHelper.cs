namespace MediaPlayer.Helpers;

/// <summary>
/// Tells URLs from local paths, and media files from other files.
/// </summary>
public static class MediaFormatHelper
{
    /// <summary>
    /// The extensions of the "Open media" dialog filter.
    /// </summary>
    private static readonly HashSet<string> SupportedExtensions = new(StringComparer.OrdinalIgnoreCase)
    {
        ".mp4", ".mkv", ".avi", ".mov", ".flv", ".wmv", ".webm", ".mpeg", ".mpg", ".ts", ".mts", ".m2ts", ".3gp",
        ".ogg", ".ogv", ".vob", ".iso", ".mp3", ".aac", ".flac", ".wav", ".m4a", ".ac3", ".dts", ".opus"
    };

    /// <summary>
    /// True for a source written as scheme://..., such as http, rtsp or a file:// location from a
    /// saved XSPF playlist; a drive letter such as C:\ is a path, not a scheme.
    /// </summary>
    public static bool IsNetworkSource(string source)
    {
        return !string.IsNullOrWhiteSpace(source)
               && source.Contains("://", StringComparison.Ordinal)
               && Uri.TryCreate(source, UriKind.Absolute, out _);
    }

    public static bool IsSupportedMediaFile(string path)
    {
        return SupportedExtensions.Contains(Path.GetExtension(path));
    }
}
