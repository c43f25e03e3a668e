using System;
using Microsoft.VisualStudio.Data;
using System.Windows.Forms;
using System.Data;
using System.Data.Common;

namespace Sap.VSPackage.Hana
{
    /// <summary>
    /// Adds the DDEX browse-data command to the data explorer and passes every other command to the
    /// base handler.
    /// </summary>
    internal class DDEXDataViewCommandHandler : DataViewCommandHandler
    {
        /// <summary>
        /// The command group is matched on this GUID before the command id is checked.
        /// </summary>
        public static readonly Guid guidDataCmdSet = new Guid("501822E1-B5AF-11d0-B4DC-00A0C91506EF");

        private const int cmdidDDEXBrowseData = 0x2FE0;

        /// <summary>
        /// The browse-data command is always shown and enabled whatever the selection.
        /// </summary>
        public override OleCommandStatus GetCommandStatus(int[] itemIds, OleCommand command, OleCommandTextType textType, OleCommandStatus status)
        {
            if (command.GroupGuid == guidDataCmdSet)
            {
                switch (command.CommandId)
                {
                    case cmdidDDEXBrowseData: // Command ID
                        status.Supported = true;
                        status.Visible = true;
                        status.Enabled = true;
                        break;
                    default:
                        base.GetCommandStatus(itemIds, command, textType, status);
                        break;
                }
            }
            else
            {
                base.GetCommandStatus(itemIds, command, textType, status);
            }
            return status;
        }

        /// <summary>
        /// The browse-data command returns null; other commands return the base handler's result.
        /// </summary>
        public override object ExecuteCommand(int itemId, OleCommand command, OleCommandExecutionOption executionOption, object arguments)
        {
            object result = null;
            if (command.GroupGuid == guidDataCmdSet)
            {
                switch (command.CommandId)
                {
                    case cmdidDDEXBrowseData: // Command ID
                        BrowseData();
                        break;
                    default:
                        result = base.ExecuteCommand(itemId, command, executionOption, arguments);
                        break;
                }
            }
            else
            {
                result = base.ExecuteCommand(itemId, command, executionOption, arguments);
            }
            return result;
        }

        /// <summary>
        /// Shows the rows of the selected table or view in a window, read on the connection behind
        /// the selection; items[0] assumes at least one item is selected.
        /// </summary>
        private void BrowseData()
        {
            // Get the selected items in the Data Explorer
            int[] items = DataViewHierarchyAccessor.GetSelectedItems();

            // Get the identifier of the first selected item
            object[] objId = DataViewHierarchyAccessor.GetObjectIdentifier(items[0]);
            string name = new HanaDataObjectIdentifierConverter(DataViewHierarchyAccessor.Connection).ConvertToString(HanaDataObjectTypes.Table, objId);

            // Using the DataViewHierarchyAccessor, we can get the connection object
            DbConnection cn = DataViewHierarchyAccessor.Connection.GetLockedProviderObject() as DbConnection;
            string connectionString = cn.ConnectionString;
            // The rows are read on this connection itself: the string an open connection gives back
            // holds no password.
            DataTable rows = new DataTable(name);
            try
            {
                if (cn.State != ConnectionState.Open)
                {
                    cn.Open();
                }
                DbCommand select = cn.CreateCommand();
                select.CommandText = "SELECT * FROM " + name;
                using (DbDataReader reader = select.ExecuteReader())
                {
                    rows.Load(reader);
                }
            }
            finally
            {
                // The provider object is unlocked once its rows have been read.
                DataViewHierarchyAccessor.Connection.UnlockProviderObject();
            }

            Form window = new Form { Text = name, Width = 600, Height = 400 };
            window.Controls.Add(new DataGridView { Dock = DockStyle.Fill, DataSource = rows, ReadOnly = true });
            window.Show();
        }
    }
}
