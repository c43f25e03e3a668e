using System;

namespace Sap.Data.Hana
{
    /// <summary>
    /// Every native call picks the 64- or 32-bit entry point from IntPtr.Size, so each one must be
    /// declared in both PInvokeMethods64 and PInvokeMethods32.
    /// </summary>
    internal class HanaUnmanagedMemory
    {
        // LMEM_ZEROINIT: Initializes memory contents to zero.
        private const int LMEM_ZEROINIT = 0x0040;
        // HEAP_ZERO_MEMORY: Each allocated page is initialized to zero. 
        private const int HEAP_ZERO_MEMORY = 0x00000008;

        /// <summary>
        /// Allocates a memory block of size bytes.
        /// </summary>
        /// <param name="size">
        /// [in] Size, in bytes, of the memory block to allocate.
        /// </param>
        /// <returns>
        /// The return value is the block of memory allocated.
        /// An OutOfMemoryException is thrown if no memory was allocated.
        /// </returns>
        public static IntPtr Alloc(int size)
        {
            IntPtr hAddrPointer = IntPtr.Zero;
            IntPtr hAllocedMemory;

            if (IntPtr.Size == 8)
            {
                hAllocedMemory = PInvokeMethods64.Unmanaged_AllocMemory(size, ref hAddrPointer);
            }
            else
            {
                hAllocedMemory = PInvokeMethods32.Unmanaged_AllocMemory(size, ref hAddrPointer);
            }

            // Success is judged by the out parameter, not by the return value, which is never
            // used; a zero address means nothing was allocated.
            if (hAddrPointer == IntPtr.Zero)
            {
                throw new OutOfMemoryException();
            }
            return hAddrPointer;
        }

        /// <summary>
        /// Frees the specified memory block.
        /// </summary>
        /// <param name="buffer">
        /// [in] Pointer to the memory block to free.
        /// </param>
        public static void Free(IntPtr buffer)
        {
            // A zero pointer is skipped, so freeing a buffer that was never allocated does
            // nothing.
            if (buffer != IntPtr.Zero)
            {
                if (IntPtr.Size == 8)
                {
                    PInvokeMethods64.Unmanaged_FreeMemory(buffer);
                }
                else
                {
                    PInvokeMethods32.Unmanaged_FreeMemory(buffer);
                }
            }
        }

        /// <summary>
        /// Fills the memory block with zeros.
        /// </summary>
        /// <param name="buffer">
        /// [in] Pointer to the memory block.
        /// </param>
        /// <param name="length">
        /// [in] Length, in bytes, of the memory block.
        /// </param>
        public static void ZeroMemory(IntPtr buffer, int length)
        {
            // No null or length check is made here; the caller must pass a live block at least
            // length bytes long.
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
