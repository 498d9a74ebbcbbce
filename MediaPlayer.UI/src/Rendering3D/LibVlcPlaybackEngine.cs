/*
 * Render engine descriptor for plain LibVLC output, always active and without hardware 3D.
 */
namespace MediaPlayer.UI.Rendering3D;

public sealed class LibVlcPlaybackEngine : IVideoRenderEngine
{
    public string RendererName => "LibVLC";

    public bool IsActive => true;

    public bool IsHardware3DRenderer => false;

    public string StatusMessage => "Renderer: LibVLC";
}
