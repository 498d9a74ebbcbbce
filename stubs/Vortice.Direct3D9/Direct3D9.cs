// Stand-in for Vortice.Direct3D9, which is not served off Windows, so that the UI compiles there.
// There is no Direct3D 9 on such a machine: Direct3DCreate9Ex reports failure and hands out no
// object, so DirectXVideoHost takes its own bitmap fallback. It holds only the members that
// DirectXVideoHost calls; the device members are never reached and throw. On Windows the build
// takes the real package.
using System.Numerics;

namespace Vortice.Direct3D9;

public readonly record struct Result(int Code)
{
    public bool Failure => Code < 0;
}

public static class D3D9
{
    /// <summary>E_NOTIMPL: this machine has no Direct3D 9.</summary>
    public static Result Direct3DCreate9Ex(out IDirect3D9Ex? direct3D)
    {
        direct3D = null;
        return new Result(unchecked((int)0x80004001));
    }

    internal static NotSupportedException Unavailable() => new("Direct3D 9 is not available on this machine.");
}

public enum DeviceType { Hardware = 1 }

public enum SwapEffect { Discard = 1 }

public enum PresentInterval { Immediate = unchecked((int)0x80000000) }

public enum Format { A8R8G8B8 = 21, X8R8G8B8 = 22 }

public enum Pool { Default = 0 }

public enum PrimitiveType { TriangleStrip = 5 }

[Flags]
public enum CreateFlags { FpuPreserve = 0x2, Multithreaded = 0x4, HardwareVertexProcessing = 0x40 }

[Flags]
public enum Usage { RenderTarget = 0x1, Dynamic = 0x200 }

[Flags]
public enum LockFlags { Discard = 0x2000 }

[Flags]
public enum VertexFormat { XYZRhw = 0x4, Texture1 = 0x100 }

public readonly record struct Rect(int Left, int Top, int Right, int Bottom);

public readonly record struct LockedRectangle(int Pitch, IntPtr DataPointer);

public struct DisplayModeEx;

public struct PresentParameters
{
    public int BackBufferWidth;
    public int BackBufferHeight;
    public Format BackBufferFormat;
    public SwapEffect SwapEffect;
    public IntPtr DeviceWindowHandle;
    public bool Windowed;
    public PresentInterval PresentationInterval;
}

public abstract class ComObject : IDisposable
{
    /// <summary>
    /// Throws in this stub, unlike Vortice, where NativePointer returns the wrapped COM interface
    /// pointer.
    /// </summary>
    public IntPtr NativePointer => throw D3D9.Unavailable();

    /// <summary>
    /// Does nothing here, whereas Vortice's Dispose releases the COM reference the object holds.
    /// </summary>
    public void Dispose()
    {
    }
}

public sealed class IDirect3D9Ex : ComObject
{
    private IDirect3D9Ex()
    {
    }

    public IDirect3DDevice9Ex CreateDeviceEx(int adapter, DeviceType deviceType, IntPtr focusWindow, CreateFlags flags,
        PresentParameters[] presentParameters, DisplayModeEx[] fullscreenDisplayModes) => throw D3D9.Unavailable();
}

public sealed class IDirect3DDevice9Ex : ComObject
{
    private IDirect3DDevice9Ex()
    {
    }

    public IDirect3DPixelShader9? PixelShader
    {
        get => throw D3D9.Unavailable();
        set => throw D3D9.Unavailable();
    }

    public VertexFormat VertexFormat
    {
        get => throw D3D9.Unavailable();
        set => throw D3D9.Unavailable();
    }

    public IDirect3DTexture9 CreateTexture(int width, int height, int levels, Usage usage, Format format, Pool pool) => throw D3D9.Unavailable();

    public IDirect3DPixelShader9 CreatePixelShader(ReadOnlySpan<uint> byteCode) => throw D3D9.Unavailable();

    public void ColorFill(IDirect3DSurface9 surface, Rect rect, int color) => throw D3D9.Unavailable();

    public IDirect3DSurface9? GetRenderTarget(int index) => throw D3D9.Unavailable();

    public void SetRenderTarget(int index, IDirect3DSurface9 surface) => throw D3D9.Unavailable();

    public void SetTexture(int stage, IDirect3DTexture9? texture) => throw D3D9.Unavailable();

    public void SetPixelShaderConstant(int startRegister, Vector4[] data) => throw D3D9.Unavailable();

    public void BeginScene() => throw D3D9.Unavailable();

    public void DrawPrimitiveUP(PrimitiveType primitiveType, int primitiveCount, IntPtr vertexData, uint vertexStride) => throw D3D9.Unavailable();

    public void EndScene() => throw D3D9.Unavailable();
}

public sealed class IDirect3DTexture9 : ComObject
{
    private IDirect3DTexture9()
    {
    }

    public IDirect3DSurface9 GetSurfaceLevel(int level) => throw D3D9.Unavailable();

    public LockedRectangle LockRect(int level, LockFlags flags) => throw D3D9.Unavailable();

    public void UnlockRect(int level) => throw D3D9.Unavailable();
}

public sealed class IDirect3DSurface9 : ComObject
{
    private IDirect3DSurface9()
    {
    }
}

public sealed class IDirect3DPixelShader9 : ComObject
{
    private IDirect3DPixelShader9()
    {
    }
}
