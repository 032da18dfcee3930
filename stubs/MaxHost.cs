// Stand-in for 3ds Max, the host: opens the viewer on the folder, game and model named on the command line.
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

internal static class MaxHost
{
    private static unsafe void Main(string[] args)
    {
        OglContainWnd viewer = new OglContainWnd();
        viewer.Show();
        IntPtr folder = Marshal.StringToHGlobalUni(args[0]), gamename = Marshal.StringToHGlobalUni(args[1]), name = Marshal.StringToHGlobalUni(args[2]);
        viewer.ChangePaths((WStr*)&folder, (WStr*)&gamename);
        viewer.ChangeMDL((WStr*)&name);
        Application.Run(viewer);
    }
}
