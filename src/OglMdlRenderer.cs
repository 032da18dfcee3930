/*
 * Loads a Source studio model from three files into an OpenGL display list and draws it, with the
 * camera placed from the model's bounds. SetPaths fills the folder and game strings that LoadMdl
 * joins with a model name. LoadMdl frees any earlier list, decodes the triangles, compiles them,
 * and sets center and distance, which Draw then uses along with the list. Zoom changes only the
 * distance, FreeModel empties the view, and Shutdown frees the list and the strings. Every routine
 * works on a renderer passed by pointer, and the GL calls need a current OpenGL context.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

/// <summary>
/// The native renderer of Source studio models (.mdl, .vvd, .dx90.vtx).
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 112)]
[NativeCppClass]
internal unsafe struct OglMdlRenderer
{
    public WStr folder;
    public WStr gamename;
    public uint list; //The loaded model's display list.
    public float distance; //The camera's distance.
    /// <summary>
    /// Midpoint of the model's bounding box on X, Y and Z; Draw shifts the model by its negative so
    /// the box centre sits at the origin.
    /// </summary>
    public fixed float center[3];
}

internal static unsafe partial class Module1
{
    internal static OglMdlRenderer* current; //The renderer in use.

    private const string OpenGL = "opengl32.dll";

    [DllImport(OpenGL)]
    internal static extern void glClearColor(float red, float green, float blue, float alpha);
    [DllImport(OpenGL)]
    internal static extern void glClear(uint mask);
    [DllImport(OpenGL)]
    internal static extern void glEnable(uint cap);
    [DllImport(OpenGL)]
    internal static extern void glMatrixMode(uint mode);
    [DllImport(OpenGL)]
    internal static extern void glLoadIdentity();
    [DllImport(OpenGL)]
    internal static extern void glFrustum(double left, double right, double bottom, double top, double zNear, double zFar);
    [DllImport(OpenGL)]
    internal static extern void glTranslatef(float x, float y, float z);
    [DllImport(OpenGL)]
    internal static extern void glRotatef(float angle, float x, float y, float z);
    [DllImport(OpenGL)]
    internal static extern void glColor3f(float red, float green, float blue);
    [DllImport(OpenGL)]
    internal static extern uint glGenLists(int range);
    [DllImport(OpenGL)]
    internal static extern void glNewList(uint list, uint mode);
    [DllImport(OpenGL)]
    internal static extern void glEndList();
    [DllImport(OpenGL)]
    internal static extern void glCallList(uint list);
    [DllImport(OpenGL)]
    internal static extern void glDeleteLists(uint list, int range);
    [DllImport(OpenGL)]
    internal static extern void glBegin(uint mode);
    [DllImport(OpenGL)]
    internal static extern void glEnd();
    [DllImport(OpenGL)]
    internal static extern void glNormal3f(float x, float y, float z);
    [DllImport(OpenGL)]
    internal static extern void glVertex3f(float x, float y, float z);

    /// <summary>
    /// Shuts the renderer down: frees the model and the paths.
    /// </summary>
    internal static void Shutdown(OglMdlRenderer* renderer)
    {
        FreeModel(renderer);
        WStr.Release(&renderer->folder);
        WStr.Release(&renderer->gamename);
    }

    /// <summary>
    /// Draws the loaded model lit, seen from its front (+X) with Source's Z up.
    /// </summary>
    internal static void Draw(OglMdlRenderer* renderer)
    {
        // Depth test and lighting are enabled on every call; with GL_COLOR_MATERIAL the orange set
        // by glColor3f below becomes the lit material colour.
        glEnable(0x0B71); // GL_DEPTH_TEST
        glEnable(0x0B50); // GL_LIGHTING
        glEnable(0x4000); // GL_LIGHT0
        glEnable(0x0B57); // GL_COLOR_MATERIAL
        glMatrixMode(0x1701); // GL_PROJECTION
        glLoadIdentity();
        // At the near plane at 1 the view spans ±0.5 each way, a field of about 53 degrees; at
        // distance d it spans ±0.5·d.
        glFrustum(-0.5, 0.5, -0.5, 0.5, 1.0, 10000.0);
        glMatrixMode(0x1700); // GL_MODELVIEW
        glLoadIdentity();
        // Vertices take these transforms in reverse order: first a move that puts the box centre
        // at the origin, then -90° about Z, then -90° about X, then distance units down -Z. Traced
        // through, +Z ends as +Y (up on screen) and +X ends as +Z, pointing at the camera, which
        // looks down -Z.
        glTranslatef(0f, 0f, -renderer->distance);
        glRotatef(-90f, 1f, 0f, 0f);
        glRotatef(-90f, 0f, 0f, 1f);
        glTranslatef(-renderer->center[0], -renderer->center[1], -renderer->center[2]);
        glColor3f(0.9f, 0.5f, 0.1f);
        // After FreeModel or a failed load the list is 0, which names no display list, so nothing
        // is drawn and only the cleared background shows.
        glCallList(renderer->list);
    }

    /// <summary>
    /// Reads a 32-bit integer in the machine's byte order; an offset too near the array's end
    /// throws, and LoadMdl catches that.
    /// </summary>
    private static int Int(byte[] data, int offset)
    {
        return BitConverter.ToInt32(data, offset);
    }

    /// <summary>
    /// Compiles folder/gamename/name into a display list and puts the camera on its bounds.
    /// </summary>
    internal static bool LoadMdl(OglMdlRenderer* renderer, WStr* name)
    {
        // The old list is freed before anything is read, so any false return below leaves the view
        // empty rather than showing the previous model.
        FreeModel(renderer);
        List<float> drawn = new List<float>(); //position and normal of each triangle corner
        try
        {
            // Each WStr is read through its first field as a pointer to zero-terminated UTF-16
            // text; for example, ../../.., hl2 and models/box.mdl are joined into one path.
            string path = Path.Combine(new string(*(char**)&renderer->folder), new string(*(char**)&renderer->gamename), new string(*(char**)name));
            byte[] mdl = File.ReadAllBytes(path);
            if (Int(mdl, 0) != 0x54534449) // "IDST"
                return false;
            // The companion files share the model's path with another extension: models/box.mdl
            // gives models/box.vvd and models/box.dx90.vtx. A missing file throws and ends in
            // false.
            byte[] vvd = File.ReadAllBytes(Path.ChangeExtension(path, ".vvd"));
            byte[] vtx = File.ReadAllBytes(Path.ChangeExtension(path, ".dx90.vtx"));

            // LOD 0's vertices
            List<int> vertices = new List<int>();
            // vertices maps a mesh vertex number to a vvd vertex number. When the count at vvd
            // offset 48 is zero, the map is the identity over the count at offset 16. Otherwise
            // each 12-byte record of the table at offset 52 appends a run of values that starts at
            // the record's +4 value and is as long as its +8 value.
            for (int v = 0; Int(vvd, 48) == 0 && v < Int(vvd, 16); v++)
                vertices.Add(v);
            for (int f = 0; f < Int(vvd, 48); f++)
            {
                int fixup = Int(vvd, 52) + 12 * f;
                for (int v = 0; v < Int(vvd, fixup + 8); v++)
                    vertices.Add(Int(vvd, fixup + 4) + v);
            }

            // Offsets read from a record are relative to that record's own start, so each step
            // adds the value found to the position it was read from.
            for (int b = 0; b < Int(mdl, 232); b++)
            {
                int model = Int(mdl, 236) + 16 * b;
                model += Int(mdl, model + 12);
                int lod = Int(vtx, 32) + 8 * b;
                lod += Int(vtx, lod + 4); // model 0
                lod += Int(vtx, lod + 4);
                for (int m = 0; m < Int(vtx, lod); m++)
                {
                    int mesh = lod + Int(vtx, lod + 4) + 9 * m;
                    // first is the mesh's starting index into vertices: a byte offset divided by
                    // the 48-byte vertex size, plus a per-mesh value from its 116-byte record.
                    int first = Int(mdl, model + 84) / 48 + Int(mdl, model + Int(mdl, model + 76) + 116 * m + 12);
                    for (int s = 0; s < Int(vtx, mesh); s++)
                    {
                        int group = mesh + Int(vtx, mesh + 4) + 25 * s;
                        // Each index is a 16-bit number into the group's 9-byte vertex records.
                        // The 16-bit value at +4 of that record, offset by first, goes through
                        // vertices to a 48-byte vvd vertex, whose six floats from +16 are the
                        // position and then the normal.
                        for (int i = 0; i < Int(vtx, group + 8); i++)
                        {
                            int index = BitConverter.ToUInt16(vtx, group + Int(vtx, group + 12) + 2 * i);
                            int vertex = Int(vvd, 56) + 48 * vertices[first + BitConverter.ToUInt16(vtx, group + Int(vtx, group + 4) + 9 * index + 4)];
                            for (int k = 0; k < 6; k++)
                                drawn.Add(BitConverter.ToSingle(vvd, vertex + 16 + 4 * k));
                        }
                    }
                }
            }
        }
        catch (Exception)
        {
            return false;
        }

        renderer->list = glGenLists(1);
        glNewList(renderer->list, 0x1300); // GL_COMPILE
        glBegin(4); // GL_TRIANGLES
        // There are six floats per corner, and every three corners make one triangle. The normal
        // is set before glVertex3f because a vertex takes the normal that is current when it is
        // issued.
        for (int i = 0; i < drawn.Count; i += 6)
        {
            glNormal3f(drawn[i + 3], drawn[i + 4], drawn[i + 5]);
            glVertex3f(drawn[i], drawn[i + 1], drawn[i + 2]);
        }
        glEnd();
        glEndList();
        float size = 0f;
        // Only positions are scanned, since i starts at 0, 1 or 2 and steps by 6, and size ends as
        // the squared box diagonal. A box from 0 to 10 on each axis gives center 5,5,5, size 300,
        // a diagonal of about 17.32 and a distance of about 21.65.
        for (int k = 0; k < 3; k++)
        {
            float low = float.MaxValue, high = float.MinValue;
            for (int i = k; i < drawn.Count; i += 6)
            {
                low = Math.Min(low, drawn[i]);
                high = Math.Max(high, drawn[i]);
            }
            renderer->center[k] = (low + high) / 2f;
            size += (high - low) * (high - low);
        }
        // At 1.25 diagonals away, the view's half-width there is 0.625 diagonals, more than the
        // box's half-diagonal, so the model fits with some margin.
        renderer->distance = 1.25f * (float)Math.Sqrt(size);
        return true;
    }

    /// <summary>
    /// Sets the folder and the game in which MDL names are looked up.
    /// </summary>
    internal static void SetPaths(OglMdlRenderer* renderer, WStr* folder, WStr* gamename)
    {
        WStr.Assign(&renderer->folder, folder);
        WStr.Assign(&renderer->gamename, gamename);
    }

    /// <summary>
    /// Frees the loaded model's display list.
    /// </summary>
    internal static void FreeModel(OglMdlRenderer* renderer)
    {
        // glDeleteLists ignores names that hold no list, so calling this with list 0, before any
        // load or a second time, does nothing.
        glDeleteLists(renderer->list, 1);
        renderer->list = 0;
    }

    /// <summary>
    /// Moves the camera by distance: closer where it is negative.
    /// </summary>
    internal static void Zoom(OglMdlRenderer* renderer, float distance)
    {
        // Only the camera moves: center and list stay, and a later LoadMdl sets distance again
        // from the new bounds.
        renderer->distance += distance;
    }

    /// <summary>
    /// C++'s operator new.
    /// </summary>
    internal static void* @new(ulong size)
    {
        return (void*)Marshal.AllocHGlobal((int)size);
    }

    /// <summary>
    /// C++'s sized operator delete.
    /// </summary>
    internal static void delete(void* pointer, ulong size)
    {
        // size is not needed here, because FreeHGlobal frees the whole block that @new allocated.
        Marshal.FreeHGlobal((IntPtr)pointer);
    }
}
