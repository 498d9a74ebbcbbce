/*
 * Contract for a 3D video engine: it reports which 3D conversions it supports and applies
 * settings, returning a result.
 */
namespace MediaPlayer.UI.Rendering3D;

public interface IVideo3DEngine
{
    bool SupportsRedCyanAnaglyph { get; }

    bool SupportsSimulated2DTo3D { get; }

    bool SupportsSideBySideToAnaglyph { get; }

    bool SupportsTopBottomToAnaglyph { get; }

    bool SupportsDepth(ThreeDMode mode);

    bool Supports(ThreeDMode mode);

    ThreeDRenderResult Apply(ThreeDRenderSettings settings);
}
