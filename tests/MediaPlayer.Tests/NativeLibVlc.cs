using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace MediaPlayer.Tests;

/// <summary>
/// Debian's libvlc5 installs libvlc.so.5 without the unversioned libvlc.so name that LibVLCSharp
/// asks for, so the tests point that name at the versioned library.
/// </summary>
internal static class NativeLibVlc
{
    [ModuleInitializer]
    internal static void Register()
    {
        NativeLibrary.SetDllImportResolver(typeof(LibVLCSharp.Shared.LibVLC).Assembly, Resolve);
    }

    private static IntPtr Resolve(string name, Assembly assembly, DllImportSearchPath? searchPath)
    {
        return name == "libvlc" && OperatingSystem.IsLinux() && NativeLibrary.TryLoad("libvlc.so.5", out var handle)
            ? handle
            : IntPtr.Zero;
    }
}
