using System;
using System.Text;

namespace Sap.Data.Hana
{
    /// <summary>
    /// Helpers shared by the provider's classes: argument checks, identifier quoting, and the UTF-8
    /// strings exchanged with the native driver.
    /// </summary>
    internal static class HanaUtility
    {
        internal static void CheckStringArgument(string value, string paramName)
        {
            if (value == null)
            {
                throw new ArgumentNullException(paramName);
            }
            if (value.Trim().Length == 0)
            {
                throw new ArgumentException(paramName);
            }
        }

        /// <summary>
        /// Doubles every quote character, so the value can stand inside quotes of that kind.
        /// </summary>
        internal static string EscapeQuotationMarks(char quote, string value)
        {
            return value.Replace(quote.ToString(), new string(quote, 2));
        }

        /// <summary>
        /// Native ids start at 1; 0 means no object.
        /// </summary>
        internal static bool IsValidId(int id)
        {
            return id > 0;
        }

        internal static bool IsQuoted(string name)
        {
            return name.Length > 1 && name[0] == '"' && name[name.Length - 1] == '"';
        }

        internal static string QuoteName(string name)
        {
            return "\"" + EscapeQuotationMarks('"', name) + "\"";
        }

        /// <summary>
        /// Strips the braces around a value written as {value} in a connection string.
        /// </summary>
        internal static string RemoveBraces(string value)
        {
            if (value != null && value.Length > 1 && value[0] == '{' && value[value.Length - 1] == '}')
            {
                return value.Substring(1, value.Length - 2);
            }
            return value;
        }

        /// <summary>
        /// A zero-terminated UTF-8 copy of the string in native memory; the caller frees it with
        /// HanaUnmanagedMemory.Free.
        /// </summary>
        internal static unsafe IntPtr GetUnmanagedString(string value)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(value ?? string.Empty);
            IntPtr ptr = HanaUnmanagedMemory.Alloc(bytes.Length + 1);
            System.Runtime.InteropServices.Marshal.Copy(bytes, 0, ptr, bytes.Length);
            ((byte*)ptr)[bytes.Length] = 0;
            return ptr;
        }

        internal static unsafe string GetStringFromUtf8(byte* zeroTerminated)
        {
            int length = 0;
            while (zeroTerminated[length] != 0)
            {
                length++;
            }
            return Encoding.UTF8.GetString(zeroTerminated, length);
        }

        internal static unsafe string GetStringFromUtf8(HanaDataItem item)
        {
            if (item.Length <= 0)
            {
                return string.Empty;
            }
            return Encoding.UTF8.GetString((byte*)item.Value, item.Length);
        }
    }
}
