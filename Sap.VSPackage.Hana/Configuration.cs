/*
 * Lists the names of ODBC data sources whose driver value contains HDBODBC. It reads the
 * local-machine key first and the current-user key second. The public method chooses how each key
 * is opened, through RegKeyUtil64 when IsWin64 is true. The private overload filters each key's
 * entries and merges them into one shared list, so a name found under both keys appears once, in
 * the position the machine key gave it.
 */
using System;
using System.Collections;
using Microsoft.Win32;

namespace Sap.VSPackage.Hana
{
	public class Configuration
	{
		public static ArrayList GetODBCDataSources()
		{
			ArrayList dataSources = new ArrayList();
			string relPath = @"Software\ODBC\ODBC.INI\ODBC Data Sources";
			if (RegKeyUtil64.IsWin64())
			{
				RegistryKey regKey;
				regKey = RegKeyUtil64.RegKeyOpenEx64(RegKeyUtil64.HKEY_LOCAL_MACHINE, relPath, false);
				GetODBCDataSources(dataSources, regKey);
				regKey = RegKeyUtil64.RegKeyOpenEx64(RegKeyUtil64.HKEY_CURRENT_USER, relPath, false);
				GetODBCDataSources(dataSources, regKey);
			}
			else
			{
				GetODBCDataSources(dataSources, Registry.LocalMachine.OpenSubKey(relPath));
				GetODBCDataSources(dataSources, Registry.CurrentUser.OpenSubKey(relPath));
			}
			return dataSources;
		}

		/// <summary>
		/// A null list or key adds nothing, so a missing registry key is simply skipped. Values
		/// that are not strings are ignored. The match uses the trimmed, uppercased value, so
		/// "hdbodbc" also matches.
		/// </summary>
		private static void GetODBCDataSources(ArrayList dataSources, RegistryKey regKey)
		{
			if (dataSources != null && regKey != null)
			{
				string[] dsNames = regKey.GetValueNames();
				object val;
				string driver;
				foreach (string dsName in dsNames)
				{
					val = regKey.GetValue(dsName);
					if (val != null && val is string)
					{
						driver = val.ToString().Trim().ToUpper();
						if (driver.IndexOf("HDBODBC") >= 0)
						{
							bool isFound = false;
							// Case-insensitive linear search: a user entry "Hana1" is dropped when
							// "HANA1" already came from the machine key.
							foreach (string name in dataSources)
							{
								if (string.Compare(name, dsName, true) == 0)
								{
									isFound = true;
									break;
								}
							}
							if (!isFound)
							{
								dataSources.Add(dsName);
							}
						}
					}
				}
			}
		}
	}
}
