/*
 * Checks by example how MediaFormatHelper tells URLs from paths, and which extensions count as
 * media.
 */
using MediaPlayer.Helpers;

namespace MediaPlayer.Tests;

public sealed class MediaFormatHelperTests
{
    /// <summary>
    /// A drive path such as C:\ fails the "://" check, so Uri is never asked about it.
    /// </summary>
    [Theory]
    [InlineData("http://host/a.mp4", true)]
    [InlineData("rtsp://host:554/live", true)]
    [InlineData("file:///home/user/a.mp4", true)]
    [InlineData("/home/user/a.mp4", false)]
    [InlineData(@"C:\Videos\a.mp4", false)]
    [InlineData("movies/folder", false)]
    public void TellsUrlsFromPaths(string source, bool expected)
    {
        Assert.Equal(expected, MediaFormatHelper.IsNetworkSource(source));
    }

    /// <summary>
    /// Matching ignores case, and a name with no extension gives an empty extension, which is not
    /// in the set.
    /// </summary>
    [Theory]
    [InlineData("/v/a.MKV", true)]
    [InlineData("/v/a.opus", true)]
    [InlineData("/v/a.txt", false)]
    [InlineData("/v/noextension", false)]
    public void KnowsTheOpenDialogExtensions(string path, bool expected)
    {
        Assert.Equal(expected, MediaFormatHelper.IsSupportedMediaFile(path));
    }
}
