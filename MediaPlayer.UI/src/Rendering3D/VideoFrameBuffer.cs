/*
 * Holds one frame's pixel bytes with width, height and pitch. Rows are Pitch bytes apart, so walk
 * rows by Pitch, not Width.
 */
namespace MediaPlayer.UI.Rendering3D;

public sealed class VideoFrameBuffer
{
    public VideoFrameBuffer(byte[] pixels, int width, int height, int pitch)
    {
        Pixels = pixels;
        Width = width;
        Height = height;
        Pitch = pitch;
    }

    public byte[] Pixels { get; }

    public int Width { get; }

    public int Height { get; }

    public int Pitch { get; }
}
