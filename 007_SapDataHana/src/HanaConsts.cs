/*
 * Shared constants with no behaviour of their own: names of the unmanaged library and of its
 * environment variables, registry keys and install folders, identifier sentinels, type sizes, and
 * tag pairs that wrap batch, insert-return and EF Core SQL fragments.
 */
using System;
using Microsoft.Win32;

namespace Sap.Data.Hana
{
    internal static class HanaConsts
    {
        public const string ProviderName = "SAP HANA Data Provider for Microsoft ADO.NET";
        public const string UnmanagedDLLEnvVar = "HDBADONET";
        public const string UnmanagedDLLSkipVersion = "HDBADONET_NOVERSION";
        public const string UnmanagedDll = "libadonetHDB.dll";
        public const string UnmanagedDll32 = "libadonetHDB32.dll";
        public const string regOverrideVersionCheckKey = @"SOFTWARE\SAP\ADO.NET Driver for SAP HANA";
        public const string regOverrideVersionCheckValue = "CheckDllVersion";

        public const string regODBC64Key = @"SOFTWARE\ODBC\ODBCINST.INI\HDBODBC";
        public const string regODBC32on64Key = @"SOFTWARE\Wow6432Node\ODBC\ODBCINST.INI\HDBODBC32";
        public const string regODBC32Key = @"SOFTWARE\ODBC\ODBCINST.INI\HDBODBC32";
        public const string pathProgramFiles = @"C:\Program Files";
        public const string pathProgramFiles32on64 = @"C:\Program Files (x86)";
        /// <summary>
        /// Both suffixes begin with a backslash, so they append directly to a base folder:
        /// pathProgramFiles + pathHanaClient gives C:\Program Files\SAP\hdbclient\ado.net.
        /// </summary>
        public const string pathHanaAdoNet = @"\ado.net";
        public const string pathHanaClient = @"\SAP\hdbclient\ado.net";

        /// <summary>
        /// The three sentinels are ordered -1, 0, 1, so an identifier below FIRST_ID is either
        /// invalid or null.
        /// </summary>
        public const int INVALID_ID = -1;
        public const int NULL_ID = 0;
        public const int FIRST_ID = 1;

        public const short ScaleOfDateOrTime = 6;
        public const int SizeOfBlob = Int32.MaxValue;

        public const String BatchCommandBegin = "<BATCH_COMMAND_BEGIN>";
        public const String BatchCommandEnd = "<BATCH_COMMAND_END>";
        public const String BatchCommandSeparator = ";";
        public const String InsertReturnSqlBegin = "<INSERT_RETURN_SQL_BEGIN>";
        public const String InsertReturnSqlEnd = "<INSERT_RETURN_SQL_END>";
        /// <summary>
        /// Ends with AS and a space, so an alias goes between this and InsertReturnSqlFrom: alias
        /// ID yields SELECT CAST(CURRENT_IDENTITY_VALUE() AS BIGINT) AS ID FROM DUMMY.
        /// </summary>
        public const String InsertReturnSqlSelect = "SELECT CAST(CURRENT_IDENTITY_VALUE() AS BIGINT) AS ";
        public const String InsertReturnSqlFrom = " FROM DUMMY";
        public const String EFCoreReturnSqlBegin = "<EFCORE_RETURN_SQL_BEGIN>";
        public const String EFCoreReturnSqlEnd = "<EFCORE_RETURN_SQL_END>";
        public const String EFCoreSelectAffectedCountSql = "SELECT ::ROWCOUNT FROM DUMMY";
    }
}
