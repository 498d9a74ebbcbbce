/*
 * Decodes media through a muted LibVLC player into a pinned managed buffer and raises FrameReady
 * with a fresh copy of each displayed picture. LibVLC calls SetupVideoFormat once the stream size
 * is known; it clamps the size, picks a 32-aligned pitch and line count, and reallocates the
 * pinned buffer to match. LockVideo then gives LibVLC that buffer's address to decode into, and
 * DisplayVideo copies it out. All three callbacks share the buffer and size fields under _sync.
 * Open must be called before any frames arrive.
 */
using System.IO;
using System.Runtime.InteropServices;
using LibVLCSharp.Shared;
using MediaPlayer.Helpers;

namespace MediaPlayer.UI.Rendering3D;

public sealed class LibVlcFrameSource : IDisposable
{
    private readonly LibVLC _libVlc;
    private readonly LibVLCSharp.Shared.MediaPlayer _mediaPlayer;
    private readonly object _sync = new();
    private Media? _media;
    private GCHandle _frameHandle;
    private byte[] _decodeBuffer = Array.Empty<byte>();
    /// <summary>
    /// Defaults used only if LibVLC locks a picture before format setup: 3840 bytes per row times
    /// Align(540, 32) = 544 lines gives 2,088,960 bytes.
    /// </summary>
    private int _width = 960;
    private int _height = 540;
    private int _pitch = 960 * 4;
    private bool _isDisposed;
    public string StatusMessage { get; private set; } = "Experimental LibVLC frame source idle.";

    public event EventHandler<VideoFrameBuffer>? FrameReady;

    public LibVlcFrameSource()
    {
        _libVlc = new LibVLC("--no-video-title-show", "--drop-late-frames", "--skip-frames", "--network-caching=1000");
        // Muted with volume 0, so this player never produces sound itself.
        _mediaPlayer = new LibVLCSharp.Shared.MediaPlayer(_libVlc)
        {
            Mute = true,
            Volume = 0
        };
        _mediaPlayer.SetVideoCallbacks(LockVideo, UnlockVideo, DisplayVideo);
        _mediaPlayer.SetVideoFormatCallbacks(SetupVideoFormat, CleanupVideoFormat);
    }

    public void Open(string source)
    {
        ObjectDisposedException.ThrowIf(_isDisposed, this);
        // Stopping first disposes any previous media before it is replaced.
        Stop();
        _media = CreateMedia(source);
        // On failure the status is set and thrown, and _media stays assigned until the next Stop.
        if (!_mediaPlayer.Play(_media))
        {
            StatusMessage = "Experimental LibVLC frame source could not open media.";
            throw new InvalidOperationException(StatusMessage);
        }

        StatusMessage = "Experimental LibVLC frame callbacks active. Audio remains on the normal LibVLC playback path.";
    }

    public void Stop()
    {
        if (_isDisposed)
        {
            return;
        }

        _mediaPlayer.Stop();
        _media?.Dispose();
        _media = null;
    }

    public void Dispose()
    {
        // Repeated calls return at once.
        if (_isDisposed)
        {
            return;
        }

        _isDisposed = true;
        Stop();
        if (_frameHandle.IsAllocated)
        {
            _frameHandle.Free();
        }

        _mediaPlayer.Dispose();
        _libVlc.Dispose();
    }

    /// <summary>
    /// Writes the pinned buffer's address into the first plane slot, so LibVLC decodes straight
    /// into _decodeBuffer; the lock covers only this handoff, not the decode itself.
    /// </summary>
    private nint LockVideo(nint opaque, nint planes)
    {
        lock (_sync)
        {
            EnsureBuffer();
            Marshal.WriteIntPtr(planes, _frameHandle.AddrOfPinnedObject());
            return nint.Zero;
        }
    }

    private void UnlockVideo(nint opaque, nint picture, nint planes)
    {
    }

    /// <summary>
    /// Copies the whole buffer, padding rows included, into a new array, so subscribers never share
    /// the decode buffer; the event fires outside the lock so slow handlers do not hold _sync.
    /// </summary>
    private void DisplayVideo(nint opaque, nint picture)
    {
        byte[] frame;
        int width;
        int height;
        int pitch;
        lock (_sync)
        {
            EnsureBuffer();
            frame = new byte[_decodeBuffer.Length];
            Buffer.BlockCopy(_decodeBuffer, 0, frame, 0, frame.Length);
            width = _width;
            height = _height;
            pitch = _pitch;
        }

        FrameReady?.Invoke(this, new VideoFrameBuffer(frame, width, height, pitch));
    }

    /// <summary>
    /// Example: 1920x1080 gives pitch Align(7680, 32) = 7680 and lines Align(1080, 32) = 1088, so
    /// 8,355,840 bytes; 4000x3000 clamps to 3840x2160 first. The chosen values are written back
    /// through the ref parameters, and returning nonzero accepts the format.
    /// </summary>
    private uint SetupVideoFormat(ref nint opaque, nint chroma, ref uint width, ref uint height, ref uint pitches, ref uint lines)
    {
        var safeWidth = Math.Clamp((int)width, 16, 3840);
        var safeHeight = Math.Clamp((int)height, 16, 2160);
        var pitch = Align(safeWidth * 4, 32);
        var visibleLines = Align(safeHeight, 32);

        // Four bytes are written into the chroma slot, replacing the format LibVLC proposed.
        var fourCc = "RV32"u8.ToArray();
        Marshal.Copy(fourCc, 0, chroma, 4);
        pitches = (uint)pitch;
        lines = (uint)visibleLines;
        width = (uint)safeWidth;
        height = (uint)safeHeight;

        lock (_sync)
        {
            _width = safeWidth;
            _height = safeHeight;
            _pitch = pitch;
            AllocateBuffer(pitch * visibleLines);
        }

        return 1;
    }

    private void CleanupVideoFormat(ref nint opaque)
    {
    }

    private void EnsureBuffer()
    {
        // Only allocates when no format setup has happened yet, using the default size fields.
        if (_decodeBuffer.Length == 0)
        {
            AllocateBuffer(_pitch * Align(_height, 32));
        }
    }

    private void AllocateBuffer(int size)
    {
        // The old pin is released before re-pinning, so the previous array can be collected;
        // pinning keeps the address handed to LibVLC fixed.
        if (_frameHandle.IsAllocated)
        {
            _frameHandle.Free();
        }

        _decodeBuffer = new byte[size];
        _frameHandle = GCHandle.Alloc(_decodeBuffer, GCHandleType.Pinned);
    }

    private Media CreateMedia(string source)
    {
        // Network sources are passed as given; local paths are made absolute first.
        if (MediaFormatHelper.IsNetworkSource(source))
        {
            return new Media(_libVlc, new Uri(source));
        }

        // Directories get a trailing separator, so "C:\Videos" becomes "C:\Videos\" before
        // building the Uri.
        var uri = Directory.Exists(source)
            ? new Uri(Path.GetFullPath(source.EndsWith(Path.DirectorySeparatorChar) ? source : source + Path.DirectorySeparatorChar))
            : new Uri(Path.GetFullPath(source));
        return new Media(_libVlc, uri);
    }

    /// <summary>
    /// Rounds up to the next multiple: Align(540, 32) = 571 / 32 * 32 = 544, while Align(3840, 32)
    /// stays 3840.
    /// </summary>
    private static int Align(int value, int alignment)
    {
        return (value + alignment - 1) / alignment * alignment;
    }
}
