using System.Data;
using System.Data.Common;

namespace Sap.Data.Hana
{
    /// <summary>
    /// Arguments of HanaDataAdapter.RowUpdating; a handler may replace the command that updates
    /// the row.
    /// </summary>
    public sealed class HanaRowUpdatingEventArgs : RowUpdatingEventArgs
    {
        public HanaRowUpdatingEventArgs(DataRow row, IDbCommand command, StatementType statementType, DataTableMapping tableMapping)
            : base(row, command, statementType, tableMapping)
        {
        }

        public new HanaCommand Command
        {
            get { return (HanaCommand)base.Command; }
            set { base.Command = value; }
        }
    }
}
