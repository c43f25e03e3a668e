using System;
using Microsoft.Win32;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Sap.Data.Hana
{
    class RegKeyUtil64
    {
        public static UIntPtr HKEY_LOCAL_MACHINE = new UIntPtr(0x80000002);
        public static UIntPtr HKEY_CURRENT_USER = new UIntPtr(0x80000001);
        private const Int32 KEY_READ = 0x20019;
        /// <summary>
        /// KEY_WOW64_32KEY and KEY_WOW64_64KEY pick the registry view regardless of the bitness of
        /// the running process.
        /// </summary>
        private const Int32 KEY_WOW64_32KEY = 0x0200;
        private const Int32 KEY_WOW64_64KEY = 0x0100;

        [DllImport("advapi32.dll", CharSet = CharSet.Auto)]
        private static extern Int32 RegOpenKeyEx(UIntPtr hKey, String subKey, Int32 ulOptions, Int32 samDesired, out IntPtr hkResult);

        // WIN32 is not a reliable indicator of 64-bit OS - instead refer to Environment Variables.
        //
        public static bool IsWin64()
        {
            // Default to 32-bit OS:
            //
            string procArch = Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE", System.EnvironmentVariableTarget.Machine);
            // A 32-bit process on 64-bit Windows sees x86 in PROCESSOR_ARCHITECTURE;
            // PROCESSOR_ARCHITEW6432 carries the real architecture in that case.
            string procArch6432 = Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432", System.EnvironmentVariableTarget.Process);

            // AMD64 and IA64 are the values checked for a 64-bit architecture.

            if (String.Compare("AMD64", procArch, true) == 0 ||
                String.Compare("IA64", procArch, true) == 0 ||
                String.Compare("AMD64", procArch6432, true) == 0 ||
                String.Compare("IA64", procArch6432, true) == 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Opens the given key in the 64-bit registry view.
        /// </summary>
        public static RegistryKey RegKeyOpenEx64(UIntPtr hKeyRoot, String strKey, Boolean writable)
        {
            // KEY_READ is always requested at the native level; writable only sets the flag passed
            // to the managed RegistryKey constructor.
            return RegKeyOpenEx(hKeyRoot, strKey, KEY_READ | KEY_WOW64_64KEY, writable);
        }

        /// <summary>
        /// Opens the given key in the 32-bit registry view.
        /// </summary>
        public static RegistryKey RegKeyOpenEx32(UIntPtr hKeyRoot, String strKey, Boolean writable)
        {
            return RegKeyOpenEx(hKeyRoot, strKey, KEY_READ | KEY_WOW64_32KEY, writable);
        }

        /// <summary>
        /// This code-block checks for NetFX version and hits the proper API (depending on it's flavor).
        /// Basically, open the key as normal, and then set the RegistryView bit-flag to be 64-bit.
        /// </summary>
        public static RegistryKey RegKeyOpenEx(UIntPtr hKeyRoot, String strKey, Int32 samDesired, Boolean writable)
        {
            IntPtr hkResult;
            object regKey = null;

            Int32 result = RegOpenKeyEx(hKeyRoot, strKey, 0, samDesired, out hkResult);
            if (result == 0)
            {
                Assembly assm = typeof(RegistryKey).Assembly;
                Type safeRegHandleType = assm.GetType("Microsoft.Win32.SafeHandles.SafeRegistryHandle");
                // SafeRegistryHandle is found by reflection because its constructor is not public;
                // passing true makes the handle own hkResult and close it.
                ConstructorInfo ci = FindConstructorInfo(safeRegHandleType, "IntPtr", "Boolean");
                object safeRegHandleObj = ci.Invoke(new object[] { hkResult, true });

                // We are running in .NET framework beginning with Version 4.0.
                Type regKeyType = typeof(RegistryKey);
                // Asking for three parameter names also matches a two-parameter constructor, so
                // the same lookup serves both framework layouts.
                ci = FindConstructorInfo(regKeyType, "SafeRegistryHandle", "Boolean", "RegistryView");
                if (HasRegistryView(ci))
                {
                    // Registry64 is passed as the view whichever samDesired opened the handle,
                    // including the 32-bit view.
                    object regValue64of32 = Enum.Parse(assm.GetType("Microsoft.Win32.RegistryView"), "Registry64");
                    regKey = ci.Invoke(new object[] { safeRegHandleObj, writable, regValue64of32 });
                }
                // We are running in an older .NET framework:
                else
                {
                    regKey = ci.Invoke(new object[] { safeRegHandleObj, writable });
                }
            }

            return regKey as RegistryKey;
        }

        /// <summary>
        ///  Findings the ConstructorInfo of a type from .NET 3.5 or 4.0 by not only checking the type but also the types of the parameters
        /// </summary>
        private static ConstructorInfo FindConstructorInfo(Type type, params string[] parmTypes)
        {
            ConstructorInfo[] ciArr = type.GetConstructors(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            for (int i = 0; i < ciArr.Length; i++)
            {
                ParameterInfo[] parmInfoArr = ciArr[i].GetParameters();
                // The first constructor of matching length decides the result; if its names
                // differ, null is returned without trying later constructors.
                if (parmInfoArr.Length == parmTypes.Length || parmInfoArr.Length == parmTypes.Length - 1)
                {
                    for (int j = 0; j < parmInfoArr.Length; j++)
                    {
                        if (parmInfoArr[j].ParameterType.Name.Equals(parmTypes[j]) == false)
                        {
                            return null;
                        }
                    }
                    return ciArr[i];
                }
            }
            return null;
        }

        /// <summary>
        ///  To check whether the contructor contains the parameter "RegistryView"(.NET Framework Version 4.0), or not(.NET 3.5)
        /// </summary>
        private static bool HasRegistryView(ConstructorInfo ci)
        {
            // Throws when ci is null, so a failed lookup in FindConstructorInfo surfaces here.
            foreach (ParameterInfo parmInfo in ci.GetParameters())
            {
                if (parmInfo.ParameterType.Name.Equals("RegistryView"))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
