/*
 * Outcome of applying 3D settings, with a status text.
 */
namespace MediaPlayer.UI.Rendering3D;

public sealed class ThreeDRenderResult
{
    public bool Applied { get; init; }

    public bool RequiresDirectXRenderer { get; init; }

    public string StatusMessage { get; init; } = string.Empty;
}
