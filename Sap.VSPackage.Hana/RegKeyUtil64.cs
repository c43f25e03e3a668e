/*
 * Opens registry keys in an explicit 32-bit or 64-bit registry view by calling RegOpenKeyEx
 * through P/Invoke, then wraps the raw handle in a managed RegistryKey. The SafeRegistryHandle and
 * RegistryKey constructors are found by reflection among public and non-public constructors, with
 * parameter types matched by name. RegKeyOpenEx64 and RegKeyOpenEx32 add the view flag and
 * optional write access, and RegKeyOpenEx does the open. A failed open returns null instead of
 * throwing.
 */
using System;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Reflection;

namespace Sap.VSPackage.Hana {
    class RegKeyUtil64 {
        /// <summary>
        /// Predefined root key handle values, passed unchanged to RegOpenKeyEx as hKey.
        /// </summary>
        public static UIntPtr HKEY_LOCAL_MACHINE = new System.UIntPtr(0x80000002u);
        public static UIntPtr HKEY_CURRENT_USER = new System.UIntPtr(0x80000001u);
        /// <summary>
        /// The standard read right plus query, enumerate and notify rights; the mask clears the
        /// synchronize bit.
        /// </summary>
        const int KEY_READ = (0x00020000 | 0x0001 | 0x0008 | 0x0010) & ~0x00100000;
        const int KEY_WRITE = (0x00020000 | 0x0002 | 0x0004) & ~0x00100000;
        /// <summary>
        /// These flags select the 32-bit or 64-bit registry view, whatever the bitness of the
        /// current process.
        /// </summary>
        const int KEY_WOW64_32KEY = 0x0200;
        const int KEY_WOW64_64KEY = 0x0100;
        [DllImport("advapi32.dll", EntryPoint = "RegOpenKeyEx", CharSet = CharSet.Auto)]
        static extern int RegOpenKeyEx(
            UIntPtr hKey,
            string subKey,
            int ulOptions,
            int samDesired,
            out System.IntPtr hkResult
            );
        /// <summary>
        /// Checks the machine's PROCESSOR_ARCHITECTURE and the process's PROCESSOR_ARCHITEW6432,
        /// which a 32-bit process on 64-bit Windows sees. If either is AMD64 or IA64 in any casing,
        /// the result is true; a missing variable is null and matches neither.
        /// </summary>
        public static bool IsWin64() {
            string os = System.Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE", EnvironmentVariableTarget.Machine);
            string pa = System.Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432", EnvironmentVariableTarget.Process);
            if ((0 == string.Compare("AMD64", os, true)) || (0 == string.Compare("IA64", os, true)) ||
                 (0 == string.Compare("AMD64", pa, true)) || (0 == string.Compare("IA64", pa, true))) {
                return true;
            }
            return false;
        }
        public static RegistryKey RegKeyOpenEx64(UIntPtr hKeyRoot, string strKey, bool writable) {
            // Write access is added on top of read, so a writable key can also be read.
            return RegKeyOpenEx(hKeyRoot, strKey, KEY_READ | KEY_WOW64_64KEY | (writable ? KEY_WRITE : 0), writable);
        }

        public static RegistryKey RegKeyOpenEx32(UIntPtr hKeyRoot, string strKey, bool writable) {
            return RegKeyOpenEx(hKeyRoot, strKey, KEY_READ | KEY_WOW64_32KEY | (writable ? KEY_WRITE : 0), writable);
        }
        public static RegistryKey RegKeyOpenEx(UIntPtr hKeyRoot, string strKey, int samDesired, bool writable) {
            System.IntPtr hkResult;
            Object obj = null;
            // Zero means success; on any error code obj stays null and the method returns null.
            int ret = RegOpenKeyEx(hKeyRoot, strKey, 0, samDesired, out hkResult);
            if (0 == ret) {

                Assembly asm = typeof(RegistryKey).Assembly;
                Type t = asm.GetType("Microsoft.Win32.SafeHandles.SafeRegistryHandle");
                ConstructorInfo ci = FindConstructorInfo(t, "IntPtr", "Boolean");
                // Passing true makes the handle owned, so disposing the RegistryKey closes the
                // native key.
                Object swh = ci.Invoke(new Object[] { hkResult, true });

                t = typeof(RegistryKey);
                // FindConstructorInfo also accepts a constructor with one fewer parameter, so this
                // search can return a (SafeRegistryHandle, Boolean) constructor.
                ci = FindConstructorInfo(t, "SafeRegistryHandle", "Boolean", "RegistryView");
                // Where RegistryKey takes a RegistryView, the key is marked with the view it was opened in; otherwise
                // the two-argument constructor is used.
                if (HasRegistryView(ci)) {
                    // The view follows the access flags: RegKeyOpenEx32 sets KEY_WOW64_32KEY and
                    // gets Registry32, and any other mask gets Registry64.
                    Object rv = Enum.Parse(asm.GetType("Microsoft.Win32.RegistryView"), (samDesired & KEY_WOW64_32KEY) != 0 ? "Registry32" : "Registry64");
                    obj = ci.Invoke(new Object[] { swh, writable, rv });
                }
                else {
                    obj = ci.Invoke(new Object[] { swh, writable });
                }
            }
            return obj as RegistryKey;
        }

        /// <summary>
        /// A constructor qualifies when it has as many parameters as parmTypes or one fewer, and
        /// each of its parameter type short names equals the name at the same position.
        /// </summary>
        private static ConstructorInfo FindConstructorInfo(Type type, params string[] parmTypes) {
            ConstructorInfo[] cis = type.GetConstructors(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            for (int i = 0; i < cis.Length; ++i) {
                ParameterInfo[] pis = cis[i].GetParameters();
                if ((pis.Length == parmTypes.Length) || (pis.Length == parmTypes.Length - 1)) {
                    for (int j = 0; j < pis.Length; ++j) {
                        if (!pis[j].ParameterType.Name.Equals(parmTypes[j])) {
                            return null;
                        }
                    }
                    return cis[i];
                }
            }
            return null;
        }
        /// <summary>
        /// Detects the view overload by parameter type name, so it returns false for the
        /// two-argument constructor.
        /// </summary>
        private static bool HasRegistryView(ConstructorInfo ci) {
            foreach (ParameterInfo pi in ci.GetParameters()) {
                if (pi.ParameterType.Name.Equals("RegistryView")) {
                    return true;
                }
            }
            return false;
        }
    }
}
