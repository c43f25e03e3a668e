/*
 * Keeps a process-wide table of trace option names and values and hands it to the native client
 * library. SetTraceOption and RemoveTraceOption edit the table. Enable copies it into an unmanaged
 * array of name/value pairs for SQLDBC_SetTraceOptions. Disable sends a count of -1 with a null
 * pointer.
 */
using System;
using System.Collections;

namespace Sap.Data.Hana
{
	public static class HanaSqlTrace
	{
		/// <summary>
		/// Keyed by the trimmed, upper-cased option name, so " level " and "LEVEL" overwrite the
		/// same entry; one table is shared by every caller in the process.
		/// </summary>
		private static Hashtable _traceOptions = new Hashtable();

		public static unsafe void Enable()
		{
			// An empty table is rejected rather than sent.
			if (_traceOptions.Count <= 0)
			{
				throw new InvalidOperationException();
			}
			object instance = HanaUnmanagedDll.Instance;
			int num = 0;
			// One HanaConnectionProperty slot per entry; three options take 3 × SizeOf bytes.
			// Slots are filled in Hashtable enumeration order, which is not fixed.
			HanaConnectionProperty* ptr = (HanaConnectionProperty*)(void*)HanaUnmanagedMemory.Alloc(_traceOptions.Count * System.Runtime.InteropServices.Marshal.SizeOf(typeof(HanaConnectionProperty)));
			foreach (DictionaryEntry traceOption in _traceOptions)
			{
				ptr[num].Name = HanaUtility.GetUnmanagedString(((string)traceOption.Key).ToUpper());
				ptr[num].Value = HanaUtility.GetUnmanagedString((string)traceOption.Value);
				num++;
			}
			// IntPtr.Size picks the import set for the process bitness: 8 selects the 64-bit
			// methods, anything else the 32-bit ones.
			if (IntPtr.Size != 8)
			{
				PInvokeMethods32.SQLDBC_SetTraceOptions(_traceOptions.Count, new IntPtr(ptr));
			}
			else
			{
				PInvokeMethods64.SQLDBC_SetTraceOptions(_traceOptions.Count, new IntPtr(ptr));
			}
			// The strings are freed before the array that holds their pointers, since the loop
			// reads them from it.
			for (int i = 0; i < _traceOptions.Count; i++)
			{
				HanaUnmanagedMemory.Free(ptr[i].Name);
				HanaUnmanagedMemory.Free(ptr[i].Value);
			}
			HanaUnmanagedMemory.Free((IntPtr)(void*)ptr);
		}

		public static void Disable()
		{
			object instance = HanaUnmanagedDll.Instance;
			if (IntPtr.Size == 8)
			{
				// A count of -1 with a null pointer is what Disable sends in place of an option
				// array.
				PInvokeMethods64.SQLDBC_SetTraceOptions(-1, IntPtr.Zero);
			}
			else
			{
				PInvokeMethods32.SQLDBC_SetTraceOptions(-1, IntPtr.Zero);
			}
		}

		public static void SetTraceOption(string option, string value)
		{
			HanaUtility.CheckStringArgument(option, "option");
			HanaUtility.CheckStringArgument(value, "value");
			// Values are trimmed but keep their case.
			_traceOptions[option.Trim().ToUpper()] = value.Trim();
		}

		public static void RemoveTraceOption(string option)
		{
			HanaUtility.CheckStringArgument(option, "option");
			_traceOptions.Remove(option.Trim().ToUpper());
		}

		/// <summary>
		/// Returns the live table, not a copy, so edits made through it reach the next Enable.
		/// </summary>
		public static Hashtable GetTraceOptions()
		{
			return _traceOptions;
		}
	}
}
