/*
 * xUnit tests drive the viewer window end to end, and each test gets a fresh viewer that is shown
 * in the constructor and closed in Dispose. Models load from models/box.mdl under a game folder
 * three levels up. Drawing is judged by reading back the green channel of a 200×200 corner of the
 * framebuffer and counting the pixels that differ from the grey background.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Autodesk.Max;
using Xunit;

public unsafe class ViewerTests : IDisposable
{
    private readonly OglContainWnd viewer = new OglContainWnd();

    [DllImport("libGL.so.1")]
    private static extern void glReadPixels(int x, int y, int width, int height, uint format, uint type, byte[] pixels);

    public ViewerTests()
    {
        viewer.Show();
    }

    public void Dispose()
    {
        viewer.Close();
    }

    private static WStr* Text(string text)
    {
        // An 8-byte block holds a pointer to UTF-16 text, matching how the code reads a WStr
        // through its first field.
        IntPtr* pointer = (IntPtr*)Marshal.AllocHGlobal(8);
        *pointer = Marshal.StringToHGlobalUni(text);
        return (WStr*)pointer;
    }

    private bool Load(string game)
    {
        viewer.ChangePaths(Text("../../.."), Text(game));
        return viewer.ChangeMDL(Text("models/box.mdl"));
    }

    // Lets the timer draw; counts the pixels that aren't the grey background.
    private static int ModelPixels()
    {
        // Pumping messages for 300 ms gives the viewer's timer time to draw before the framebuffer
        // is read.
        for (DateTime end = DateTime.Now.AddMilliseconds(300); DateTime.Now < end; )
            Application.DoEvents();
        byte[] green = new byte[200 * 200];
        glReadPixels(0, 0, 200, 200, 0x1904, 0x1401, green); // GL_GREEN, GL_UNSIGNED_BYTE
        return green.Count(value => value != 204);
    }

    [Fact]
    public void OpensGreyViewport()
    {
        Assert.Equal(0, ModelPixels());
    }

    [Fact]
    public void LooksModelsUpInFolderAndGame()
    {
        // Only the hl2 folder holds the model, so the same name fails under cstrike.
        Assert.False(Load("cstrike"));
        Assert.True(Load("hl2"));
    }

    [Fact]
    public void ShowsLoadedModelAndRejectsOtherFiles()
    {
        Assert.True(Load("hl2"));
        // Between 1000 and 30000 of the 40000 pixels means the model is visible but does not fill
        // the view.
        Assert.InRange(ModelPixels(), 1000, 30000);
        // The .vvd file fails the IDST check, and the earlier model must be gone afterwards.
        Assert.False(viewer.ChangeMDL(Text("models/box.vvd")));
        Assert.Equal(0, ModelPixels());
    }

    [Fact]
    public void ZoomButtonsMoveCamera()
    {
        Load("hl2");
        int shown = ModelPixels();
        ((Button)viewer.Controls[1]).PerformClick(); // +
        Assert.True(ModelPixels() > shown);
        ((Button)viewer.Controls[0]).PerformClick(); // -
        // Coming back to the same count shows that the two buttons change the distance by equal
        // and opposite steps.
        Assert.Equal(shown, ModelPixels());
    }

    [Fact]
    public void CleanAllEmptiesView()
    {
        Load("hl2");
        viewer.CleanAll__();
        Assert.Equal(0, ModelPixels());
    }

    [Fact]
    public void CloseFreesRenderer()
    {
        viewer.Close();
        // Closing must reset the shared current pointer to null.
        Assert.True(Module1.current == null);
    }

    private class Node : INativeObject
    {
        public Node(IntPtr pointer, bool owned)
        {
            NativePointer = pointer;
        }

        public IntPtr NativePointer { get; }
    }

    [Fact]
    public void UpclassRewrapsSamePointer()
    {
        // Node ignores owned, so the test checks only that the pointer survives rewrapping.
        Node wrapped = BelsaRio.Stubs.Activator.Upclass<Node>(new Node((IntPtr)42, false));
        Assert.Equal((IntPtr)42, wrapped.NativePointer);
    }
}
