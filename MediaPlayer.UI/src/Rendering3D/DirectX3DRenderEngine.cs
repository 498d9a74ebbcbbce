/*
 * The engine reports fixed capability flags and answers 3D mode requests with status results; it
 * renders nothing itself. Apply checks the requested mode against Supports, writes a status
 * message into the caller's settings and returns a ThreeDRenderResult carrying the same text. Only
 * Off comes back as applied.
 */
namespace MediaPlayer.UI.Rendering3D;

public sealed class DirectX3DRenderEngine : IVideoRenderEngine, IVideo3DEngine
{
    public string RendererName => "DirectX 3D Engine";
    public bool IsActive => false;
    public bool IsHardware3DRenderer => true;
    public string StatusMessage => "Renderer: DirectX 3D Engine. Experimental GPU shader path is available.";
    public bool SupportsRedCyanAnaglyph => false;
    public bool SupportsSimulated2DTo3D => true;
    public bool SupportsSideBySideToAnaglyph => true;
    public bool SupportsTopBottomToAnaglyph => true;

    /// <summary>
    /// Unlike Supports, this returns false for Off, so it separates modes that add depth from the
    /// plain pass-through case.
    /// </summary>
    public bool SupportsDepth(ThreeDMode mode)
    {
        return mode switch
        {
            ThreeDMode.Simulated2DTo3D => SupportsSimulated2DTo3D,
            ThreeDMode.Stereoscopic3D => true,
            _ => false
        };
    }

    public bool Supports(ThreeDMode mode)
    {
        return mode switch
        {
            ThreeDMode.Off => true,
            ThreeDMode.Simulated2DTo3D => SupportsSimulated2DTo3D,
            ThreeDMode.Stereoscopic3D => true,
            _ => false
        };
    }

    public ThreeDRenderResult Apply(ThreeDRenderSettings settings)
    {
        // Off is handled before the Supports check and is the only branch that returns Applied
        // true.
        if (settings.Mode == ThreeDMode.Off)
        {
            settings.StatusMessage = "Renderer: LibVLC. 3D render layer is off.";
            return new ThreeDRenderResult
            {
                Applied = true,
                StatusMessage = settings.StatusMessage
            };
        }

        if (!Supports(settings.Mode))
        {
            settings.StatusMessage = $"DirectX 3D renderer does not support the 3D mode {settings.Mode}.";
            return new ThreeDRenderResult
            {
                Applied = false,
                RequiresDirectXRenderer = true,
                StatusMessage = settings.StatusMessage
            };
        }

        // A supported mode still returns Applied false with RequiresDirectXRenderer set, so it
        // differs from the unsupported branch only in its message.
        settings.StatusMessage = "DirectX 3D renderer is using the experimental GPU shader path.";
        return new ThreeDRenderResult
        {
            Applied = false,
            RequiresDirectXRenderer = true,
            StatusMessage = settings.StatusMessage
        };
    }
}
