public partial class COpenGL
{
    /// <summary>
    /// Sets a double buffered pixel format with a depth buffer on the DC, and makes an OpenGL binding current.
    /// </summary>
    private unsafe int MySetPixelFormat(DeviceContextHandle* hdc)
    {
        PIXELFORMATDESCRIPTOR pfd = new PIXELFORMATDESCRIPTOR();
        pfd.dwFlags = 0x04|0x20|0x01; // PFD_DRAW_TO_WINDOW|PFD_SUPPORT_OPENGL|PFD_DOUBLEBUFFER
        pfd.cDepthBits = 16;

        // A return of 0 means no format matched; the same descriptor must then be passed to
        // SetPixelFormat.
        int iPixelFormat = Module1.ChoosePixelFormat(hdc, &pfd);
        if (iPixelFormat == 0 || Module1.SetPixelFormat(hdc, iPixelFormat, &pfd) == 0)
            return 0;

        // The context is created only after the DC has its pixel format, since it takes that
        // format.
        this.m_hglrc = Module1.wglCreateContext(hdc);
        if (this.m_hglrc == null)
            return 0;

        // Nonzero only when the context was made current.
        return Module1.wglMakeCurrent(hdc, this.m_hglrc);
    }
}
