/*
 * Turns resource names into text. The constants here are the names to look up, not the text shown
 * to users. GetString hands a name, together with an assembly, to Resource.GetString.
 */
using System.Reflection;

namespace Sap.VSPackage.Hana
{
	internal class Strings
	{
		public const string Column = "Column";
		public const string Connection = "Connection";
		public const string Parameter = "Parameter";
		public const string Procedure = "Procedure";
		public const string Procedures = "Procedures";
		public const string Table = "Table";
		public const string Tables = "Tables";
		public const string View = "View";
		public const string Views = "Views";
		public const string Opened = "Opened";
		public const string Closed = "Closed";
		public const string DatabaseFiles = "DatabaseFiles";
		public const string UltraLite = "UltraLite";
		public const string ConnSucceeded = "ConnSucceeded";
		public const string EnterConnProps = "EnterConnProps";
		public const string DataSrcFiles = "DataSrcFiles";
		public const string Existing = "Existing";
		public const string New = "New";
		public const string NewConn = "NewConn";
		public const string None = "None";
		public const string TestingConnStr = "TestingConnStr";
		public const string Value = "Value";

		/// <summary>
		/// GetExecutingAssembly is evaluated inside this method, so the assembly passed is always
		/// the one holding this class, even when the caller lives in another assembly.
		/// </summary>
		public static string GetString(string name)
		{
			return Resource.GetString(name, System.Reflection.Assembly.GetExecutingAssembly());
		}
	}
}
