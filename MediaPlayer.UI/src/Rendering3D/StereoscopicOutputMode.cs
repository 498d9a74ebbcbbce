/*
 * Stereoscopic output layouts: anaglyph colour pairs, side-by-side, top-bottom, interlaced, single
 * eye, or split view.
 */
namespace MediaPlayer.UI.Rendering3D;

public enum StereoscopicOutputMode
{
    AnaglyphRedCyan,
    AnaglyphGreenMagenta,
    SideBySideFull,
    SideBySideHalf,
    TopBottomFull,
    TopBottomHalf,
    InterlacedRows,
    InterlacedColumns,
    LeftEyeOnly,
    RightEyeOnly,
    OriginalSplitView
}
