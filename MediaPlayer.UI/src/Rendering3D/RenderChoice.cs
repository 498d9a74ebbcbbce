/*
 * Pairs a value with a display label; ToString returns the label.
 */
namespace MediaPlayer.UI.Rendering3D;

public sealed record RenderChoice<T>(T Value, string Label)
{
    public override string ToString()
    {
        return Label;
    }
}
