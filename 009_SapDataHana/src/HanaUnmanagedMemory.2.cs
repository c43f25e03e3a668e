/*
 * Allocates and zeroes unmanaged memory through native helpers. Each call picks the 64-bit or
 * 32-bit entry point from the process pointer size.
 */
using System;

namespace Sap.Data.Hana
{
    internal class HanaUnmanagedMemory
    {
        private const int LMEM_ZEROINIT = 0x0040;

        private const int HEAP_ZERO_MEMORY = 0x00000008;

        public static IntPtr Alloc(int size)
        {
            IntPtr memPointer = IntPtr.Zero;
            IntPtr memHandle = ((IntPtr.Size == 8) ? 
                PInvokeMethods64.Unmanaged_AllocMemory(size, ref memPointer)
                : PInvokeMethods32.Unmanaged_AllocMemory(size, ref memPointer));

            // A zero pointer means the native allocation failed, so callers get either a non-zero
            // pointer or an OutOfMemoryException.
            if (memPointer == IntPtr.Zero)
            {
                throw new OutOfMemoryException();
            }

            return memPointer;
        }

        public static void ZeroMemory(IntPtr buffer, int length)
        {
            // IntPtr.Size is 8 in a 64-bit process and 4 in a 32-bit one.
            if (IntPtr.Size == 8)
            {
                PInvokeMethods64.Unmanaged_ZeroMemory(buffer, length);
            }
            else
            {
                PInvokeMethods32.Unmanaged_ZeroMemory(buffer, length);
            }
        }
    }
}
