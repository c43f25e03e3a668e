/*
 * Turns a status returned by a native call into a managed exception. IsException decides whether a
 * status is an error id, and CheckException builds the exception, traces it and throws it.
 * CreateInstance asks the driver for the number of errors. It then copies each error's native
 * code, SQL state and UTF-8 message into managed strings before the native object is freed. The
 * exception's message is taken from the first error.
 */
using System;
using System.Data.Common;
using System.Text;

namespace Sap.Data.Hana
{
    /// <summary>
    /// An error reported by the server or the native driver. Native calls return 0 on success
    /// and otherwise the id of an exception object that holds the errors; CreateInstance reads
    /// them and releases the object.
    /// </summary>
    public sealed class HanaException : DbException
    {
        /// <summary>
        /// The message-only constructor keeps this empty collection, so NativeError is 0 for such
        /// exceptions.
        /// </summary>
        private readonly HanaErrorCollection _errors = new HanaErrorCollection();

        internal HanaException(string message) : base(message)
        {
        }

        private HanaException(string message, HanaErrorCollection errors) : base(message)
        {
            _errors = errors;
        }

        public HanaErrorCollection Errors
        {
            get { return _errors; }
        }

        /// <summary>
        /// The native error code of the first error, or 0 when there is none.
        /// </summary>
        public int NativeError
        {
            get { return _errors.Count > 0 ? _errors[0].NativeError : 0; }
        }

        internal static bool IsException(int idEx)
        {
            // Only a positive status is an error id; zero and negative values both count as no
            // error.
            return idEx > 0;
        }

        internal static void CheckException(int idEx)
        {
            if (IsException(idEx))
            {
                HanaException ex = CreateInstance(idEx);
                HanaTrace.Exception(ex);
                throw ex;
            }
        }

        internal static void FreeException(int idEx)
        {
            // Non-positive ids are ignored, so any status can be passed in.
            if (IsException(idEx))
            {
                if (IntPtr.Size == 8)
                {
                    PInvokeMethods64.HanaException_Fini(idEx);
                }
                else
                {
                    PInvokeMethods32.HanaException_Fini(idEx);
                }
            }
        }

        internal static unsafe HanaException CreateInstance(int idEx)
        {
            HanaErrorCollection errors = new HanaErrorCollection();
            int count = 0;
            if (IntPtr.Size == 8)
            {
                PInvokeMethods64.HanaException_GetErrorCount(idEx, ref count);
            }
            else
            {
                PInvokeMethods32.HanaException_GetErrorCount(idEx, ref count);
            }

            // The 16-byte SQL state buffer is never regrown. The 1024-byte message buffer is
            // shared across errors, so once it grows, later errors reuse the larger size.
            byte[] sqlState = new byte[16];
            byte[] message = new byte[1024];
            for (int i = 0; i < count; i++)
            {
                int nativeError = 0;
                int lenSqlState = 0;
                int lenMessage = 0;
                for (int attempt = 0; attempt < 2; attempt++)
                {
                    fixed (byte* pSqlState = sqlState)
                    fixed (byte* pMessage = message)
                    {
                        if (IntPtr.Size == 8)
                        {
                            PInvokeMethods64.HanaException_GetErrorInfo(idEx, i, ref nativeError,
                                pSqlState, sqlState.Length, ref lenSqlState, pMessage, message.Length, ref lenMessage);
                        }
                        else
                        {
                            PInvokeMethods32.HanaException_GetErrorInfo(idEx, i, ref nativeError,
                                pSqlState, sqlState.Length, ref lenSqlState, pMessage, message.Length, ref lenMessage);
                        }
                    }
                    // The length reports the whole text, so a message that did not fit is read
                    // once more into a buffer of its size.
                    if (lenMessage < message.Length)
                    {
                        break;
                    }
                    // For example, a reported lenMessage of 1500 gives a 1501-byte buffer, and the
                    // second read ends the loop. If the text still does not fit after two
                    // attempts, Math.Min truncates it.
                    message = new byte[lenMessage + 1];
                }
                errors.Add(new HanaError(nativeError,
                    Encoding.UTF8.GetString(message, 0, Math.Min(lenMessage, message.Length)),
                    Encoding.UTF8.GetString(sqlState, 0, Math.Min(lenSqlState, sqlState.Length))));
            }
            FreeException(idEx);

            // With no errors reported, the message is empty and Errors.Count is 0.
            return new HanaException(errors.Count > 0 ? errors[0].Message : string.Empty, errors);
        }
    }
}
