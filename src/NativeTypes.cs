/*
 * Declares fixed-size value types that stand for native objects reached only through pointers.
 * Their static Assign and Release methods pass the pointers on to Module1 routines.
 * NativeAssignable's Assign does nothing, and TerminateGuard's Terminate calls
 * Module1.__std_terminate without using its arguments.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
public struct WStr
{
    private long data;

    public static unsafe void Assign(WStr* target, WStr* source)
    {
        Module1.Assign(target, source);
    }

    public static unsafe void Release(WStr* target)
    {
        Module1.Release(target);
    }
}

[NativeCppClass]
internal struct NativeAssignable
{
    public static unsafe void Assign(NativeAssignable* target, NativeAssignable* source)
    {
    }
}

/// <summary>
/// Manage a bitmap image.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 696)]
[NativeCppClass]
[UnsafeValueType]
internal struct BitmapInfo
{
    /// <summary>
    /// The StructLayout Size of 696, not this single long, sets the struct's size, so copies and
    /// pointer arithmetic step by 696 bytes.
    /// </summary>
    private long data;

    public static unsafe void Assign(BitmapInfo* target, BitmapInfo* source)
    {
        Module1.Assign(target, source);
    }

    public static unsafe void Release(BitmapInfo* target)
    {
        Module1.Release(target);
    }
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct TerminateGuard
{
    private long data;

    public static unsafe void Terminate(TerminateGuard* target, TerminateGuard* source)
    {
        Module1.__std_terminate();
    }
}
