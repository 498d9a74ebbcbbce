/*
 * Describes how the source frame is laid out.
 */
namespace MediaPlayer.UI.Rendering3D;

public enum ThreeDRenderInputType
{
    Normal2D,
    SideBySide,
    TopBottom
}
