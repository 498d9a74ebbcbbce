/*
 * Drives LibVlcVideo3DEngine on a real PlaybackService. Anaglyph is applied by reopening the
 * current media near its time, and other modes are refused with their status text. Each GetStatus
 * branch is checked by its message prefix.
 */
using MediaPlayer.Models;
using MediaPlayer.Services;
using Microsoft.Extensions.Logging.Abstractions;

namespace MediaPlayer.Tests;

public sealed class Video3DEngineTests : IDisposable
{
    private readonly TempFolder _temp = new();
    private readonly PlaybackService _playback = new(NullLogger<PlaybackService>.Instance);
    private readonly LibVlcVideo3DEngine _engine;

    /// <summary>
    /// Set in the constructor because it needs the _playback field, which a field initializer
    /// cannot reference.
    /// </summary>
    public Video3DEngineTests() => _engine = new LibVlcVideo3DEngine(_playback, NullLogger<LibVlcVideo3DEngine>.Instance);

    public void Dispose()
    {
        _playback.Dispose();
        _temp.Dispose();
    }

    /// <summary>
    /// The native handle of the loaded media; a new value shows that the media was reopened.
    /// </summary>
    private IntPtr LoadedMedia => _playback.MediaPlayer.Media?.NativeReference ?? IntPtr.Zero;

    [Fact]
    public async Task AnaglyphReopensTheCurrentItemNearItsTimeAndOtherModesAreRefused()
    {
        var source = await TestMedia.OpenClipAsync(_playback, _temp);
        _playback.MediaPlayer.Time = 5000;
        // The clip is moved five seconds in so the reopen can be checked to resume near that
        // point; 4500 allows half a second of drift.
        await TestMedia.WaitFor(() => _playback.Time >= 5000);
        var before = LoadedMedia;

        var result = _engine.Apply(new ThreeDSettings { Mode = ThreeDMode.AnaglyphRedCyan });

        Assert.True(result.Applied);
        Assert.True(result.RequiresRestart);
        Assert.True(_engine.Supports(Video3DCapability.RedCyanAnaglyph));
        await TestMedia.WaitFor(() => LoadedMedia != before && _playback.IsPlaying && _playback.Time >= 4500);
        Assert.Equal(source, _playback.Current?.Source);

        // Side-by-side output and simulated 3D are both refused, each with the text GetStatus
        // gives for the same settings.
        foreach (var refused in new[] { new ThreeDSettings { Mode = ThreeDMode.SideBySide }, new ThreeDSettings { Mode = ThreeDMode.AnaglyphRedCyan, Simulated3D = true } })
        {
            var anaglyph = LoadedMedia;
            var refusal = _engine.Apply(refused);
            Assert.False(refusal.Applied);
            Assert.Equal(_engine.GetStatus(refused), refusal.Message);
            // Refusing turns the filter off, which reopens the media without it.
            await TestMedia.WaitFor(() => LoadedMedia != anaglyph && _playback.IsPlaying);
        }

        Assert.False(_engine.Supports(Video3DCapability.SideBySideCompose));
    }

    [Theory]
    [InlineData(ThreeDMode.AnaglyphRedCyan, ThreeDInputType.SideBySide, false, "Red/Cyan Anaglyph is applied")]
    [InlineData(ThreeDMode.Off, ThreeDInputType.SideBySide, true, "3D mode is off.")]
    [InlineData(ThreeDMode.TopBottom, ThreeDInputType.SideBySide, false, "SBS 3D requires")]
    [InlineData(ThreeDMode.TopBottom, ThreeDInputType.TwoD, false, "Top-Bottom 3D requires")]
    [InlineData(ThreeDMode.LeftEyeOnly, ThreeDInputType.TopBottom, false, "Top-Bottom 3D requires")]
    [InlineData(ThreeDMode.LeftEyeOnly, ThreeDInputType.TwoD, true, "Simulated 2D-to-3D depth requires")]
    [InlineData(ThreeDMode.LeftEyeOnly, ThreeDInputType.TwoD, false, "This 3D mode is experimental")]
    public void StatusNamesEachBranch(ThreeDMode mode, ThreeDInputType input, bool simulated, string expected)
    {
        // Off wins over the simulated flag. With TopBottom mode, the message names SBS for SBS
        // input but Top-Bottom for 2D input. 2D input gives the simulated-depth message only when
        // Simulated3D is set, and the experimental one otherwise.
        var status = _engine.GetStatus(new ThreeDSettings { Mode = mode, InputType = input, Simulated3D = simulated });

        Assert.StartsWith(expected, status);
    }
}
