/*
 * Defines the option sets used by the settings and media models: theme, repeat behavior, kinds of
 * media source, and the choices for video framing, rotation and 3D.
 */
namespace MediaPlayer.Models;

public enum ThemeMode
{
    Dark,
    Light
}

public enum PlaybackRepeatMode
{
    None,
    One,
    All
}

public enum MediaSourceKind
{
    /// <summary>
    /// File is the zero value, so MediaItem.Kind holds File until it is assigned.
    /// </summary>
    File,
    Folder,
    DiscFolder,
    Iso,
    NetworkStream
}

public enum VideoAspectRatio
{
    Default,
    Ratio16x9,
    Ratio4x3,
    Ratio21x9,
    Stretch
}

public enum VideoCropMode
{
    Default,
    Ratio16x9,
    Ratio4x3,
    Square1x1
}

public enum VideoRotation
{
    Rotate0,
    Rotate90,
    Rotate180,
    Rotate270
}

public enum ThreeDMode
{
    Off,
    AnaglyphRedCyan,
    AnaglyphGreenMagenta,
    SideBySide,
    TopBottom,
    LeftEyeOnly,
    RightEyeOnly,
    SwapLeftRight
}

public enum ThreeDInputType
{
    /// <summary>
    /// TwoD is the zero value and is also set explicitly as the default in
    /// ThreeDSettings.InputType.
    /// </summary>
    TwoD,
    SideBySide,
    TopBottom,
    Anaglyph,
    MonoLeft,
    MonoRight
}

public enum StereoscopicFormat
{
    Auto,
    SideBySideHalf,
    SideBySideFull,
    TopBottomHalf,
    TopBottomFull,
    AnaglyphRedCyan
}

public enum Video3DCapability
{
    RedCyanAnaglyph,
    SideBySideCompose,
    TopBottomCompose,
    Simulated2DTo3D,
    DepthAdjustment
}
