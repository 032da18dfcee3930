/*
 * Hosts an OpenGL child window beside two zoom buttons and drives a native model renderer from a
 * timer. Load creates the COpenGL window, allocates the renderer with Module1.@new, stores it in
 * Module1.current and starts the timer. Each tick then renders, draws and swaps buffers.
 * ChangeMDL, ChangePaths, CleanAll__ and the buttons pass the same renderer pointer to Module1.
 * FormClosing stops the timer before shutting down and freeing the renderer.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.ExceptionServices;
using System.Windows.Forms;

public class OglContainWnd : Form
{
    private Button button1;
    private Button button2;
    private Timer myTimer;
    private COpenGL formTestogl;
    private unsafe OglMdlRenderer* m_oglRenderer;

    private Container components = null;

    /// <summary>
    /// Default constructor
    /// </summary>
    public unsafe OglContainWnd()
    {
        // Stays false if anything in the try throws, so the finally disposes the half-built form
        // before the exception propagates.
        bool clean = false; //catch exceptions

        try
        {
            InitializeComponent();

            this.m_oglRenderer = null;

            formTestogl = null;

            // Create a timer every 100ms for calling glActions
            myTimer = new Timer();
            // The timer is only created and wired here; Load starts it after formTestogl and the
            // renderer are set, so ticks begin only once both exist.
            myTimer.Tick += myTimer_Tick;
            myTimer.Interval = 100;

            clean = true;
        }
        finally
        {
            if (!clean)
                base.Dispose(true);
        }
    }

    private void DisposeComponents()
    {
        if (this.components != null)
            components.Dispose();
    }

    private unsafe void myTimer_Tick(object sender, EventArgs e)
    {
        // Order matters: Render clears the buffers first, Draw paints the model into the back
        // buffer, and the swap then shows the finished frame.
        this.formTestogl.Render();
        Module1.Draw(this.m_oglRenderer);
        this.formTestogl.SwapOpenGLBuffers();
    }

    /// <summary>
    /// The form's designer portion to build
    /// its buttons and its container.
    /// </summary>
    private void InitializeComponent()
    {
        this.button1 = new System.Windows.Forms.Button();
        this.button2 = new System.Windows.Forms.Button();
        this.SuspendLayout();
        // 
        // button1
        // 
        this.button1.Location = new System.Drawing.Point(261, 12);
        this.button1.Name = "button1";
        this.button1.Size = new System.Drawing.Size(21, 23);
        this.button1.TabIndex = 0;
        this.button1.Text = "+";
        this.button1.UseVisualStyleBackColor = true;
        this.button1.Click += new System.EventHandler(this.button1_Click);
        // 
        // button2
        // 
        this.button2.Location = new System.Drawing.Point(261, 41);
        this.button2.Name = "button2";
        this.button2.Size = new System.Drawing.Size(21, 23);
        this.button2.TabIndex = 1;
        this.button2.Text = "-";
        this.button2.UseVisualStyleBackColor = true;
        this.button2.Click += new System.EventHandler(this.button2_Click);
        // 
        // OglContainWnd
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.ClientSize = new System.Drawing.Size(291, 251);
        this.ControlBox = false;
        this.Controls.Add(this.button2);
        this.Controls.Add(this.button1);
        this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
        this.Name = "OglContainWnd";
        this.Text = "BelsaRio - MDL viewer";
        this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.OglContainWnd_FormClosing);
        this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.OglContainWnd_FormClosed);
        this.Load += new System.EventHandler(OglContainWnd_Load);
        this.Shown += new System.EventHandler(this.OglContainWnd_Shown);
        this.Move += new System.EventHandler(this.OglContainWnd_Move);
        this.ResumeLayout(false);
    }

    /// <summary>
    /// Startup
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private unsafe void OglContainWnd_Load(object sender, EventArgs e)
    {
        // The width is button1.Left (261), so the GL window covers the client area up to the
        // buttons, at full client height.
        this.formTestogl = new COpenGL(this, this.button1.Left, this.ClientSize.Height);

        // 112 bytes of raw native memory receive a freshly constructed OglMdlRenderer, and
        // Module1.delete is later given the same 112 when freeing it.
        this.m_oglRenderer = (OglMdlRenderer*)Module1.@new(112ul);
        *this.m_oglRenderer = new OglMdlRenderer();
        Module1.current = this.m_oglRenderer;

        myTimer.Start();
    }

    /// <summary>
    /// When we ve shown this form too
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OglContainWnd_Shown(object sender, EventArgs e)
    {
    }

    /// <summary>
    /// Sets the MDL resource file.
    /// </summary>
    /// <param name="name"></param>
    public unsafe bool ChangeMDL(WStr* name)
    {
        return Module1.LoadMdl(this.m_oglRenderer, name);
    }

    /// <summary>
    /// Gets the new folder for MDL searching in the game
    /// </summary>
    /// <param name="folder">The new folder path</param>
    /// <param name="gamename">the new game</param>
    public unsafe void ChangePaths(WStr* folder, WStr* gamename)
    {
        Module1.SetPaths(this.m_oglRenderer, folder, gamename);
    }

    /// <summary>
    /// Cleans all related opengl datas
    /// </summary>
    public unsafe void CleanAll__()
    {
            Module1.FreeModel(this.m_oglRenderer);
    }

    private unsafe void button1_Click(object sender, EventArgs e)
    {
        Module1.Zoom(this.m_oglRenderer, -40f);
    }

    private unsafe void button2_Click(object sender, EventArgs e)
    {
        Module1.Zoom(this.m_oglRenderer, 40f);
    }

    private unsafe void OglContainWnd_FormClosing(object sender, FormClosingEventArgs e)
    {
        // Stopping the timer first keeps ticks from drawing with a renderer that is about to be
        // deleted.
        myTimer.Stop();

        Module1.Shutdown(this.m_oglRenderer);

        if (this.m_oglRenderer != null)
        {
            // Clearing the shared Module1.current before the delete leaves no global pointer to
            // freed memory.
            Module1.current = null;
            Module1.delete(this.m_oglRenderer, 112ul);
        }

            this.m_oglRenderer = null;
    }

    private void OglContainWnd_FormClosed(object sender, FormClosedEventArgs e)
    {
    }

    private void OglContainWnd_Move(object sender, EventArgs e)
    {
    }

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="dis"></param>
    [HandleProcessCorruptedStateExceptions]
    protected override void Dispose(bool dis)
    {
        if (dis)
        {
            try
            {
                DisposeComponents();
            }
            finally
            {
                base.Dispose(true);
            }
        }
        else
        {
            base.Dispose(false);
        }
    }
}
