using System;
using System.IO;

namespace Sap.Data.Hana
{
    /// <summary>
    /// Loads the native driver once per process and initialises it. The driver is found by the
    /// runtime's own probing, unless the environment variable named by
    /// HanaConsts.UnmanagedDLLEnvVar gives the library file or its folder; that copy is loaded
    /// first, so every later call binds to it. The driver is shut down when the process exits.
    /// </summary>
    internal sealed class HanaUnmanagedDll
    {
        private const int c_errorBufferLength = 1024;
        // The client type this provider reports to the driver.
        private const int c_clientType = 0;
        private static readonly object s_lock = new object();
        private static HanaUnmanagedDll s_instance;

        internal static HanaUnmanagedDll Instance
        {
            get
            {
                lock (s_lock)
                {
                    if (s_instance == null)
                    {
                        s_instance = new HanaUnmanagedDll();
                    }
                    return s_instance;
                }
            }
        }

        private unsafe HanaUnmanagedDll()
        {
            string path = Environment.GetEnvironmentVariable(HanaConsts.UnmanagedDLLEnvVar);
            if (!string.IsNullOrEmpty(path))
            {
                if (Directory.Exists(path))
                {
                    string name = IntPtr.Size == 8 ? HanaConsts.UnmanagedDll : HanaConsts.UnmanagedDll32;
                    path = Path.Combine(path, name + (Path.DirectorySeparatorChar == '\\' ? ".dll" : ".so"));
                }
#if NETCOREAPP
                new NativeLibraryLoader().LoadNativeLibrary(Path.GetFullPath(path));
#endif
            }

            char* error = stackalloc char[c_errorBufferLength];
            error[0] = '\0';
            int rc = IntPtr.Size == 8
                ? PInvokeMethods64.Unmanaged_Init(error, c_errorBufferLength, c_clientType)
                : PInvokeMethods32.Unmanaged_Init(error, c_errorBufferLength, c_clientType);
            if (rc != 0)
            {
                Exception e = new InvalidOperationException(new string(error));
                HanaTrace.Exception(e);
                throw e;
            }

            AppDomain.CurrentDomain.ProcessExit += (sender, args) =>
            {
                if (IntPtr.Size == 8)
                {
                    PInvokeMethods64.Unmanaged_Fini();
                }
                else
                {
                    PInvokeMethods32.Unmanaged_Fini();
                }
            };
        }
    }
}
