/*
 * A WPF panel that takes decoded video frames, applies a stereoscopic 3D effect and shows the
 * result at a fixed 960 x 540 size. Frames arrive through FrameSourceFrameReady, which keeps only
 * the newest one under a lock. A DispatcherTimer tick then takes that frame and draws it by one of
 * three routes. The first is a Direct3D 9Ex pixel shader drawing into a surface that a D3DImage
 * displays. The second is a CPU transform written into a WriteableBitmap. The third, used when no
 * frame is pending, is an animated checker pattern. Initialize must run first; any Direct3D
 * failure tears the device down and switches for good to the bitmap route.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Runtime.InteropServices;
using System.Text;
using Vortice.Direct3D9;

namespace MediaPlayer.UI.Rendering3D;

public sealed class DirectXVideoHost : Grid, IDisposable
{
    /// <summary>
    /// The change callbacks do nothing; the render code reads Depth, Mode, Intensity, InputType and
    /// OutputMode afresh on every frame, so a change shows on the next tick. Depth and Intensity
    /// are clamped to 0–100 wherever they are used.
    /// </summary>
    public static readonly DependencyProperty DepthProperty =
        DependencyProperty.Register(nameof(Depth), typeof(double), typeof(DirectXVideoHost), new PropertyMetadata(35.0, (_, _) => { }));

    public static readonly DependencyProperty ModeProperty =
        DependencyProperty.Register(nameof(Mode), typeof(ThreeDMode), typeof(DirectXVideoHost), new PropertyMetadata(ThreeDMode.Off, (_, _) => { }));

    public static readonly DependencyProperty IntensityProperty =
        DependencyProperty.Register(nameof(Intensity), typeof(double), typeof(DirectXVideoHost), new PropertyMetadata(45.0, (_, _) => { }));

    public static readonly DependencyProperty InputTypeProperty =
        DependencyProperty.Register(nameof(InputType), typeof(ThreeDRenderInputType), typeof(DirectXVideoHost), new PropertyMetadata(ThreeDRenderInputType.Normal2D, (_, _) => { }));

    public static readonly DependencyProperty OutputModeProperty =
        DependencyProperty.Register(nameof(OutputMode), typeof(StereoscopicOutputMode), typeof(DirectXVideoHost), new PropertyMetadata(StereoscopicOutputMode.AnaglyphRedCyan, (_, _) => { }));

    /// <summary>
    /// Shown in the centred overlay text and in the debug line; it is overwritten at each stage of
    /// setup and rendering.
    /// </summary>
    public static readonly DependencyProperty StatusMessageProperty =
        DependencyProperty.Register(nameof(StatusMessage), typeof(string), typeof(DirectXVideoHost), new PropertyMetadata("DirectX renderer is not initialized."));

    /// <summary>
    /// All rendering happens at this fixed size; incoming frames of any size are scaled to it by
    /// nearest-neighbour sampling.
    /// </summary>
    private const int SurfaceWidth = 960;
    private const int SurfaceHeight = 540;
    private readonly TextBlock _fallbackText;
    private readonly TextBlock _debugText;
    private readonly DispatcherTimer _renderTimer;
    private readonly D3DImage _d3dImage = new();
    /// <summary>
    /// UniformToFill keeps the aspect ratio and crops whatever overflows the panel, which
    /// ClipToBounds in the constructor then hides.
    /// </summary>
    private readonly Image _image = new()
    {
        Stretch = Stretch.UniformToFill
    };
    /// <summary>
    /// Guards _latestFrame and the received-frame counters, which the frame source writes and the
    /// render tick reads.
    /// </summary>
    private readonly object _frameSync = new();
    private IDirect3D9Ex? _direct3D;
    private IDirect3DDevice9Ex? _device;
    private IDirect3DTexture9? _texture;
    private IDirect3DSurface9? _surface;
    private WriteableBitmap? _bitmapFallback;
    /// <summary>
    /// Holds one BGRA frame for the bitmap route and is sized by EnsureUploadBuffer before each
    /// use.
    /// </summary>
    private byte[] _uploadBuffer = Array.Empty<byte>();
    private IDirect3DTexture9? _shaderSourceTexture;
    private IDirect3DTexture9? _shaderTargetTexture;
    private IDirect3DSurface9? _shaderTargetSurface;
    private IDirect3DPixelShader9? _pixelShader;
    private bool _isInitialized;
    private bool _isGpuShaderActive;
    private bool _isBitmapFallbackActive;
    private bool _isDisposed;
    /// <summary>
    /// Tick counter for the checker pattern; the squares swap colour every 12 increments.
    /// </summary>
    private int _frame;
    private long _framesReceived;
    private long _framesDisplayed;
    private int _lastFrameWidth;
    private int _lastFrameHeight;
    private string _shaderStatus = "DirectX 3D: CPU fallback active";
    private LibVlcFrameSource? _frameSource;
    private VideoFrameBuffer? _latestFrame;
    /// <summary>
    /// The shader takes the mode from c0.x, Depth from c0.y and Intensity from c0.z, with Depth and
    /// Intensity already scaled to 0–1. Depth is multiplied by 0.045 to become a UV shift; for
    /// example, Depth 35 gives 0.35 × 0.045 ≈ 0.0158, about 15 pixels at 960 wide. The output
    /// always takes its first channel from the left sample and mixes the other two between eyes by
    /// intensity.
    /// </summary>
    private const string ShaderSource =
        """
        sampler2D sourceTexture : register(s0);
        float4 modeDepthIntensity : register(c0);
        float4 sizes : register(c1);

        float4 main(float2 uv : TEXCOORD0) : COLOR0
        {
            float mode = modeDepthIntensity.x;
            float depth = modeDepthIntensity.y * 0.045;
            float intensity = modeDepthIntensity.z;
            float4 normalColor = tex2D(sourceTexture, uv);

            if (mode < 0.5)
            {
                return normalColor;
            }

            float2 leftUv = uv;
            float2 rightUv = uv;

            if (mode < 1.5)
            {
                leftUv.x = saturate(uv.x + depth);
                rightUv.x = saturate(uv.x - depth);
            }
            else if (mode < 2.5)
            {
                leftUv = uv;
                rightUv.x = saturate(uv.x - depth);
            }
            else if (mode < 3.5)
            {
                leftUv = float2(uv.x * 0.5, uv.y);
                rightUv = float2(0.5 + uv.x * 0.5, uv.y);
            }
            else
            {
                leftUv = float2(uv.x, uv.y * 0.5);
                rightUv = float2(uv.x, 0.5 + uv.y * 0.5);
            }

            float4 leftColor = tex2D(sourceTexture, leftUv);
            float4 rightColor = tex2D(sourceTexture, rightUv);
            float3 anaglyph = float3(leftColor.r, lerp(leftColor.g, rightColor.g, intensity), lerp(leftColor.b, rightColor.b, intensity));
            return float4(anaglyph, 1.0);
        }
        """;

    public DirectXVideoHost()
    {
        ClipToBounds = true;
        Background = Brushes.Black;
        Children.Add(_image);

        // Overlay for error messages; SetFallback shows it and successful setup or rendering
        // collapses it.
        _fallbackText = new TextBlock
        {
            Text = StatusMessage,
            Foreground = Brushes.White,
            Background = new SolidColorBrush(Color.FromArgb(170, 0, 0, 0)),
            Padding = new Thickness(12, 8, 12, 8),
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            TextWrapping = TextWrapping.Wrap,
            MaxWidth = 520
        };
        Children.Add(_fallbackText);

        _debugText = new TextBlock
        {
            Foreground = new SolidColorBrush(Color.FromRgb(244, 247, 255)),
            Background = new SolidColorBrush(Color.FromArgb(150, 0, 0, 0)),
            Padding = new Thickness(8, 4, 8, 4),
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Bottom,
            Margin = new Thickness(12),
            FontSize = 11
        };
        Children.Add(_debugText);

        UpdateDebugText("3D renderer waiting for video frames...");

        // About 30 ticks a second at Render priority; each tick runs RenderTestFrame, which draws
        // a pending video frame or, if none is pending, the checker pattern.
        _renderTimer = new DispatcherTimer(DispatcherPriority.Render)
        {
            Interval = TimeSpan.FromMilliseconds(33)
        };
        _renderTimer.Tick += (_, _) => RenderTestFrame();

        // The renderer is set up when the panel is loaded and visible, and the timer is stopped
        // when it is unloaded or hidden.
        Loaded += OnLoaded;
        Unloaded += OnUnloaded;
        IsVisibleChanged += OnIsVisibleChanged;
    }

    public double Depth
    {
        get => (double)GetValue(DepthProperty);
        set => SetValue(DepthProperty, value);
    }

    public ThreeDMode Mode
    {
        get => (ThreeDMode)GetValue(ModeProperty);
        set => SetValue(ModeProperty, value);
    }

    public double Intensity
    {
        get => (double)GetValue(IntensityProperty);
        set => SetValue(IntensityProperty, value);
    }

    public ThreeDRenderInputType InputType
    {
        get => (ThreeDRenderInputType)GetValue(InputTypeProperty);
        set => SetValue(InputTypeProperty, value);
    }

    public StereoscopicOutputMode OutputMode
    {
        get => (StereoscopicOutputMode)GetValue(OutputModeProperty);
        set => SetValue(OutputModeProperty, value);
    }

    public string StatusMessage
    {
        get => (string)GetValue(StatusMessageProperty);
        set => SetValue(StatusMessageProperty, value);
    }

    /// <summary>
    /// Also true when only the bitmap route is running, because InitializeBitmapFallback sets the
    /// same flag.
    /// </summary>
    public bool IsDirectXInitialized => _isInitialized;

    public bool IsGpuShaderActive => _isGpuShaderActive;

    public string ShaderStatus => _shaderStatus;

    /// <summary>
    /// Raised only from OpenMedia when opening the frame source throws; the argument is the status
    /// message at that point.
    /// </summary>
    public event EventHandler<string>? InitializationFailed;

    /// <summary>
    /// Returns true even when Direct3D fails, because the catch switches to the bitmap fallback.
    /// After that, _isInitialized is true, so later calls return early without retrying the GPU;
    /// they only start the render timer again, which hiding or unloading stopped.
    /// </summary>
    public bool Initialize()
    {
        if (_isInitialized)
        {
            _renderTimer.Start();
            return true;
        }

        try
        {
            // Creates the Direct3D 9Ex factory; a failure here goes to the catch and therefore to
            // the bitmap route.
            var result = D3D9.Direct3DCreate9Ex(out _direct3D);
            if (result.Failure || _direct3D is null)
            {
                throw new InvalidOperationException($"Direct3DCreate9Ex failed: {result.Code}");
            }

            var hwnd = new WindowInteropHelper(Window.GetWindow(this)).Handle;
            // The 1 x 1 back buffer is never drawn to; all drawing targets the render-target
            // texture below, so the swap chain only has to exist for the device.
            var presentParameters = new PresentParameters
            {
                Windowed = true,
                SwapEffect = SwapEffect.Discard,
                DeviceWindowHandle = hwnd,
                PresentationInterval = PresentInterval.Immediate,
                BackBufferFormat = Format.X8R8G8B8,
                BackBufferWidth = 1,
                BackBufferHeight = 1
            };

            // Multithreaded makes the device serialise its own calls. FpuPreserve keeps the device
            // from changing the floating-point precision that the rest of the process uses.
            _device = _direct3D.CreateDeviceEx(
                0,
                DeviceType.Hardware,
                presentParameters.DeviceWindowHandle,
                CreateFlags.HardwareVertexProcessing | CreateFlags.FpuPreserve | CreateFlags.Multithreaded,
                new[] { presentParameters },
                Array.Empty<DisplayModeEx>());

            // In the Default pool so it can be a render target and be shared with D3DImage;
            // ColorFill draws the checker here when no shader target exists.
            _texture = _device.CreateTexture(SurfaceWidth, SurfaceHeight, 1, Usage.RenderTarget, Format.A8R8G8B8, Pool.Default);
            _surface = _texture.GetSurfaceLevel(0);
            // Must run before SetBackBuffer so the D3DImage can be pointed at the shader target
            // when the shader pipeline is built.
            TryInitializeShaderPipeline();

            // D3DImage requires Lock before SetBackBuffer and Unlock afterwards; the shader target
            // wins when present, otherwise the plain surface is shown.
            _d3dImage.Lock();
            _d3dImage.SetBackBuffer(D3DResourceType.IDirect3DSurface9, (_shaderTargetSurface ?? _surface).NativePointer);
            _d3dImage.Unlock();
            _image.Source = _d3dImage;

            _isInitialized = true;
            StatusMessage = _isGpuShaderActive
                ? "DirectX 3D: GPU shader active"
                : "DirectX 3D: CPU fallback active";
            _fallbackText.Visibility = Visibility.Collapsed;
            _renderTimer.Start();
            RenderTestFrame();
            return true;
        }
        catch (Exception ex)
        {
            // Clears any half-built device and resets _isInitialized before the bitmap route sets
            // it again.
            DisposeDirectXResources();
            InitializeBitmapFallback("Renderer: 3D Bitmap Fallback. GPU back buffer unavailable: " + ex.Message);
            return true;
        }
    }

    public void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        // Set first so a second Dispose returns at once.
        _isDisposed = true;
        _renderTimer.Stop();
        DisposeDirectXResources();
        GC.SuppressFinalize(this);
    }

    public void OpenMedia(string source)
    {
        if (!Initialize())
        {
            return;
        }

        try
        {
            // The frame source is created once and reused across opens. Removing the handler
            // before adding it keeps it attached exactly once, however many times a file is
            // opened.
            _frameSource ??= new LibVlcFrameSource();
            _frameSource.FrameReady -= FrameSourceFrameReady;
            _frameSource.FrameReady += FrameSourceFrameReady;
            _frameSource.Open(source);
            // The text depends on which route Initialize or an earlier failure left active.
            StatusMessage = _isBitmapFallbackActive
                ? "Renderer: 3D Bitmap Fallback"
                : _isGpuShaderActive
                    ? "Renderer: DirectX 3D"
                    : "Renderer: DirectX 3D CPU surface";
            _fallbackText.Visibility = Visibility.Collapsed;
            UpdateDebugText("3D renderer waiting for video frames...");
            _renderTimer.Start();
        }
        catch (Exception ex)
        {
            // Shows the overlay and passes the resulting StatusMessage to listeners.
            SetFallback("DirectX frame source failed. Falling back to LibVLC. " + ex.Message);
            InitializationFailed?.Invoke(this, StatusMessage);
        }
    }

    public void StopMedia()
    {
        // The handler is detached before Stop so no frame arrives after the pending frame has been
        // cleared.
        if (_frameSource is not null)
        {
            _frameSource.FrameReady -= FrameSourceFrameReady;
        }

        _frameSource?.Stop();

        // Drops a pending frame so the next tick draws the checker instead of a stale picture.
        lock (_frameSync)
        {
            _latestFrame = null;
        }
    }

    /// <summary>
    /// The test pattern holds two eyes side by side, so InputType is switched for this one render
    /// and then restored. The timer stops so its next tick does not paint the checker over the
    /// pattern; the next video frame or OpenMedia starts it again.
    /// </summary>
    public void ShowTestPattern()
    {
        InitializeBitmapFallback("Renderer: 3D Bitmap Fallback. Test 3D Pattern");
        var originalInputType = InputType;
        InputType = ThreeDRenderInputType.SideBySide;
        RenderBitmapFrame(CreateTestPatternFrame());
        InputType = originalInputType;
        _renderTimer.Stop();
    }

    private void OnLoaded(object? sender, RoutedEventArgs e)
    {
        // Keeps the designer from creating a Direct3D device.
        if (DesignerProperties.GetIsInDesignMode(this))
        {
            return;
        }

        if (IsVisible)
        {
            Initialize();
        }
    }

    private void OnUnloaded(object? sender, RoutedEventArgs e)
    {
        _renderTimer.Stop();
    }

    private void OnIsVisibleChanged(object? sender, DependencyPropertyChangedEventArgs e)
    {
        // Becoming visible sets up the renderer again or restarts the timer. Becoming hidden stops
        // playback as well as drawing.
        if ((bool)e.NewValue)
        {
            Initialize();
        }
        else
        {
            StopMedia();
            _renderTimer.Stop();
        }
    }

    private void RenderTestFrame()
    {
        // Once the bitmap route is active, every tick goes there and no Direct3D object is
        // touched.
        if (_isBitmapFallbackActive)
        {
            RenderBitmapFrame();
            return;
        }

        if (!_isInitialized || _device is null || _surface is null)
        {
            return;
        }

        try
        {
            // TakeLatestFrame clears the slot, so each frame is drawn once; a tick with no new
            // frame falls through to the checker below.
            var frame = TakeLatestFrame();
            if (frame is not null)
            {
                UploadFrame(frame);
                return;
            }

            _frame++;
            // A larger Depth gives smaller squares; for example, Depth 35 gives 48 − 35/3 = 48 −
            // 11 = 37-pixel squares.
            var depthStep = (int)Math.Clamp(Depth, 0d, 100d);
            var squareSize = Math.Max(12, 48 - depthStep / 3);
            for (var y = 0; y < SurfaceHeight; y += squareSize)
            {
                for (var x = 0; x < SurfaceWidth; x += squareSize)
                {
                    // Adding _frame / 12 flips the parity, and so every square's colour, once
                    // every 12 ticks.
                    var isDarkSquare = ((x / squareSize + y / squareSize + (_frame / 12)) % 2) == 0;
                    // Colour gradients across and down the surface; for example, at x = 0 with
                    // Depth 35, red is 70 + 35 + 0 = 105.
                    var red = Math.Clamp(70 + depthStep + x * 90 / SurfaceWidth, 0, 255);
                    var green = Math.Clamp(50 + depthStep + y * 90 / SurfaceHeight, 0, 255);
                    var blue = isDarkSquare ? 235 : 80 + depthStep;
                    var color = isDarkSquare
                        ? ToBgra(20, red, blue)
                        : ToBgra(green, 30, Math.Clamp(130 + depthStep, 0, 255));
                    // The Rect takes right and bottom edges, not a size, so Math.Min keeps the
                    // last row and column of squares inside the surface.
                    var rect = new Vortice.Direct3D9.Rect(
                        x,
                        y,
                        Math.Min(SurfaceWidth, x + squareSize),
                        Math.Min(SurfaceHeight, y + squareSize));
                    // D3DImage shows the shader target when the shader pipeline is built.
                    _device.ColorFill(_shaderTargetSurface ?? _surface, rect, color);
                }
            }

            // AddDirtyRect inside Lock/Unlock tells WPF that the whole back buffer changed so it
            // copies it to the screen.
            _d3dImage.Lock();
            _d3dImage.AddDirtyRect(new Int32Rect(0, 0, SurfaceWidth, SurfaceHeight));
            _d3dImage.Unlock();
            _framesDisplayed++;
            UpdateDebugText();
        }
        catch (Exception ex)
        {
            // Any device error, such as a lost device, ends the GPU route. The teardown also stops
            // and disposes the frame source, so playback must be opened again.
            DisposeDirectXResources();
            InitializeBitmapFallback("Renderer: 3D Bitmap Fallback. GPU render failed: " + ex.Message);
        }
    }

    private void FrameSourceFrameReady(object? sender, VideoFrameBuffer frame)
    {
        lock (_frameSync)
        {
            // Only the newest frame is kept; a frame not yet taken by a tick is replaced and never
            // drawn.
            _latestFrame = frame;
            _framesReceived++;
            _lastFrameWidth = frame.Width;
            _lastFrameHeight = frame.Height;
        }

        // A frame starts the timer again if ShowTestPattern stopped it.
        Dispatcher.BeginInvoke(new Action(() =>
        {
            // Restarts the timer only while visible, so frames arriving for a hidden panel do not
            // resume drawing.
            if (IsVisible)
            {
                _renderTimer.Start();
            }

            UpdateDebugText();
        }), DispatcherPriority.Background);
    }

    /// <summary>
    /// Take-and-clear under the lock, so a frame cannot be both replaced and drawn twice.
    /// </summary>
    private VideoFrameBuffer? TakeLatestFrame()
    {
        lock (_frameSync)
        {
            var frame = _latestFrame;
            _latestFrame = null;
            return frame;
        }
    }

    private void UploadFrame(VideoFrameBuffer frame)
    {
        if (_isBitmapFallbackActive)
        {
            RenderBitmapFrame(frame);
            return;
        }

        if (_texture is null)
        {
            return;
        }

        // The shader route needs all three shader objects; if TryInitializeShaderPipeline failed,
        // the else branch moves to the bitmap route even though the device exists.
        if (_isGpuShaderActive && _shaderSourceTexture is not null && _shaderTargetSurface is not null && _pixelShader is not null)
        {
            try
            {
                UploadSourceFrame(frame);
                RenderGpuShaderFrame(frame);
                StatusMessage = "Renderer: DirectX 3D";
            }
            catch
            {
                // A shader failure makes the bitmap route permanent, and the same frame is redrawn
                // there so it is not lost.
                _isGpuShaderActive = false;
                _shaderStatus = "DirectX 3D: CPU fallback active";
                InitializeBitmapFallback("Renderer: 3D Bitmap Fallback");
                ResetBackBuffer(_surface);
                RenderBitmapFrame(frame);
            }
        }
        else
        {
            InitializeBitmapFallback("Renderer: 3D Bitmap Fallback");
            RenderBitmapFrame(frame);
        }
    }

    /// <summary>
    /// Called with a frame from UploadFrame, or with none from the timer, in which case it takes
    /// the pending frame itself or draws the checker.
    /// </summary>
    private void RenderBitmapFrame(VideoFrameBuffer? frame = null)
    {
        if (_bitmapFallback is null)
        {
            InitializeBitmapFallback("Renderer: 3D Bitmap Fallback");
        }

        if (_bitmapFallback is null)
        {
            return;
        }

        EnsureUploadBuffer();

        // A frame passed in wins; otherwise the pending one is taken and cleared.
        frame ??= TakeLatestFrame();
        if (frame is not null)
        {
            ApplyThreeDTransform(frame, _uploadBuffer, SurfaceWidth, SurfaceHeight);
        }
        else
        {
            _frame++;
            var depthStep = (int)Math.Clamp(Depth, 0d, 100d);
            var squareSize = Math.Max(12, 48 - depthStep / 3);
            // Per-pixel version of the GPU checker. Bytes are written in Bgra32 order, so byte 0
            // is blue, byte 1 green and byte 2 red, with alpha fixed at 255.
            for (var y = 0; y < SurfaceHeight; y++)
            {
                for (var x = 0; x < SurfaceWidth; x++)
                {
                    var isDarkSquare = ((x / squareSize + y / squareSize + (_frame / 12)) % 2) == 0;
                    var offset = (y * SurfaceWidth + x) * 4;
                    // 80 + depthStep stays at or below 180 because depthStep is clamped to 0–100,
                    // so the byte cast cannot wrap.
                    _uploadBuffer[offset] = (byte)(isDarkSquare ? 235 : 80 + depthStep);
                    _uploadBuffer[offset + 1] = (byte)Math.Clamp(70 + depthStep + x * 90 / SurfaceWidth, 0, 255);
                    _uploadBuffer[offset + 2] = (byte)(isDarkSquare ? 20 : Math.Clamp(130 + depthStep, 0, 255));
                    _uploadBuffer[offset + 3] = 255;
                }
            }
        }

        try
        {
            unsafe
            {
                // Pins the buffer so WritePixels can read it through a pointer; the stride is 960
                // × 4 = 3840 bytes and the buffer holds 2,073,600 bytes.
                fixed (byte* buffer = _uploadBuffer)
                {
                    _bitmapFallback.WritePixels(new Int32Rect(0, 0, SurfaceWidth, SurfaceHeight), (IntPtr)buffer, _uploadBuffer.Length, SurfaceWidth * 4);
                }
            }

            _framesDisplayed++;
            _fallbackText.Visibility = Visibility.Collapsed;
            _image.Visibility = Visibility.Visible;
            UpdateDebugText();
        }
        catch (Exception ex)
        {
            SetFallback("3D bitmap fallback render failed: " + ex.Message);
        }
    }

    /// <summary>
    /// Scales the frame into the dynamic source texture by nearest-neighbour sampling. It reads 4
    /// bytes per source pixel, and walks rows by the frame's Pitch and the texture's locked Pitch,
    /// which can exceed the width times 4.
    /// </summary>
    private unsafe void UploadSourceFrame(VideoFrameBuffer frame)
    {
        if (_shaderSourceTexture is null)
        {
            return;
        }

        // Discard lets the driver hand back fresh memory instead of waiting for the GPU to finish
        // with the previous contents; the whole texture is rewritten below.
        var locked = _shaderSourceTexture.LockRect(0, LockFlags.Discard);
        try
        {
            fixed (byte* sourcePixels = frame.Pixels)
            {
                for (var destinationY = 0; destinationY < SurfaceHeight; destinationY++)
                {
                    // For example, a 1920 x 1080 frame maps destination row 100 to source row 100
                    // × 1080 / 540 = 200; the clamp keeps rounding from passing the last row.
                    var sourceY = Math.Clamp(destinationY * frame.Height / SurfaceHeight, 0, frame.Height - 1);
                    var sourceRow = sourcePixels + sourceY * frame.Pitch;
                    var destinationRow = (byte*)locked.DataPointer + destinationY * locked.Pitch;
                    for (var destinationX = 0; destinationX < SurfaceWidth; destinationX++)
                    {
                        var sourceX = Math.Clamp(destinationX * frame.Width / SurfaceWidth, 0, frame.Width - 1);
                        var sourcePixel = sourceRow + sourceX * 4;
                        var destinationPixel = destinationRow + destinationX * 4;
                        destinationPixel[0] = sourcePixel[0];
                        destinationPixel[1] = sourcePixel[1];
                        destinationPixel[2] = sourcePixel[2];
                        destinationPixel[3] = 255;
                    }
                }
            }
        }
        finally
        {
            // Unlocked in finally so a fault while copying cannot leave the texture locked for the
            // next frame.
            _shaderSourceTexture.UnlockRect(0);
        }
    }

    private unsafe void RenderGpuShaderFrame(VideoFrameBuffer frame)
    {
        if (_device is null || _shaderSourceTexture is null || _shaderTargetSurface is null || _pixelShader is null)
        {
            return;
        }

        // The device's own render target is saved and restored in finally so the shader target
        // does not stay bound after this draw.
        var previousTarget = _device.GetRenderTarget(0);

        try
        {
            _device.SetRenderTarget(0, _shaderTargetSurface);
            _device.SetTexture(0, _shaderSourceTexture);
            _device.PixelShader = _pixelShader;
            // c0 holds the mode code and the Depth and Intensity values scaled to 0–1; c1 holds
            // the surface and frame sizes. InputType and OutputMode are not passed, so this route
            // always produces the shader's single colour mix.
            _device.SetPixelShaderConstant(0, new System.Numerics.Vector4[]
            {
                new(ModeToShaderValue(Mode), (float)Math.Clamp(Depth / 100d, 0d, 1d), (float)Math.Clamp(Intensity / 100d, 0d, 1d), 0),
                new(SurfaceWidth, SurfaceHeight, frame.Width, frame.Height)
            });

            // Pre-transformed vertices give screen-space pixel positions. The −0.5 offset lines
            // texel centres up with pixel centres in Direct3D 9, so the copy is not blurred by
            // half a pixel.
            _device.VertexFormat = VertexFormat.XYZRhw | VertexFormat.Texture1;
            Span<ShaderVertex> vertices =
            [
                new ShaderVertex(-0.5f, -0.5f, 0, 1, 0, 0),
                new ShaderVertex(SurfaceWidth - 0.5f, -0.5f, 0, 1, 1, 0),
                new ShaderVertex(-0.5f, SurfaceHeight - 0.5f, 0, 1, 0, 1),
                new ShaderVertex(SurfaceWidth - 0.5f, SurfaceHeight - 0.5f, 0, 1, 1, 1)
            ];

            // The collection expression may live on the stack, so the first element is pinned to
            // give DrawPrimitiveUP a stable pointer; the stride is 6 floats, or 24 bytes, per
            // vertex.
            fixed (ShaderVertex* verticesPointer = &vertices[0])
            {
                _device.BeginScene();
                // Two triangles in a strip cover the whole 960 x 540 target.
                _device.DrawPrimitiveUP(PrimitiveType.TriangleStrip, 2, (IntPtr)verticesPointer, (uint)Marshal.SizeOf<ShaderVertex>());
                _device.EndScene();
            }

            // The shader and texture are unbound so later ColorFill or teardown does not run with
            // them still set.
            _device.PixelShader = null;
            _device.SetTexture(0, null);

            _d3dImage.Lock();
            _d3dImage.AddDirtyRect(new Int32Rect(0, 0, SurfaceWidth, SurfaceHeight));
            _d3dImage.Unlock();
            _framesDisplayed++;
            UpdateDebugText();
        }
        finally
        {
            if (previousTarget is not null)
            {
                _device.SetRenderTarget(0, previousTarget);
                // GetRenderTarget added a reference, so it is released here after the target is
                // restored.
                previousTarget.Dispose();
            }
        }
    }

    private void TryInitializeShaderPipeline()
    {
        if (_device is null)
        {
            return;
        }

        try
        {
            // Dynamic usage makes the source texture lockable for the CPU upload; the target
            // texture is what D3DImage shows when this succeeds.
            _shaderSourceTexture = _device.CreateTexture(SurfaceWidth, SurfaceHeight, 1, Usage.Dynamic, Format.A8R8G8B8, Pool.Default);
            _shaderTargetTexture = _device.CreateTexture(SurfaceWidth, SurfaceHeight, 1, Usage.RenderTarget, Format.A8R8G8B8, Pool.Default);
            _shaderTargetSurface = _shaderTargetTexture.GetSurfaceLevel(0);

            var sourceBytes = Encoding.UTF8.GetBytes(ShaderSource);
            // Compiles the HLSL at run time against the ps_2_0 profile with entry point main; the
            // HRESULT is negative on failure and the error blob then carries the compiler text.
            var result = D3DCompile(
                sourceBytes,
                (nuint)sourceBytes.Length,
                "ReachVideoStudio3D.hlsl",
                IntPtr.Zero,
                IntPtr.Zero,
                "main",
                "ps_2_0",
                4,
                0,
                out var compiled,
                out var errors);

            try
            {
                if (result < 0 || compiled is null)
                {
                    throw new InvalidOperationException(GetBlobMessage(errors) ?? $"D3DCompile failed: 0x{result:X8}");
                }

                // The size is checked so an oversized blob throws instead of wrapping to a
                // negative length.
                var byteCodeSize = checked((int)compiled.GetBufferSize());
                var byteCode = new byte[byteCodeSize];
                Marshal.Copy(compiled.GetBufferPointer(), byteCode, 0, byteCodeSize);
                // Pixel shader byte code is a run of 32-bit tokens, hence the reinterpretation of
                // the copied bytes as uint.
                _pixelShader = _device.CreatePixelShader(MemoryMarshal.Cast<byte, uint>(new ReadOnlySpan<byte>(byteCode)));
            }
            finally
            {
                // Both blobs are released whether or not compilation worked; the byte code has
                // already been copied out.
                ReleaseComObject(errors);
                ReleaseComObject(compiled);
            }

            _isGpuShaderActive = true;
            _shaderStatus = "DirectX 3D: GPU shader active";
        }
        catch
        {
            // Without a shader the device remains, but UploadFrame will send every video frame to
            // the bitmap route.
            _isGpuShaderActive = false;
            _shaderStatus = "DirectX 3D: CPU fallback active";
            StatusMessage = "GPU 3D shader unavailable, using CPU 3D fallback.";
            DisposeShaderResources();
        }
    }

    private void ResetBackBuffer(IDirect3DSurface9? surface)
    {
        // Does nothing once the bitmap route is active, since the Image then shows the
        // WriteableBitmap instead of the D3DImage.
        if (surface is null || _isBitmapFallbackActive)
        {
            return;
        }

        _d3dImage.Lock();
        _d3dImage.SetBackBuffer(D3DResourceType.IDirect3DSurface9, surface.NativePointer);
        _d3dImage.Unlock();
    }

    private void EnsureUploadBuffer()
    {
        // 960 × 540 × 4 = 2,073,600 bytes; the size is constant, so the array is allocated only on
        // first use.
        var required = SurfaceWidth * SurfaceHeight * 4;
        if (_uploadBuffer.Length != required)
        {
            _uploadBuffer = new byte[required];
        }
    }

    private void ApplyThreeDTransform(VideoFrameBuffer source, byte[] destination, int width, int height)
    {
        // Intensity 45 becomes 0.45 here.
        var intensity = Math.Clamp(Intensity / 100d, 0d, 1d);
        // The horizontal eye shift in surface pixels ranges from 1 to 40; for example, Depth 35
        // gives round(1 + 13.65) = 15.
        var simulatedOffset = (int)Math.Round(1 + Math.Clamp(Depth, 0d, 100d) * 39d / 100d);

        for (var y = 0; y < height; y++)
        {
            for (var x = 0; x < width; x++)
            {
                var dst = (y * width + x) * 4;

                // Mode and OutputMode are dependency properties read per pixel, so this check runs
                // 518,400 times per frame.
                if (Mode == ThreeDMode.Off || OutputMode == StereoscopicOutputMode.OriginalSplitView)
                {
                    CopySample(source, destination, dst, x, y);
                    continue;
                }

                // Both eyes are sampled even for output modes that use neither, such as the
                // side-by-side and top-bottom cases, which sample again themselves.
                WriteStereoOutput(source, destination, dst, x, y, width, height, simulatedOffset, intensity);
            }
        }
    }

    private void WriteStereoOutput(
        VideoFrameBuffer source,
        byte[] destination,
        int dst,
        int x,
        int y,
        int width,
        int height,
        int simulatedOffset,
        double intensity)
    {
        // Tuple items are bytes 0, 1 and 2 of the source pixel and are written back to the same
        // byte positions.
        var left = SampleEye(source, x, y, width, height, true, simulatedOffset);
        var right = SampleEye(source, x, y, width, height, false, simulatedOffset);

        switch (OutputMode)
        {
            case StereoscopicOutputMode.AnaglyphGreenMagenta:
                destination[dst] = Blend(left.R, right.R, intensity);
                destination[dst + 1] = left.G;
                destination[dst + 2] = Blend(left.B, right.B, intensity);
                break;
            case StereoscopicOutputMode.SideBySideFull:
            case StereoscopicOutputMode.SideBySideHalf:
                // The left half of the output shows the left eye and the right half the right eye.
                // (x % 480) × 2 stretches each half back over the full width; for example, x = 500
                // picks the right eye at x = 40.
                WriteEyeSample(source, destination, dst, x < width / 2, (x % (width / 2)) * 2, y, width, height, simulatedOffset);
                break;
            case StereoscopicOutputMode.TopBottomFull:
            case StereoscopicOutputMode.TopBottomHalf:
                // The same split on rows, with the top 270 rows for the left eye.
                WriteEyeSample(source, destination, dst, y < height / 2, x, (y % (height / 2)) * 2, width, height, simulatedOffset);
                break;
            case StereoscopicOutputMode.InterlacedRows:
                // Even rows come from the left eye and odd rows from the right.
                WriteColor(destination, dst, y % 2 == 0 ? left : right);
                break;
            case StereoscopicOutputMode.InterlacedColumns:
                WriteColor(destination, dst, x % 2 == 0 ? left : right);
                break;
            case StereoscopicOutputMode.LeftEyeOnly:
                WriteColor(destination, dst, left);
                break;
            case StereoscopicOutputMode.RightEyeOnly:
                WriteColor(destination, dst, right);
                break;
            // Covers AnaglyphRedCyan, the default OutputMode, and any other value: bytes 0 and 1
            // are mixed between eyes and byte 2 comes from the left eye alone.
            default:
                destination[dst] = Blend(left.R, right.R, intensity);
                destination[dst + 1] = Blend(left.G, right.G, intensity);
                destination[dst + 2] = left.B;
                break;
        }

        // Alpha is forced opaque for every output mode.
        destination[dst + 3] = 255;
    }

    private void WriteEyeSample(
        VideoFrameBuffer source,
        byte[] destination,
        int dst,
        bool leftEye,
        int x,
        int y,
        int width,
        int height,
        int simulatedOffset)
    {
        WriteColor(destination, dst, SampleEye(source, x, y, width, height, leftEye, simulatedOffset));
        destination[dst + 3] = 255;
    }

    /// <summary>
    /// Simulated mode, or a plain 2D input, shifts one picture sideways in opposite directions for
    /// each eye. A side-by-side or top-bottom input instead reads the matching half of the source;
    /// other input types fall back to an unshifted sample.
    /// </summary>
    private (byte R, byte G, byte B) SampleEye(VideoFrameBuffer source, int x, int y, int width, int height, bool leftEye, int simulatedOffset)
    {
        if (Mode == ThreeDMode.Simulated2DTo3D || InputType == ThreeDRenderInputType.Normal2D)
        {
            return Sample(source, leftEye ? x - simulatedOffset : x + simulatedOffset, y);
        }

        return InputType switch
        {
            ThreeDRenderInputType.SideBySide => SampleSource(source, (leftEye ? 0 : source.Width / 2) + x * (source.Width / 2) / width, y * source.Height / height),
            ThreeDRenderInputType.TopBottom => SampleSource(source, x * source.Width / width, (leftEye ? 0 : source.Height / 2) + y * (source.Height / 2) / height),
            _ => Sample(source, x, y)
        };
    }

    private static void WriteColor(byte[] destination, int dst, (byte R, byte G, byte B) color)
    {
        destination[dst] = color.R;
        destination[dst + 1] = color.G;
        destination[dst + 2] = color.B;
    }

    private static void CopySample(VideoFrameBuffer source, byte[] destination, int dst, int x, int y)
    {
        var (red, green, blue) = Sample(source, x, y);
        destination[dst] = red;
        destination[dst + 1] = green;
        destination[dst + 2] = blue;
        destination[dst + 3] = 255;
    }

    /// <summary>
    /// Linear mix; for example, original 200 and effect 100 at intensity 0.45 give 110 + 45 = 155.
    /// </summary>
    private static byte Blend(byte original, byte effect, double intensity)
    {
        return (byte)Math.Clamp(original * (1 - intensity) + effect * intensity, 0d, 255d);
    }

    /// <summary>
    /// Converts surface coordinates to source coordinates. Shifted positions past an edge clamp to
    /// the edge column; for example, x = −15 on a 1920-wide source gives −30, which becomes 0.
    /// </summary>
    private static (byte R, byte G, byte B) Sample(VideoFrameBuffer source, int x, int y)
    {
        x = Math.Clamp(x * source.Width / SurfaceWidth, 0, source.Width - 1);
        y = Math.Clamp(y * source.Height / SurfaceHeight, 0, source.Height - 1);
        return SampleSource(source, x, y);
    }

    private static (byte R, byte G, byte B) SampleSource(VideoFrameBuffer source, int x, int y)
    {
        x = Math.Clamp(x, 0, source.Width - 1);
        y = Math.Clamp(y, 0, source.Height - 1);
        // Assumes 4 bytes per pixel and uses Pitch to step rows, so padded rows are read
        // correctly.
        var offset = y * source.Pitch + x * 4;
        return (source.Pixels[offset], source.Pixels[offset + 1], source.Pixels[offset + 2]);
    }

    /// <summary>
    /// Unlike InitializeBitmapFallback, this shows the overlay text, so the message stays visible
    /// over the video area.
    /// </summary>
    private void SetFallback(string message)
    {
        StatusMessage = message;
        _fallbackText.Text = message;
        _fallbackText.Visibility = Visibility.Visible;
        UpdateDebugText(message);
    }

    private void InitializeBitmapFallback(string message)
    {
        // Setting _isInitialized makes later Initialize calls return early without trying Direct3D
        // again.
        _isBitmapFallbackActive = true;
        _isInitialized = true;
        _isGpuShaderActive = false;
        _shaderStatus = "Renderer: 3D Bitmap Fallback";
        // A message is kept only if it begins with "Renderer:"; any other text is replaced by the
        // generic label.
        StatusMessage = message.StartsWith("Renderer:", StringComparison.Ordinal) ? message : "Renderer: 3D Bitmap Fallback";
        _fallbackText.Visibility = Visibility.Collapsed;

        // The bitmap is created once and reused across later calls, including after
        // DisposeDirectXResources.
        if (_bitmapFallback is null)
        {
            _bitmapFallback = new WriteableBitmap(
                SurfaceWidth,
                SurfaceHeight,
                96,
                96,
                PixelFormats.Bgra32,
                null);
        }

        _image.Source = _bitmapFallback;
        _image.Visibility = Visibility.Visible;
        _renderTimer.Start();
        UpdateDebugText("3D renderer waiting for video frames...");
    }

    private void UpdateDebugText(string? message = null)
    {
        var size = _lastFrameWidth > 0 && _lastFrameHeight > 0
            ? $"{_lastFrameWidth} x {_lastFrameHeight}"
            : "--";
        // An explicit message wins; until the first frame arrives the waiting text is shown, and
        // after that StatusMessage is.
        var status = message ?? (_framesReceived == 0
            ? "3D renderer waiting for video frames..."
            : StatusMessage);
        _debugText.Text = $"{status}\nFrames received: {_framesReceived} | Frames displayed: {_framesDisplayed} | Last frame size: {size}";
    }

    /// <summary>
    /// Resets state flags and counters, stops playback, disposes the frame source, then releases
    /// Direct3D objects from surface to factory. Callers that want a working display must then call
    /// Initialize again or InitializeBitmapFallback.
    /// </summary>
    private void DisposeDirectXResources()
    {
        _renderTimer.Stop();
        _isInitialized = false;
        _isBitmapFallbackActive = false;
        _framesReceived = 0;
        _framesDisplayed = 0;
        _lastFrameWidth = 0;
        _lastFrameHeight = 0;
        UpdateDebugText("3D renderer waiting for video frames...");

        // The D3DImage is detached from the surface before the surface is released, so WPF is no
        // longer holding a pointer to it.
        if (_image.Source == _d3dImage && _d3dImage.IsFrontBufferAvailable)
        {
            _d3dImage.Lock();
            _d3dImage.SetBackBuffer(D3DResourceType.IDirect3DSurface9, IntPtr.Zero);
            _d3dImage.Unlock();
        }

        if (_image.Source == _d3dImage)
        {
            _image.Source = null;
        }

        StopMedia();
        DisposeShaderResources();

        _frameSource?.Dispose();
        _frameSource = null;

        _surface?.Dispose();
        _texture?.Dispose();
        _device?.Dispose();
        _direct3D?.Dispose();
        _surface = null;
        _texture = null;
        _device = null;
        _direct3D = null;
    }

    /// <summary>
    /// Each surface is released before the texture that owns it.
    /// </summary>
    private void DisposeShaderResources()
    {
        _pixelShader?.Dispose();
        _shaderTargetSurface?.Dispose();
        _shaderTargetTexture?.Dispose();
        _shaderSourceTexture?.Dispose();
        _pixelShader = null;
        _shaderTargetSurface = null;
        _shaderTargetTexture = null;
        _shaderSourceTexture = null;
    }

    /// <summary>
    /// The first argument lands in the low byte, the second in bits 8–15, the third in bits 16–23,
    /// and alpha is fixed at 255. For example, (20, 105, 235) gives 0xFFEB6914. unchecked is needed
    /// because the value exceeds int.MaxValue.
    /// </summary>
    private static int ToBgra(int red, int green, int blue)
    {
        return unchecked((int)(0xff000000 | (uint)(blue << 16) | (uint)(green << 8) | (uint)red));
    }

    /// <summary>
    /// Builds a 960 x 540 frame whose left and right halves are differently coloured 48-pixel
    /// checkers, so side-by-side input decoding can be seen; rows are packed with a pitch of
    /// exactly width × 4.
    /// </summary>
    private static VideoFrameBuffer CreateTestPatternFrame()
    {
        var pixels = new byte[SurfaceWidth * SurfaceHeight * 4];
        const int half = SurfaceWidth / 2;
        for (var y = 0; y < SurfaceHeight; y++)
        {
            for (var x = 0; x < SurfaceWidth; x++)
            {
                var isLeft = x < half;
                var localX = isLeft ? x : x - half;
                var checker = (localX / 48 + y / 48) % 2 == 0;
                var offset = y * SurfaceWidth * 4 + x * 4;

                if (isLeft)
                {
                    pixels[offset] = (byte)(checker ? 35 : 10);
                    pixels[offset + 1] = (byte)(checker ? 85 : 35);
                    pixels[offset + 2] = (byte)(checker ? 255 : 170);
                }
                else
                {
                    pixels[offset] = (byte)(checker ? 255 : 160);
                    pixels[offset + 1] = (byte)(checker ? 235 : 140);
                    pixels[offset + 2] = (byte)(checker ? 35 : 15);
                }

                pixels[offset + 3] = 255;
            }
        }

        return new VideoFrameBuffer(pixels, SurfaceWidth, SurfaceHeight, SurfaceWidth * 4);
    }

    /// <summary>
    /// Reads the compiler's error text as ANSI characters over the blob's full size.
    /// </summary>
    private static string? GetBlobMessage(ID3DBlob? blob)
    {
        if (blob is null || blob.GetBufferPointer() == IntPtr.Zero)
        {
            return null;
        }

        var length = checked((int)blob.GetBufferSize());
        return Marshal.PtrToStringAnsi(blob.GetBufferPointer(), length);
    }

    private static void ReleaseComObject(object? comObject)
    {
        if (comObject is not null)
        {
            Marshal.ReleaseComObject(comObject);
        }
    }

    /// <summary>
    /// Maps Simulated2DTo3D to the shader's opposite-shift branch (1) and Stereoscopic3D to its
    /// side-by-side halves branch (3); any other mode maps to 0, the pass-through.
    /// </summary>
    private static float ModeToShaderValue(ThreeDMode mode)
    {
        return mode switch
        {
            ThreeDMode.Simulated2DTo3D => 1,
            ThreeDMode.Stereoscopic3D => 3,
            _ => 0
        };
    }

    /// <summary>
    /// SizeParamIndex = 1 tells the marshaller that the array length comes from sourceDataSize.
    /// </summary>
    [DllImport("d3dcompiler_47.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, ExactSpelling = true)]
    private static extern int D3DCompile(
        [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] byte[] sourceData,
        nuint sourceDataSize,
        string sourceName,
        IntPtr defines,
        IntPtr include,
        string entryPoint,
        string target,
        uint flags1,
        uint flags2,
        out ID3DBlob code,
        out ID3DBlob errorMessages);

    /// <summary>
    /// Only the first two methods after IUnknown are declared; COM calls go by position, so their
    /// order must not change.
    /// </summary>
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("8BA5FB08-5195-40e2-AC58-0D989C3A0102")]
    private interface ID3DBlob
    {
        IntPtr GetBufferPointer();
        nuint GetBufferSize();
    }

    /// <summary>
    /// Field order must match XYZRhw | Texture1: four position floats, then the two texture
    /// coordinates.
    /// </summary>
    private readonly struct ShaderVertex
    {
        public ShaderVertex(float x, float y, float z, float rhw, float u, float v)
        {
            X = x;
            Y = y;
            Z = z;
            Rhw = rhw;
            U = u;
            V = v;
        }

        public readonly float X;
        public readonly float Y;
        public readonly float Z;
        public readonly float Rhw;
        public readonly float U;
        public readonly float V;
    }
}
