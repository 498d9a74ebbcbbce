using System.Diagnostics;
using System.Text;
using LibVLCSharp.Shared;
using MediaPlayer.Models;
using MediaPlayer.Services;

namespace MediaPlayer.Tests;

/// <summary>
/// Media the tests write themselves, and polling with a time limit for states that libvlc reaches
/// on its own threads.
/// </summary>
public static class TestMedia
{
    /// <summary>
    /// Writes an uncompressed YUV4MPEG2 (4:2:0) video whose frames fade from dark to light.
    /// </summary>
    public static string WriteY4m(string path, int width, int height, int fps, int frames)
    {
        using var stream = File.Create(path);
        stream.Write(Encoding.ASCII.GetBytes($"YUV4MPEG2 W{width} H{height} F{fps}:1 Ip A1:1 C420jpeg\n"));
        var lumaSize = width * height;
        var frame = new byte[lumaSize + lumaSize / 2];
        for (var index = 0; index < frames; index++)
        {
            Array.Fill(frame, (byte)(16 + index * 200 / frames), 0, lumaSize);
            Array.Fill(frame, (byte)128, lumaSize, lumaSize / 2);
            stream.Write(Encoding.ASCII.GetBytes("FRAME\n"));
            stream.Write(frame);
        }

        return path;
    }

    /// <summary>
    /// Writes a ten-second clip into the folder, opens it and waits until it plays with a known
    /// length; paused on request. Returns the clip's path.
    /// </summary>
    public static async Task<string> OpenClipAsync(PlaybackService playback, TempFolder temp, bool pause = false)
    {
        var source = WriteY4m(temp.File("clip.y4m"), 64, 48, 25, 250);
        await playback.OpenAsync(new MediaItem { Title = "clip", Source = source });
        await WaitFor(() => playback.IsPlaying && playback.Length > 0);
        if (pause)
        {
            await playback.PauseAsync();
            await WaitFor(() => playback.MediaPlayer.State == VLCState.Paused);
        }

        return source;
    }

    /// <summary>
    /// Writes a subtitle file with one cue over the first nine seconds.
    /// </summary>
    public static string WriteSrt(string path)
    {
        File.WriteAllText(path, "1\n00:00:00,000 --> 00:00:09,000\nHello\n\n");
        return path;
    }

    public static async Task WaitFor(Func<bool> condition, int timeoutMs = 10000)
    {
        var clock = Stopwatch.StartNew();
        while (!condition())
        {
            if (clock.ElapsedMilliseconds > timeoutMs)
            {
                throw new TimeoutException("The awaited playback state was not reached in time.");
            }

            await Task.Delay(50);
        }
    }
}
