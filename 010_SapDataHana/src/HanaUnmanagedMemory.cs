/*
 * Allocates, frees and zeroes unmanaged memory by sending each call to the 64-bit or 32-bit native
 * methods, chosen by IntPtr.Size at the time of the call.
 */
using System;

namespace Sap.Data.Hana
{
	internal class HanaUnmanagedMemory
	{
		private const int LMEM_ZEROINIT = 0x40;
		private const int HEAP_ZERO_MEMORY = 8;
		
		public static IntPtr Alloc(int size)
		{
			IntPtr ptr = IntPtr.Zero;
			if (IntPtr.Size == 8)
			{
				PInvokeMethods64.Unmanaged_AllocMemory(size, ref ptr);
			}
			else
			{
				PInvokeMethods32.Unmanaged_AllocMemory(size, ref ptr);
			}
			// If the native allocation fails, ptr stays zero, and the caller gets an
			// OutOfMemoryException instead of a null pointer.
			if (ptr == IntPtr.Zero)
			{
				throw new OutOfMemoryException();
			}
			return ptr;
		}
		public static void Free(IntPtr buffer)
		{
			// Passing IntPtr.Zero does nothing.
			if (!(buffer != IntPtr.Zero))
			{
				return;
			}
			if (IntPtr.Size == 8)
			{
				PInvokeMethods64.Unmanaged_FreeMemory(buffer);
				return;
			}
			PInvokeMethods32.Unmanaged_FreeMemory(buffer);
		}
		public static void ZeroMemory(IntPtr buffer, int length)
		{
			if (IntPtr.Size == 8)
			{
				PInvokeMethods64.Unmanaged_ZeroMemory(buffer, length);
				return;
			}
			PInvokeMethods32.Unmanaged_ZeroMemory(buffer, length);
		}
	}
}
