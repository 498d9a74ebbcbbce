/*
 * Contract describing the active video renderer's name, activity, hardware 3D ability and status.
 */
namespace MediaPlayer.UI.Rendering3D;

public interface IVideoRenderEngine
{
    string RendererName { get; }

    bool IsActive { get; }

    bool IsHardware3DRenderer { get; }

    string StatusMessage { get; }
}
