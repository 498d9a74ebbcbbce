/*
 * Names the two renderer kinds available for selection.
 */
namespace MediaPlayer.UI.Rendering3D;

public enum RendererKind
{
    LibVlc,
    DirectX
}
