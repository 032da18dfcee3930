// Stand-in for what this plug-in calls of the 3ds Max SDK, of Autodesk.Max and of C++'s runtime.
using System;
using System.Runtime.InteropServices;

internal static unsafe partial class Module1
{
    /// <summary>WStr's copy-assignment: the text into a new buffer, the old one freed.</summary>
    internal static void Assign(WStr* target, WStr* source)
    {
        IntPtr text = Marshal.StringToHGlobalUni(new string(*(char**)source));
        Release(target);
        *(IntPtr*)target = text;
    }

    /// <summary>WStr's destructor: frees its text.</summary>
    internal static void Release(WStr* target)
    {
        Marshal.FreeHGlobal(*(IntPtr*)target);
        *(IntPtr*)target = IntPtr.Zero;
    }

    /// <summary>BitmapInfo's copy-assignment; a BitmapInfo here owns nothing.</summary>
    internal static void Assign(BitmapInfo* target, BitmapInfo* source)
    {
        *target = *source;
    }

    /// <summary>BitmapInfo's destructor.</summary>
    internal static void Release(BitmapInfo* target)
    {
    }

    internal static void __std_terminate()
    {
        Environment.FailFast("std::terminate");
    }
}

namespace Autodesk.Max
{
    public interface INativeObject
    {
        IntPtr NativePointer { get; }
    }
}
