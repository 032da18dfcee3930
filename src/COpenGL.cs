using System;
using System.Windows.Forms;

/// <summary>
/// This class is used to make a form to hold a openGL viewport.
/// It is drawable here, in this class.
/// </summary>
public partial class COpenGL : NativeWindow, IDisposable
{
    private unsafe DeviceContextHandle* m_hDC; //The current DC to draw on.
    private unsafe RenderContextHandle* m_hglrc; //The current OpenGL binding.

    /// <summary>
    /// The default constructor that takes 3 arguments.
    /// </summary>
    /// <param name="parentForm">The Parent form handle</param>
    /// <param name="iWidth">Width of the OpenGL form/control.</param>
    /// <param name="iHeight">Height of the OpenGL form/control.</param>
    public unsafe COpenGL(Form parentForm, int iWidth, int iHeight)
    {
        // Create the window parameters
        CreateParams cp = new CreateParams();

        // Set the position on the form
        cp.Caption = "";
        cp.X = 0;
        cp.Y = 0;
        cp.Height = iHeight;
        cp.Width = iWidth;

        // Specify the form as the parent.
        cp.Parent = parentForm.Handle;

        // Create as a child of the specified parent and OpenGL compliant
        cp.Style = 0x40000000|0x04000000|0x02000000;

        // Create the actual window
        this.CreateHandle(cp);
        Module1.ShowWindow((WindowHandle*)(this.Handle.ToPointer()), 5);

        // The DC is kept for the window's whole life, because SwapOpenGLBuffers presents through
        // it on every frame.
        this.m_hDC = Module1.GetDC((WindowHandle*)(this.Handle.ToPointer()));
        // If GetDC fails, no pixel format or GL context is set up.
        if (m_hDC != null)
        {
            // Set the pixel format for the DC
            this.MySetPixelFormat(m_hDC);
        }
    }

    /// <summary>
    /// Only clears the frame; the model is drawn afterwards by Module1.Draw, before the buffers are
    /// swapped.
    /// </summary>
    public virtual void Render()
    {
        // A grey of 0.8 reads back as 204 per channel (0.8 × 255), which the viewer tests count as
        // background.
        Module1.glClearColor(0.8f, 0.8f, 0.8f, 1f);
        Module1.glClear(0x00000100 | 0x00004000);
    }

    public unsafe void SwapOpenGLBuffers()
    {
        Module1.SwapBuffers(m_hDC);
    }

    private void DestroyWindow()
    {
        DestroyHandle();
    }

    protected virtual void Dispose(bool dis)
    {
        // Only the disposing path destroys the window; the finalizer path does nothing here.
        if (dis)
            DestroyWindow();
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
}
