/*
 * Converts a native object to type T by reflection, passing its pointer and true to the first
 * constructor that T's reflection reports.
 */
using System;
using Autodesk.Max;

namespace BelsaRio.Stubs
{
    public static class Activator
    {
        public static T Upclass<T>(INativeObject val) where T : INativeObject
        {
            // Get the first available constructor
            var ctor = typeof(T).GetConstructors()[0];
            // That constructor must take exactly these two arguments, or Invoke throws.
            var args = new object[2];
            // The pointer comes from the Handle property, or from NativePointer when INativeObject
            // has no Handle.
            args[0] = (typeof(INativeObject).GetProperty("Handle") ?? typeof(INativeObject).GetProperty("NativePointer")).GetValue(val, null);
            args[1] = true;
            return (T)ctor.Invoke(args);
        }
    }
}
