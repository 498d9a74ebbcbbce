/*
 * Groups the playback preferences for subtitles, picture, audio and 3D into mutable classes whose
 * properties carry starting values, plus small holders for the outcome of a 3D change, a
 * selectable track and file details.
 */
namespace MediaPlayer.Models;

public sealed class SubtitleStyle
{
    public string FontFamily { get; set; } = "Segoe UI";
    public int FontSize { get; set; } = 28;
    public string Color { get; set; } = "#FFFFFFFF";
    public string OutlineColor { get; set; } = "#FF000000";
    public int OutlineThickness { get; set; } = 2;
    public bool Shadow { get; set; } = true;
    public int VerticalPosition { get; set; } = 92;
}

public sealed class VideoAdjustments
{
    /// <summary>
    /// Builds a new instance on every read, so a caller can change it without affecting anyone else
    /// who reads Default.
    /// </summary>
    public static VideoAdjustments Default => new();
    public double Brightness { get; set; } = 1.0;
    public double Contrast { get; set; } = 1.0;
    public double Saturation { get; set; } = 1.0;
    public double Hue { get; set; }
    public double Gamma { get; set; } = 1.0;
    public double Sharpness { get; set; }
    public int ColorTemperature { get; set; } = 6500;
    public double Zoom { get; set; } = 1.0;
    public VideoAspectRatio AspectRatio { get; set; } = VideoAspectRatio.Default;
    public VideoCropMode Crop { get; set; } = VideoCropMode.Default;
    public VideoRotation Rotation { get; set; } = VideoRotation.Rotate0;
    public bool FlipHorizontal { get; set; }
    public bool FlipVertical { get; set; }
    public bool Deinterlace { get; set; }
}

public sealed class AudioSettings
{
    public int Volume { get; set; } = 80;
    public int VolumeBoost { get; set; } = 100;
    /// <summary>
    /// Ten bands, all zero at construction; the array is held by reference, so copying the property
    /// copies the reference, not the values.
    /// </summary>
    public double[] EqualizerBands { get; set; } = new double[10];
    public double BassBoost { get; set; }
    public double Treble { get; set; }
    public double Balance { get; set; }
    public double StereoWidth { get; set; } = 1.0;
    public double Pitch { get; set; } = 1.0;
    public int AudioDelayMs { get; set; }
    public double PlaybackSpeed { get; set; } = 1.0;
    public bool NormalizeAudio { get; set; }
    public bool IsMuted { get; set; }
}

public sealed class SubtitleSettings
{
    public bool Enabled { get; set; } = true;
    public int DelayMs { get; set; }
    /// <summary>
    /// Each SubtitleSettings creates its own SubtitleStyle, so instances do not share one style
    /// object.
    /// </summary>
    public SubtitleStyle Style { get; set; } = new();
}

public sealed class ThreeDSettings
{
    public ThreeDMode Mode { get; set; } = ThreeDMode.Off;
    public ThreeDInputType InputType { get; set; } = ThreeDInputType.TwoD;
    public StereoscopicFormat Format { get; set; } = StereoscopicFormat.Auto;
    public bool Simulated3D { get; set; }
    public double Depth { get; set; } = 35;
    public double SimulationIntensity { get; set; } = 45;
}

/// <summary>
/// Reports whether a 3D change took effect and whether a restart is needed, with a message that
/// stays empty unless it is set.
/// </summary>
public sealed class Video3DResult
{
    public bool Applied { get; set; }
    public bool RequiresRestart { get; set; }
    public string Message { get; set; } = string.Empty;
}

public sealed class MediaTrackOption
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
    /// <summary>
    /// Returns Name, so string conversion shows the track name rather than the type name.
    /// </summary>
    public override string ToString() => Name;
}

public sealed class MediaInformation
{
    /// <summary>
    /// Every property starts as the text Unknown, so a partly filled instance still has a value to
    /// show for each one.
    /// </summary>
    public string FileName { get; set; } = "Unknown";
    public string FilePath { get; set; } = "Unknown";
    public string Duration { get; set; } = "Unknown";
    public string FileSize { get; set; } = "Unknown";
    public string Resolution { get; set; } = "Unknown";
    public string Fps { get; set; } = "Unknown";
    public string VideoCodec { get; set; } = "Unknown";
    public string AudioInfo { get; set; } = "Unknown";
}
