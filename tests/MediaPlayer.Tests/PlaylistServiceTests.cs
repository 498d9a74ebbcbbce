/*
 * Round-trips items through PlaylistService's M3U and XSPF formats and checks what comes back:
 * sources, derived titles, and whether each entry counts as a file or a network stream.
 */
using MediaPlayer.Helpers;
using MediaPlayer.Models;
using MediaPlayer.Services;

namespace MediaPlayer.Tests;

public sealed class PlaylistServiceTests : IDisposable
{
    private readonly TempFolder _temp = new();
    private readonly PlaylistService _service = new();

    public void Dispose() => _temp.Dispose();

    [Fact]
    public async Task M3uRoundTripKeepsSourcesAndMarksNetworkEntries()
    {
        var path = _temp.File("list.m3u");
        // Only a path is built here; the file is never created, so loading does not depend on it
        // existing.
        var local = _temp.File("Holiday Clip.mp4");
        await _service.SaveM3uAsync(
        [
            new MediaItem { Title = "ignored", Source = local, Duration = TimeSpan.FromSeconds(90.7) },
            new MediaItem { Title = "stream", Source = "rtsp://camera.local/live" }
        ], path);
        // A blank line, a comment and a whitespace-only line are added to show that loading skips
        // them, which leaves two items.
        await File.AppendAllLinesAsync(path, ["", "# a comment", "   "]);

        var items = await _service.LoadM3uAsync(path);

        Assert.Equal(2, items.Count);
        Assert.Equal(local, items[0].Source);
        // The saved title is not kept: a file entry takes its name without extension, and a
        // network entry takes its URL.
        Assert.Equal("Holiday Clip", items[0].Title);
        Assert.Equal(MediaSourceKind.File, items[0].Kind);
        Assert.Equal("rtsp://camera.local/live", items[1].Title);
        Assert.Equal(MediaSourceKind.NetworkStream, items[1].Kind);
    }

    [Fact]
    public async Task XspfRoundTripGivesLocationsBackAndFileUrisOpenAsUrls()
    {
        var path = _temp.File("list.xspf");
        var local = _temp.File("clip.mkv");
        var saved = new Uri(_temp.File("saved.mkv")).AbsoluteUri;
        await _service.SaveXspfAsync(
        [
            new MediaItem { Title = "clip", Source = local },
            new MediaItem { Title = "again", Source = saved },
            new MediaItem { Title = "web", Source = "https://example.org/a.mp4" }
        ], path);

        var items = await _service.LoadXspfAsync(path);

        Assert.Equal(local, new Uri(items[0].Source).LocalPath);
        Assert.Equal(saved, items[1].Source);
        Assert.True(MediaFormatHelper.IsNetworkSource(items[1].Source));
        Assert.Equal(MediaSourceKind.NetworkStream, items[1].Kind);
        Assert.Equal("https://example.org/a.mp4", items[2].Source);
    }
}
