using System.Data;
using System.Data.Common;

namespace Sap.Data.Hana
{
    /// <summary>
    /// Arguments of HanaDataAdapter.RowUpdated. The adapter records the rows the command changed,
    /// as the base class's RecordsAffected cannot be set.
    /// </summary>
    public sealed class HanaRowUpdatedEventArgs : RowUpdatedEventArgs
    {
        internal int _recordsAffected;

        public HanaRowUpdatedEventArgs(DataRow row, IDbCommand command, StatementType statementType, DataTableMapping tableMapping)
            : base(row, command, statementType, tableMapping)
        {
        }

        public new HanaCommand Command
        {
            get { return (HanaCommand)base.Command; }
        }

        public new int RecordsAffected
        {
            get { return _recordsAffected; }
        }
    }
}
