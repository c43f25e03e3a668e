/*
 * Exposes AssemblyLoadContext's protected LoadUnmanagedDllFromPath so callers can load a native
 * library from a full path.
 */
using System;
using System.Runtime.Loader;
using System.Numerics;


namespace Sap.Data.Hana
{
    public class NativeLibraryLoader : AssemblyLoadContext
    {
        public NativeLibraryLoader() { }

        public IntPtr LoadNativeLibrary(string dllPath)
        {
            return LoadUnmanagedDllFromPath(dllPath);
        }
    }
}
