// Stand-in for Win32's user32, gdi32 and WGL, with GLX and Xlib on an X connection of its own:
// HWND and HDC are the X window, a pixel format a GLX visual, HGLRC a GLX context.
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Size = 4)]
[NativeCppClass]
internal struct WindowHandle
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
[NativeCppClass]
internal struct DeviceContextHandle
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
[NativeCppClass]
internal struct RenderContextHandle
{
}

[StructLayout(LayoutKind.Explicit, Size = 40)]
[NativeCppClass]
internal struct PIXELFORMATDESCRIPTOR
{
    [FieldOffset(4)] public uint dwFlags;
    [FieldOffset(23)] public byte cDepthBits;
}

internal static unsafe partial class Module1
{
    private static readonly IntPtr display = XOpenDisplay(IntPtr.Zero);
    private static IntPtr visual; //The XVisualInfo last chosen.

    [DllImport("libX11.so.6")]
    private static extern IntPtr XOpenDisplay(IntPtr name);
    [DllImport("libX11.so.6")]
    private static extern int XMapWindow(IntPtr display, IntPtr window);
    [DllImport("libX11.so.6")]
    private static extern int XQueryTree(IntPtr display, IntPtr window, out IntPtr root, out IntPtr parent, out IntPtr children, out int count);
    [DllImport("libGL.so.1")]
    private static extern IntPtr glXChooseVisual(IntPtr display, int screen, int* attributes);
    [DllImport("libGL.so.1")]
    private static extern IntPtr glXCreateContext(IntPtr display, IntPtr visual, IntPtr share, int direct);
    [DllImport("libGL.so.1")]
    private static extern int glXMakeCurrent(IntPtr display, IntPtr drawable, IntPtr context);
    [DllImport("libGL.so.1")]
    private static extern void glXSwapBuffers(IntPtr display, IntPtr drawable);

    /// <summary>
    /// Unlike Win32's GetDC, which returns a separate device context handle, this stub hands back
    /// the window handle itself.
    /// </summary>
    internal static DeviceContextHandle* GetDC(WindowHandle* hwnd)
    {
        return (DeviceContextHandle*)hwnd;
    }

    /// <summary>Maps the window and its parent, which holds it.</summary>
    internal static int ShowWindow(WindowHandle* hwnd, int nCmdShow)
    {
        XQueryTree(display, (IntPtr)hwnd, out _, out IntPtr parent, out _, out _);
        XMapWindow(display, (IntPtr)hwnd);
        return XMapWindow(display, parent);
    }

    internal static int ChoosePixelFormat(DeviceContextHandle* hdc, PIXELFORMATDESCRIPTOR* ppfd)
    {
        int* attributes = stackalloc int[] { 4, 12, ppfd->cDepthBits, (ppfd->dwFlags & 1) != 0 ? 5 : 0, 0 };
        visual = glXChooseVisual(display, 0, attributes);
        return visual == IntPtr.Zero ? 0 : *(int*)(visual + 8);
    }

    /// <summary>
    /// Unlike Win32, which fixes the format on the window, this stub only compares format with the
    /// visual last chosen, changes nothing and ignores ppfd.
    /// </summary>
    internal static int SetPixelFormat(DeviceContextHandle* hdc, int format, PIXELFORMATDESCRIPTOR* ppfd)
    {
        return *(int*)(visual + 8) == format ? 1 : 0;
    }

    internal static RenderContextHandle* wglCreateContext(DeviceContextHandle* hdc)
    {
        return (RenderContextHandle*)glXCreateContext(display, visual, IntPtr.Zero, 1);
    }

    internal static int wglMakeCurrent(DeviceContextHandle* hdc, RenderContextHandle* hglrc)
    {
        return glXMakeCurrent(display, (IntPtr)hdc, (IntPtr)hglrc);
    }

    internal static int SwapBuffers(DeviceContextHandle* hdc)
    {
        glXSwapBuffers(display, (IntPtr)hdc);
        return 1;
    }
}
