/*
 * Runs the real PlaybackService against the machine's libvlc on Y4M and SRT files the tests write.
 * The tests check media information, bounded relative seeks, snapshot folders, subtitle loading,
 * and how audio, subtitle and video settings land on the libvlc player. Each test gets a fresh
 * service and temp folder, and it waits by polling because libvlc changes state on its own
 * threads.
 */
using MediaPlayer.Models;
using MediaPlayer.Services;
using Microsoft.Extensions.Logging.Abstractions;

namespace MediaPlayer.Tests;

/// <summary>
/// The real PlaybackService on the machine's libvlc, playing a clip that the test writes itself.
/// </summary>
public sealed class PlaybackServiceTests : IDisposable
{
    private readonly TempFolder _temp = new();
    private readonly PlaybackService _playback = new(NullLogger<PlaybackService>.Instance);

    /// <summary>
    /// The service is disposed before the folder that holds its clip is deleted.
    /// </summary>
    public void Dispose()
    {
        _playback.Dispose();
        _temp.Dispose();
    }

    [Fact]
    public async Task OpenPlaysALocalFileAndReportsItsInformation()
    {
        // Each open disposes the media before it, whose parse may still be running.
        var other = new MediaItem { Source = TestMedia.WriteY4m(_temp.File("other.y4m"), 32, 24, 25, 250) };
        for (var round = 0; round < 30; round++)
        {
            await _playback.OpenAsync(other);
        }

        await TestMedia.OpenClipAsync(_playback, _temp);
        await TestMedia.WaitFor(() => _playback.GetMediaInformation() is { FileName: "clip.y4m", Resolution: not "Unknown" });

        var info = _playback.GetMediaInformation();
        // At 25 fps, 250 frames make ten seconds, which is 10000 ms. The file has 41 header bytes
        // plus 250 frames of 6 + 4608 bytes, for 1,153,541 bytes in all. That is 1.10 in units of
        // 1024 × 1024 bytes.
        Assert.Equal(10000, _playback.Length);
        Assert.Equal("clip.y4m", info.FileName);
        Assert.Equal("64 x 48", info.Resolution);
        Assert.Equal("25", info.Fps);
        Assert.Equal("00:00:10", info.Duration);
        Assert.Equal("1.1 MB", info.FileSize);
    }

    [Fact]
    public async Task RelativeSeeksStayWithinTheClip()
    {
        await TestMedia.OpenClipAsync(_playback, _temp, pause: true);

        // From a paused start at 0, -30 s must stop at 0 and +4 s must land exactly on 4000. The
        // five-minute jump may end playback, so either state is accepted before the range check.
        await _playback.SeekRelativeAsync(TimeSpan.FromSeconds(-30));
        await TestMedia.WaitFor(() => _playback.Time == 0);
        await _playback.SeekRelativeAsync(TimeSpan.FromSeconds(4));
        await TestMedia.WaitFor(() => _playback.Time == 4000);
        await _playback.SeekRelativeAsync(TimeSpan.FromMinutes(5));
        await TestMedia.WaitFor(() => _playback.Time >= 9000 || _playback.MediaPlayer.State == LibVLCSharp.Shared.VLCState.Ended);
        Assert.InRange(_playback.Time, 0, _playback.Length);
    }

    [Fact]
    public async Task SnapshotIsWrittenIntoAFolderItCreates()
    {
        await TestMedia.OpenClipAsync(_playback, _temp, pause: true);
        // Neither "shots" nor "deeper" exists yet, so TakeSnapshotAsync is expected to create
        // both.
        var path = Path.Combine(_temp.Path, "shots", "deeper", "snap.png");

        await _playback.TakeSnapshotAsync(path);

        Assert.True(new FileInfo(path).Length > 0);
    }

    [Fact]
    public async Task SubtitleFromAPathAddsATrackAndStopsCleanly()
    {
        // This test uses its own service, so stopping and disposing it are part of the test.
        // Adding a subtitle before any media is open must throw.
        var playback = new PlaybackService(NullLogger<PlaybackService>.Instance);
        var srt = TestMedia.WriteSrt(_temp.File("clip.srt"));
        await Assert.ThrowsAsync<InvalidOperationException>(() => playback.AddSubtitleAsync(srt));
        await TestMedia.OpenClipAsync(playback, _temp, pause: true);
        await Assert.ThrowsAsync<FileNotFoundException>(() => playback.AddSubtitleAsync(_temp.File("missing.srt")));

        await playback.AddSubtitleAsync(srt);

        // Id -1 is the entry the list holds even with nothing open, so any other Id means the file
        // became a track.
        await TestMedia.WaitFor(() => playback.GetSubtitleTracks().Any(track => track.Id != -1));
        await playback.StopAsync();
        playback.Dispose();
    }

    [Fact]
    public async Task AudioAndSubtitleSettingsReachThePlayer()
    {
        await TestMedia.OpenClipAsync(_playback, _temp, pause: true);

        // Speed 9 comes out as rate 4 and speed 0.1 as 0.25. Delays given in milliseconds reach
        // libvlc in microseconds.
        _playback.ApplyAudioSettings(new AudioSettings { PlaybackSpeed = 9, AudioDelayMs = 250 });
        Assert.Equal(4f, _playback.MediaPlayer.Rate);
        Assert.Equal(250000, _playback.MediaPlayer.AudioDelay);
        _playback.ApplyAudioSettings(new AudioSettings { PlaybackSpeed = 0.1 });
        Assert.Equal(0.25f, _playback.MediaPlayer.Rate);

        var srt = TestMedia.WriteSrt(_temp.File("clip.srt"));
        await _playback.AddSubtitleAsync(srt);
        // The test waits until the added track is selected, so that disabling visibly sets Spu
        // back to -1.
        await TestMedia.WaitFor(() => _playback.MediaPlayer.Spu != -1);
        _playback.ApplySubtitleSettings(new SubtitleSettings { Enabled = false, DelayMs = -300 });
        Assert.Equal(-1, _playback.MediaPlayer.Spu);
        Assert.Equal(-300000, _playback.MediaPlayer.SpuDelay);
    }

    [Fact]
    public void VideoAdjustmentsReachThePlayerWithZoomClamped()
    {
        // No media is open here. Zoom 12 is held to scale 4 and zoom 0 to 0.25, and the default
        // aspect and crop leave libvlc's values null.
        _playback.ApplyVideoAdjustments(new VideoAdjustments { AspectRatio = VideoAspectRatio.Ratio21x9, Crop = VideoCropMode.Square1x1, Zoom = 12 });
        Assert.Equal("21:9", _playback.MediaPlayer.AspectRatio);
        Assert.Equal("1:1", _playback.MediaPlayer.CropGeometry);
        Assert.Equal(4f, _playback.MediaPlayer.Scale);

        _playback.ApplyVideoAdjustments(new VideoAdjustments { Zoom = 0 });
        Assert.Null(_playback.MediaPlayer.AspectRatio);
        Assert.Null(_playback.MediaPlayer.CropGeometry);
        Assert.Equal(0.25f, _playback.MediaPlayer.Scale);
    }

    [Fact]
    public void TrackListsAlwaysOfferAnEntry()
    {
        Assert.Equal(-1, Assert.Single(_playback.GetAudioTracks()).Id);
        Assert.Contains(_playback.GetSubtitleTracks(), track => track.Id == -1);
    }
}
