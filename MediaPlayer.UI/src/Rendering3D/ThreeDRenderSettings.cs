/*
 * Observable 3D settings: Mode drives IsEnabled, and Depth and Intensity are kept within 0 to 100.
 */
using MediaPlayer.Helpers;

namespace MediaPlayer.UI.Rendering3D;

public enum ThreeDMode
{
    Off,
    Simulated2DTo3D,
    Stereoscopic3D
}

public sealed class ThreeDRenderSettings : ObservableObject
{
    private ThreeDMode _mode = ThreeDMode.Off;
    private ThreeDRenderInputType _inputType = ThreeDRenderInputType.Normal2D;
    private StereoscopicOutputMode _outputMode = StereoscopicOutputMode.AnaglyphRedCyan;
    private double _depth = 35;
    private double _intensity = 45;
    private bool _isEnabled;
    private string _statusMessage = "Renderer: LibVLC. DirectX 3D render engine is not active yet.";

    public ThreeDMode Mode
    {
        get => _mode;
        set
        {
            // IsEnabled follows Mode only when the mode actually changes: Off sets it false, any
            // other mode true. Setting IsEnabled directly leaves Mode untouched.
            if (SetProperty(ref _mode, value))
            {
                IsEnabled = value != ThreeDMode.Off;
            }
        }
    }

    public ThreeDRenderInputType InputType
    {
        get => _inputType;
        set => SetProperty(ref _inputType, value);
    }

    public StereoscopicOutputMode OutputMode
    {
        get => _outputMode;
        set => SetProperty(ref _outputMode, value);
    }

    public double Depth
    {
        get => _depth;
        // Clamped before storing, so 150 is stored as 100 and -5 as 0.
        set => SetProperty(ref _depth, Math.Clamp(value, 0, 100));
    }

    public double Intensity
    {
        get => _intensity;
        // Same 0 to 100 clamp as Depth.
        set => SetProperty(ref _intensity, Math.Clamp(value, 0, 100));
    }

    public bool IsEnabled
    {
        get => _isEnabled;
        set => SetProperty(ref _isEnabled, value);
    }

    public string StatusMessage
    {
        get => _statusMessage;
        set => SetProperty(ref _statusMessage, value);
    }
}
