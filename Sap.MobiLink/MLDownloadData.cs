/*
 * Builds one MLDownloadTableData per native table, each given this object and its index. All
 * public methods lock on _call_lock_obj. ResetData resets every table, then clears the pointer,
 * count and array, so lookups afterwards return null.
 */
using System;
using Sap.MobiLink.Script;

namespace Sap.MobiLink
{
	public class MLDownloadData : DownloadData
	{
		private MLDownloadTableData[] _table_data_array;
		public object _call_lock_obj;
		public IntPtr _native_table_data;
		public int _num_tables;

		public MLDownloadData(int num_tables, IntPtr native_table_data)
		{
			_native_table_data = native_table_data;
			_num_tables = num_tables;

			_table_data_array = new MLDownloadTableData[_num_tables];
			_call_lock_obj = new object();

			// If a table cannot be created, the error is printed and construction still completes;
			// the slots from the failing index on stay null.
			try
			{
				for (int i = 0; i < _num_tables; ++i)
				{
					_table_data_array[i] = new MLDownloadTableData(this, i);
				}
			}
			catch (System.Exception ex)
			{
				MLPrintStreamWriter.DNetPrintError(0, "failed to allocate download data");
				System.Console.Error.Write(ex.ToString());
			}
		}

		public void ResetData()
		{
			lock (_call_lock_obj)
			{
				for (int i = 0; i < _num_tables; ++i)
				{
					_table_data_array[i].ResetData();
				}
				// With the count set to zero, a later GetDownloadTableByName skips its loop and
				// returns null.
				_native_table_data = IntPtr.Zero;
				_num_tables = 0;
				_table_data_array = null;
			}
		}

		public override DownloadTableData[] GetDownloadTables()
		{
			lock (_call_lock_obj)
			{
				return _table_data_array;
			}
		}

		public override DownloadTableData GetDownloadTableByName(string table_name)
		{
			lock (_call_lock_obj)
			{
				for (int i = 0; i < _num_tables; ++i)
				{
					// string.Equals is an exact, case-sensitive ordinal comparison, and the first
					// matching table is returned.
					if (_table_data_array[i].GetName().Equals(table_name))
						return _table_data_array[i];
				}
			}
			return null;
		}
	}
}
