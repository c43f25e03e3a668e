using System;
using System.Text;
using Sap.MobiLink.Script;

namespace Sap.MobiLink
{
	/// <summary>
	/// One table of a download, read from the server's table data.
	/// </summary>
	public class MLDownloadTableData : DownloadTableData
	{
		private MLDownloadData _owner;
		private int _table_index;
		private string _name;

		public MLDownloadTableData(MLDownloadData owner, int table_index)
		{
			_owner = owner;
			_table_index = table_index;
			int length = 0;
			MLTypeUtils.native_GetTableNameLen(table_index, owner._native_table_data, ref length);
			StringBuilder name = new StringBuilder(length + 1);
			MLTypeUtils.native_GetTableName(table_index, owner._native_table_data, name);
			_name = name.ToString();
		}

		public override string GetName()
		{
			return _name;
		}

		/// <summary>
		/// Drops the table data at the end of a synchronization.
		/// </summary>
		public void ResetData()
		{
			_owner = null;
			_table_index = -1;
		}
	}
}
