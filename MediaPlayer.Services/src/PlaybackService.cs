/*
 * Wraps a LibVLC media player so callers can open media items, control transport and seeking, take
 * snapshots, add subtitles, apply video, audio and subtitle settings, list tracks and read a
 * parsed media summary. OpenAsync disposes the previous Media under _mediaLock, creates a new one
 * from the item's source, adds 3D filter options and starts playback. It then starts a background
 * parse that publishes MediaInformation only if its media is still the loaded one, and afterwards
 * raises PositionChanged. Player events are forwarded as two coarse events. Several LibVLC calls
 * go through InvokeIfExists, which matches a public method by name and argument count via
 * reflection and returns null when nothing matches.
 */
#nullable enable
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using LibVLCSharp.Shared;
using LibVLCSharp.Shared.Structures;
using MediaPlayer.Core;
using MediaPlayer.Helpers;
using MediaPlayer.Models;
using Microsoft.Extensions.Logging;

namespace MediaPlayer.Services;

public sealed class PlaybackService : IPlaybackService
{
    private readonly LibVLC _libVlc;
    private readonly ILogger<PlaybackService> _logger;
    /// <summary>
    /// Most recently opened media, replaced and disposed by each open and by Dispose, and read or
    /// written only under _mediaLock; the parse compares against it to detect that it has been
    /// superseded.
    /// </summary>
    private Media? _loadedMedia;
    /// <summary>
    /// Read only when media is created, because the 3D filters are media options; SetThreeDMode
    /// reopens the current item so a change takes effect.
    /// </summary>
    private ThreeDMode _threeDMode;
    /// <summary>
    /// Starts as an empty instance so GetMediaInformation never returns null before the first
    /// parse. It is not reset on open, so the previous item's summary stays until the new parse
    /// finishes.
    /// </summary>
    private MediaInformation _mediaInformation = new();
    private readonly object _mediaLock = new();

    public PlaybackService(ILogger<PlaybackService> logger)
    {
        _logger = logger;
        // Hardware decoding on any available backend, 1000 ms network and 300 ms file caching, and
        // dropping or skipping late frames.
        _libVlc = new LibVLC(
            "--avcodec-hw=any",
            "--network-caching=1000",
            "--file-caching=300",
            "--drop-late-frames",
            "--skip-frames");

        // Volume starts at 80 until ApplyAudioSettings sets it.
        MediaPlayer = new LibVLCSharp.Shared.MediaPlayer(_libVlc)
        {
            Volume = 80
        };

        // Time, position and length changes all collapse into PositionChanged, so subscribers
        // re-read Time, Length and Position rather than reading event data.
        MediaPlayer.TimeChanged += (_, _) => PositionChanged?.Invoke(this, EventArgs.Empty);
        MediaPlayer.PositionChanged += (_, _) => PositionChanged?.Invoke(this, EventArgs.Empty);
        MediaPlayer.LengthChanged += (_, _) => PositionChanged?.Invoke(this, EventArgs.Empty);
        // Playing, paused, stopped and end-reached all collapse into PlaybackStateChanged;
        // subscribers query IsPlaying for the actual state.
        MediaPlayer.Playing += (_, _) => PlaybackStateChanged?.Invoke(this, EventArgs.Empty);
        MediaPlayer.Paused += (_, _) => PlaybackStateChanged?.Invoke(this, EventArgs.Empty);
        MediaPlayer.Stopped += (_, _) => PlaybackStateChanged?.Invoke(this, EventArgs.Empty);
        MediaPlayer.EndReached += (_, _) => PlaybackStateChanged?.Invoke(this, EventArgs.Empty);
    }

    public LibVLCSharp.Shared.MediaPlayer MediaPlayer { get; }

    public MediaItem? Current { get; private set; }

    public bool IsPlaying => MediaPlayer.IsPlaying;

    public long Length => MediaPlayer.Length;

    public long Time => MediaPlayer.Time;

    public float Position => MediaPlayer.Position;

    public event EventHandler? PlaybackStateChanged;

    public event EventHandler? PositionChanged;

    public Task OpenAsync(MediaItem item, TimeSpan? startPosition = null, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // Current is set before the media is created, so if creation or Play fails, Current still
        // names the new item.
        Current = item;
        // The previous media is released before the new one is created. _loadedMedia holds the
        // only reference this class keeps. The lock keeps a running parse from reading it meanwhile.
        Media media;
        lock (_mediaLock)
        {
            _loadedMedia?.Dispose();
            _loadedMedia = media = CreateMedia(item);
        }

        ApplyThreeDMediaOptions(media);

        var played = MediaPlayer.Play(media);
        // The start time is applied only when it is positive, so a null, zero or negative value
        // starts from the beginning.
        if (startPosition.HasValue && startPosition.Value > TimeSpan.Zero)
        {
            MediaPlayer.Time = (long)startPosition.Value.TotalMilliseconds;
        }

        // Play's result is checked only after the seek; on failure the new media stays in
        // _loadedMedia and Current until the next open or Dispose.
        if (!played)
        {
            throw new InvalidOperationException($"Unable to open media source: {item.Source}");
        }

        // The parse is not awaited, so OpenAsync completes at once; the token is still passed to
        // the parse.
        _ = ParseMediaInformationAsync(media, item, cancellationToken);
        _logger.LogInformation("Opened media {Source}", item.Source);
        return Task.CompletedTask;
    }

    public Task PlayAsync(CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        MediaPlayer.Play();
        return Task.CompletedTask;
    }

    public Task PauseAsync(CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        MediaPlayer.Pause();
        return Task.CompletedTask;
    }

    public Task StopAsync(CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        MediaPlayer.Stop();
        return Task.CompletedTask;
    }

    public Task SeekAsync(float position, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // Position is a fraction of the length, so 1.3 becomes 1 and -0.2 becomes 0.
        MediaPlayer.Position = Math.Clamp(position, 0f, 1f);
        return Task.CompletedTask;
    }

    public Task SeekRelativeAsync(TimeSpan delta, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // With a zero or negative length, the clamp below would have an upper bound under its
        // lower bound, which Math.Clamp rejects by throwing, so the method returns instead.
        if (Length <= 0)
        {
            return Task.CompletedTask;
        }

        // Example: Time 5000 with a delta of -10 s gives -5000, which is clamped to 0.
        MediaPlayer.Time = Math.Clamp(Time + (long)delta.TotalMilliseconds, 0, Length);
        return Task.CompletedTask;
    }

    public Task StepFrameAsync(CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // Reflective call: if the player has no matching NextFrame, nothing happens, and no result
        // is checked.
        InvokeIfExists(MediaPlayer, "NextFrame");
        return Task.CompletedTask;
    }

    public Task TakeSnapshotAsync(string filePath, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // A bare file name has no directory part, so no directory is created and the snapshot goes
        // wherever LibVLC resolves that name.
        var directory = Path.GetDirectoryName(filePath);
        if (!string.IsNullOrWhiteSpace(directory))
        {
            Directory.CreateDirectory(directory);
        }

        if (!MediaPlayer.TakeSnapshot(0, filePath, 0, 0))
        {
            throw new InvalidOperationException("LibVLC could not write the screenshot.");
        }

        return Task.CompletedTask;
    }

    public Task AddSubtitleAsync(string filePath, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        if (!File.Exists(filePath))
        {
            throw new FileNotFoundException("Subtitle file was not found.", filePath);
        }

        // AddSlave takes a URI (file:///...), not a plain path. It fails when no media is loaded.
        if (InvokeIfExists(MediaPlayer, "AddSlave", MediaSlaveType.Subtitle, new Uri(Path.GetFullPath(filePath)).AbsoluteUri, true) is false)
        {
            throw new InvalidOperationException("LibVLC could not add the subtitle.");
        }

        return Task.CompletedTask;
    }

    public void ApplyVideoAdjustments(VideoAdjustments adjustments)
    {
        // The adjust filter is switched on each call before its values are set, and nothing here
        // switches it off again.
        MediaPlayer.SetAdjustInt(VideoAdjustOption.Enable, 1);
        MediaPlayer.SetAdjustFloat(VideoAdjustOption.Brightness, (float)adjustments.Brightness);
        MediaPlayer.SetAdjustFloat(VideoAdjustOption.Contrast, (float)adjustments.Contrast);
        MediaPlayer.SetAdjustFloat(VideoAdjustOption.Saturation, (float)adjustments.Saturation);
        MediaPlayer.SetAdjustFloat(VideoAdjustOption.Gamma, (float)adjustments.Gamma);
        MediaPlayer.SetAdjustFloat(VideoAdjustOption.Hue, (float)adjustments.Hue);
        ApplyAspectRatio(adjustments.AspectRatio);
        ApplyCrop(adjustments.Crop);
        ApplyZoom(adjustments.Zoom);
        // null switches the deinterlace filter off.
        MediaPlayer.SetDeinterlace(adjustments.Deinterlace ? "blend" : null);
        // Sharpness and ColorTemperature are only logged; no player setting is changed for them.
        _logger.LogDebug("Applied video adjustments including sharpness {Sharpness} and color temperature {Temperature}K",
            adjustments.Sharpness,
            adjustments.ColorTemperature);
    }

    public void ApplyAudioSettings(AudioSettings settings)
    {
        // VolumeBoost is clamped to 0..300, so 350 becomes 300.
        MediaPlayer.Volume = Math.Clamp(settings.VolumeBoost, 0, 300);
        MediaPlayer.Mute = settings.IsMuted;
        // Speed is clamped to 0.25..4.0 and passed as float, so 6.0 becomes 4.0.
        InvokeIfExists(MediaPlayer, "SetRate", (float)Math.Clamp(settings.PlaybackSpeed, 0.25, 4.0));
        // Milliseconds are multiplied by 1000 for LibVLC's microsecond delay, so 250 ms becomes
        // 250000.
        InvokeIfExists(MediaPlayer, "SetAudioDelay", settings.AudioDelayMs * 1000L);
        ApplyEqualizer(settings);
    }

    public void ApplySubtitleSettings(SubtitleSettings settings)
    {
        MediaPlayer.SetSpuDelay(settings.DelayMs * 1000L);
        // Disabling selects track -1; enabling does not reselect any track, so the current
        // selection is kept.
        if (!settings.Enabled)
        {
            MediaPlayer.SetSpu(-1);
        }
    }

    public void SetThreeDMode(ThreeDMode mode)
    {
        _threeDMode = mode;
        if (Current is not null)
        {
            // Time can be negative when nothing is playing, so it is floored at 0, and OpenAsync
            // then skips the seek.
            var resume = TimeSpan.FromMilliseconds(Math.Max(0, Time));
            // Fire-and-forget: the reopen runs synchronously inside OpenAsync, and its failures
            // are only logged.
            _ = ReopenForThreeDModeAsync(Current, resume);
        }
    }

    public MediaInformation GetMediaInformation()
    {
        return _mediaInformation;
    }

    public IReadOnlyList<MediaTrackOption> GetAudioTracks()
    {
        return BuildTrackOptions(MediaPlayer.AudioTrackDescription, "No audio tracks");
    }

    public IReadOnlyList<MediaTrackOption> GetSubtitleTracks()
    {
        var options = BuildTrackOptions(MediaPlayer.SpuDescription, "No subtitle tracks").ToList();
        // When there are no subtitle tracks, BuildTrackOptions already returns a -1 placeholder,
        // so no disable entry is added and that placeholder is the only option.
        if (options.All(track => track.Id != -1))
        {
            options.Insert(0, new MediaTrackOption
            {
                Id = -1,
                Name = "Disable subtitles"
            });
        }

        return options;
    }

    public bool SetAudioTrack(int id)
    {
        try
        {
            // A thrown exception is logged and turned into false, so callers see one failure
            // signal.
            return MediaPlayer.SetAudioTrack(id);
        }
        catch (Exception exception)
        {
            _logger.LogWarning(exception, "Could not switch audio track {TrackId}", id);
            return false;
        }
    }

    public bool SetSubtitleTrack(int id)
    {
        try
        {
            return MediaPlayer.SetSpu(id);
        }
        catch (Exception exception)
        {
            _logger.LogWarning(exception, "Could not switch subtitle track {TrackId}", id);
            return false;
        }
    }

    public void Dispose()
    {
        // The player is disposed before the media it plays, and LibVLC last, because both the
        // player and the media were created from it.
        MediaPlayer.Dispose();
        lock (_mediaLock)
        {
            _loadedMedia?.Dispose();
            _loadedMedia = null;
        }

        _libVlc.Dispose();
    }

    /// <summary>
    /// Network sources become URIs as given; an existing directory gets a trailing separator first,
    /// so /media/clips becomes /media/clips/; any other source is made absolute before it becomes a
    /// URI.
    /// </summary>
    private Media CreateMedia(MediaItem item)
    {
        if (MediaFormatHelper.IsNetworkSource(item.Source))
        {
            return new Media(_libVlc, new Uri(item.Source));
        }

        if (Directory.Exists(item.Source))
        {
            var folderUri = new Uri(item.Source.EndsWith(Path.DirectorySeparatorChar)
                ? item.Source
                : item.Source + Path.DirectorySeparatorChar);
            return new Media(_libVlc, folderUri);
        }

        return new Media(_libVlc, new Uri(Path.GetFullPath(item.Source)));
    }

    private async Task ReopenForThreeDModeAsync(MediaItem current, TimeSpan resume)
    {
        try
        {
            await OpenAsync(current, resume).ConfigureAwait(false);
        }
        catch (Exception exception)
        {
            // OpenAsync does all its work synchronously, so its exceptions surface inside this
            // try.
            _logger.LogWarning(exception, "Could not reopen media for 3D mode {Mode}", _threeDMode);
        }
    }

    private void ApplyThreeDMediaOptions(Media media)
    {
        // Left eye crops from the right and right eye crops from the left. Any other mode adds no
        // option, so reopening in that mode drops the filters.
        switch (_threeDMode)
        {
            case ThreeDMode.AnaglyphRedCyan:
                media.AddOption(":video-filter=anaglyph");
                break;
            case ThreeDMode.LeftEyeOnly:
                media.AddOption(":video-filter=croppadd");
                media.AddOption(":croppadd-cropright=50%");
                break;
            case ThreeDMode.RightEyeOnly:
                media.AddOption(":video-filter=croppadd");
                media.AddOption(":croppadd-cropleft=50%");
                break;
        }
    }

    private void ApplyAspectRatio(VideoAspectRatio aspectRatio)
    {
        // null resets to the source aspect; libvlc ignores "0".
        MediaPlayer.AspectRatio = aspectRatio switch
        {
            VideoAspectRatio.Ratio16x9 => "16:9",
            VideoAspectRatio.Ratio4x3 => "4:3",
            VideoAspectRatio.Ratio21x9 => "21:9",
            _ => null
        };
    }

    private void ApplyCrop(VideoCropMode crop)
    {
        // Any other crop mode maps to null, which clears the crop geometry.
        MediaPlayer.CropGeometry = crop switch
        {
            VideoCropMode.Ratio16x9 => "16:9",
            VideoCropMode.Ratio4x3 => "4:3",
            VideoCropMode.Square1x1 => "1:1",
            _ => null
        };
    }

    private void ApplyZoom(double zoom)
    {
        // Zoom is clamped to 0.25..4.0, so 5 becomes 4.
        MediaPlayer.Scale = (float)Math.Clamp(zoom, 0.25, 4.0);
    }

    private async Task ParseMediaInformationAsync(Media media, MediaItem item, CancellationToken cancellationToken)
    {
        try
        {
            // The parse has a 5000 ms timeout. Failure, timeout or cancellation is only logged at
            // debug level, and the summary is still built from whatever the media reports.
            await media.Parse(MediaParseOptions.ParseNetwork | MediaParseOptions.ParseLocal, 5000, cancellationToken).ConfigureAwait(false);
        }
        catch (Exception exception)
        {
            _logger.LogDebug(exception, "Media parsing failed for {Source}", item.Source);
        }

        lock (_mediaLock)
        {
            // A newer open has disposed this media, and its information must not replace the newer item's.
            if (media != _loadedMedia)
            {
                return;
            }

            _mediaInformation = BuildMediaInformation(media, item);
        }

        // Raised outside the lock so subscribers re-read the display after the new summary is
        // stored.
        PositionChanged?.Invoke(this, EventArgs.Empty);
    }

    private MediaInformation BuildMediaInformation(Media media, MediaItem item)
    {
        var tracks = media.Tracks ?? Array.Empty<MediaTrack>();
        // Casting to nullable makes FirstOrDefault return null instead of a default struct when no
        // track of that type exists.
        var video = tracks.Where(track => track.TrackType == TrackType.Video).Select(track => (MediaTrack?)track).FirstOrDefault();
        var audio = tracks.Where(track => track.TrackType == TrackType.Audio).Select(track => (MediaTrack?)track).FirstOrDefault();
        var videoData = video?.Data.Video;
        var audioData = audio?.Data.Audio;
        // When the media reports no duration, the player's length is used instead.
        var duration = media.Duration > 0 ? media.Duration : Length;

        // "hh" shows only the hours part, so 5025000 ms gives 01:23:45, while a length over a day
        // drops the days. Fps of 30000/1001 formats as 29.97. A missing video size falls back to
        // the live output size.
        return new MediaInformation
        {
            FileName = MediaFormatHelper.IsNetworkSource(item.Source) ? item.Title : Path.GetFileName(item.Source),
            FilePath = item.Source,
            Duration = duration > 0 ? TimeSpan.FromMilliseconds(duration).ToString(@"hh\:mm\:ss") : "Unknown",
            FileSize = GetFileSize(item.Source),
            Resolution = videoData is { Width: > 0, Height: > 0 }
                ? $"{videoData.Value.Width} x {videoData.Value.Height}"
                : GetLiveResolution(),
            Fps = videoData is { FrameRateDen: > 0 }
                ? $"{(double)videoData.Value.FrameRateNum / videoData.Value.FrameRateDen:0.###}"
                : "Unknown",
            VideoCodec = video is null ? "Unknown" : FourCcToString(video.Value.Codec),
            AudioInfo = audio is null ? "Unknown" : BuildAudioInfo(audio.Value, audioData)
        };
    }

    private string GetLiveResolution()
    {
        uint width = 0;
        uint height = 0;
        // Queries the first video output; the sizes are unsigned, so the checks reject only zero.
        if (!MediaPlayer.Size(0, ref width, ref height) || width <= 0 || height <= 0)
        {
            return "Unknown";
        }

        return $"{width} x {height}";
    }

    /// <summary>
    /// Example: 2 channels, 48000 Hz and bitrate 128999 give "&lt;codec&gt;, 2 ch, 48000 Hz, 128
    /// kbps", since the kbps division truncates.
    /// </summary>
    private static string BuildAudioInfo(MediaTrack audio, AudioTrack? audioData)
    {
        var segments = new List<string> { FourCcToString(audio.Codec) };
        if (audioData is { Channels: > 0 }) segments.Add($"{audioData.Value.Channels} ch");
        if (audioData is { Rate: > 0 }) segments.Add($"{audioData.Value.Rate} Hz");
        if (audio.Bitrate > 0) segments.Add($"{audio.Bitrate / 1000} kbps");
        return string.Join(", ", segments.Where(part => !string.IsNullOrWhiteSpace(part)));
    }

    /// <summary>
    /// A null or empty description list yields one -1 placeholder with emptyText, and unnamed
    /// tracks become "Track N".
    /// </summary>
    private static IReadOnlyList<MediaTrackOption> BuildTrackOptions(IEnumerable<TrackDescription>? descriptions, string emptyText)
    {
        if (descriptions is null)
        {
            return new[] { new MediaTrackOption { Id = -1, Name = emptyText } };
        }

        var options = descriptions.Select(track => new MediaTrackOption
        {
            Id = track.Id,
            Name = string.IsNullOrWhiteSpace(track.Name) ? $"Track {track.Id}" : track.Name
        }).ToList();

        return options.Count == 0 ? new List<MediaTrackOption> { new() { Id = -1, Name = emptyText } } : options;
    }

    private static string GetFileSize(string source)
    {
        try
        {
            // Only existing local files get a size; network sources, directories and read errors
            // give "Unknown".
            return File.Exists(source) ? FormatBytes(new FileInfo(source).Length) : "Unknown";
        }
        catch
        {
            return "Unknown";
        }
    }

    private static string FormatBytes(long bytes)
    {
        string[] suffixes = { "B", "KB", "MB", "GB", "TB" };
        double value = bytes;
        var index = 0;
        // Divides by 1024 until below 1024 or until TB is reached, so 1572864 gives "1.5 MB" and
        // larger values stay in TB.
        while (value >= 1024 && index < suffixes.Length - 1)
        {
            value /= 1024;
            index++;
        }

        return $"{value:0.##} {suffixes[index]}";
    }

    private static string FourCcToString(uint codec)
    {
        if (codec == 0)
        {
            return "Unknown";
        }

        // Bytes come in platform byte order. Non-printable bytes become '?' and are trimmed from
        // the ends; if nothing is left, the hex form is used, so 1 gives "0x00000001".
        var bytes = BitConverter.GetBytes(codec);
        var text = new string(bytes.Select(value => value is >= 32 and <= 126 ? (char)value : '?').ToArray()).Trim('\0', ' ', '?');
        return string.IsNullOrWhiteSpace(text) ? $"0x{codec:X8}" : text;
    }

    /// <summary>
    /// The equalizer is created through reflection and disposed right after it is handed to the
    /// player. If Create is not found, the equalizer is built with its constructor.
    /// </summary>
    private void ApplyEqualizer(AudioSettings settings)
    {
        var type = typeof(Equalizer);
        var create = type.GetMethod("Create", BindingFlags.Static | BindingFlags.Public);
        // Falls back to the constructor when Create is missing or its result is not IDisposable.
        var equalizer = create?.Invoke(null, null) as IDisposable ?? new Equalizer();

        try
        {
            // The preamp is the sum of BassBoost and Treble, and each band's index is passed as
            // uint after its amplitude.
            InvokeIfExists(equalizer, "SetPreamp", (float)(settings.BassBoost + settings.Treble));
            for (uint index = 0; index < settings.EqualizerBands.Length; index++)
            {
                InvokeIfExists(equalizer, "SetAmp", (float)settings.EqualizerBands[index], index);
            }

            InvokeIfExists(MediaPlayer, "SetEqualizer", equalizer);
        }
        finally
        {
            // Runs even when a call above throws, so the equalizer never outlives this method.
            equalizer.Dispose();
        }
    }

    /// <summary>
    /// Tries each public overload with the same argument count. Arguments are kept when they
    /// already fit the parameter type (nullable unwrapped), strings are parsed case-insensitively
    /// into enum parameters, and others go through Convert.ChangeType. The first overload whose
    /// arguments all convert is invoked. A void method also returns null, so callers cannot tell it
    /// from a missing one.
    /// </summary>
    private static object? InvokeIfExists(object target, string name, params object?[] args)
    {
        foreach (var candidate in target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public)
                     .Where(candidate => candidate.Name == name && candidate.GetParameters().Length == args.Length))
        {
            var parameters = candidate.GetParameters();
            var converted = new object?[args.Length];
            var compatible = true;
            for (var index = 0; index < args.Length; index++)
            {
                var targetType = Nullable.GetUnderlyingType(parameters[index].ParameterType) ?? parameters[index].ParameterType;
                if (args[index] is null)
                {
                    converted[index] = null;
                    continue;
                }

                if (targetType.IsInstanceOfType(args[index]))
                {
                    converted[index] = args[index];
                    continue;
                }

                // A conversion that throws marks this overload incompatible, and the next one is
                // tried.
                try
                {
                    converted[index] = targetType.IsEnum && args[index] is string text
                        ? Enum.Parse(targetType, text, true)
                        : Convert.ChangeType(args[index], targetType);
                }
                catch
                {
                    compatible = false;
                    break;
                }
            }

            if (compatible)
            {
                try
                {
                    return candidate.Invoke(target, converted);
                }
                catch (TargetInvocationException)
                {
                    throw;
                }
                catch
                {
                    return null;
                }
            }
        }

        return null;
    }
}
