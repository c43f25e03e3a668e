/*
 * Adapts DbCommandBuilder to HANA SQL: identifiers in double quotes with embedded quotes doubled,
 * "?" placeholders, parameter names p0, p1 and so on, and each parameter's HanaDbType taken from
 * its schema row. The base class calls SetRowUpdatingHandler when DataAdapter changes, so the
 * builder hooks RowUpdating on the new adapter and unhooks it from the old one. DeriveParameters
 * does not use the adapter: it splits the command text with ParseProcedureName, queries the
 * ProcedureParameters schema collection and rebuilds the command's parameters from its rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Text;

namespace Sap.Data.Hana
{
    /// <summary>
    /// Generates the INSERT, UPDATE and DELETE commands of a HanaDataAdapter from its
    /// SelectCommand, and reads the parameters of stored procedures from the catalogue.
    /// Identifiers are quoted with double quotes; parameters are positional markers.
    /// </summary>
    public sealed class HanaCommandBuilder : DbCommandBuilder
    {
        public HanaCommandBuilder()
        {
            QuotePrefix = "\"";
            QuoteSuffix = "\"";
        }

        public HanaCommandBuilder(HanaDataAdapter adapter) : this()
        {
            DataAdapter = adapter;
        }

        /// <summary>
        /// The adapter whose commands are generated; the adapter falls back on this builder for
        /// a command it was not given (SetRowUpdatingHandler links the two, however the adapter
        /// is set).
        /// </summary>
        public new HanaDataAdapter DataAdapter
        {
            get { return (HanaDataAdapter)base.DataAdapter; }
            set { base.DataAdapter = value; }
        }

        public new HanaCommand GetInsertCommand()
        {
            return (HanaCommand)base.GetInsertCommand();
        }

        public new HanaCommand GetUpdateCommand()
        {
            return (HanaCommand)base.GetUpdateCommand();
        }

        public new HanaCommand GetDeleteCommand()
        {
            return (HanaCommand)base.GetDeleteCommand();
        }

        public override string QuoteIdentifier(string unquotedIdentifier)
        {
            // Example: a"b becomes "a""b"; doubling the quote lets UnquoteIdentifier restore the
            // exact name.
            return QuotePrefix + unquotedIdentifier.Replace(QuoteSuffix, QuoteSuffix + QuoteSuffix) + QuoteSuffix;
        }

        public override string UnquoteIdentifier(string quotedIdentifier)
        {
            // Length > 1 keeps a lone quote from counting as both prefix and suffix. Example:
            // "a""b" becomes a"b, and text not wrapped in quotes comes back unchanged.
            if (quotedIdentifier.Length > 1 && quotedIdentifier.StartsWith(QuotePrefix, StringComparison.Ordinal) &&
                quotedIdentifier.EndsWith(QuoteSuffix, StringComparison.Ordinal))
            {
                return quotedIdentifier.Substring(1, quotedIdentifier.Length - 2).Replace(QuoteSuffix + QuoteSuffix, QuoteSuffix);
            }
            return quotedIdentifier;
        }

        /// <summary>
        /// ProviderType in the reader's schema table holds the column's HanaDbType as an int, so
        /// the cast restores the type. It does not depend on statementType or whereClause.
        /// </summary>
        protected override void ApplyParameterInfo(DbParameter parameter, DataRow row, StatementType statementType, bool whereClause)
        {
            ((HanaParameter)parameter).HanaDbType = (HanaDbType)row[SchemaTableColumn.ProviderType];
        }

        protected override string GetParameterName(int parameterOrdinal)
        {
            // The invariant culture keeps the ordinal in plain digits, e.g. ordinal 3 gives p3.
            return "p" + parameterOrdinal.ToString(CultureInfo.InvariantCulture);
        }

        protected override string GetParameterName(string parameterName)
        {
            return parameterName;
        }

        protected override string GetParameterPlaceholder(int parameterOrdinal)
        {
            // Every marker is positional, so values bind in parameter order rather than by name.
            return "?";
        }

        protected override void SetRowUpdatingHandler(DbDataAdapter adapter)
        {
            HanaDataAdapter hanaAdapter = (HanaDataAdapter)adapter;
            // For the outgoing adapter, the base class calls this while that adapter is still
            // DataAdapter; for the incoming one, before it is stored. Equality therefore tells
            // detaching from attaching.
            if (adapter == base.DataAdapter)
            {
                hanaAdapter.RowUpdating -= HanaRowUpdatingHandler;
                // The link is cleared only if it still points here, so a builder attached to the
                // adapter since then keeps its link.
                if (hanaAdapter.CommandBuilder == this)
                {
                    hanaAdapter.CommandBuilder = null;
                }
            }
            else
            {
                hanaAdapter.RowUpdating += HanaRowUpdatingHandler;
                hanaAdapter.CommandBuilder = this;
            }
        }

        private void HanaRowUpdatingHandler(object sender, HanaRowUpdatingEventArgs e)
        {
            // Bridges the adapter's typed RowUpdating event to the base handler, which supplies
            // generated commands the adapter lacks.
            RowUpdatingHandler(e);
        }

        /// <summary>
        /// Fills the command's parameters with those of its stored procedure, in their order in
        /// the catalogue.
        /// </summary>
        public static void DeriveParameters(HanaCommand command)
        {
            if (command == null)
            {
                throw new ArgumentNullException("command");
            }
            string schema;
            string procedure;
            // Example: "S"."P" gives schema S and procedure P; a bare name gives an empty schema.
            ParseProcedureName(command.CommandText, out schema, out procedure);
            DataTable parms = command.Connection.GetSchema("ProcedureParameters", new string[] { schema, procedure });

            DataRow[] rows = parms.Select();
            // POSITION is compared as a number, so position 10 sorts after 2 instead of before it
            // as text would.
            Array.Sort(rows, (a, b) => ToInt32(a["POSITION"]).CompareTo(ToInt32(b["POSITION"])));
            // Existing parameters are replaced rather than appended to.
            command.Parameters.Clear();
            foreach (DataRow row in rows)
            {
                HanaParameter parm = new HanaParameter();
                parm.ParameterName = row["PARAMETER_NAME"].ToString();
                parm.HanaDbType = HanaDataConvert.GetHanaDbType(row["DATA_TYPE_NAME"].ToString());
                parm.Size = ToInt32(row["LENGTH"]);
                // The cast keeps only the low byte of SCALE.
                parm.Scale = (byte)ToInt32(row["SCALE"]);
                parm.IsNullable = "TRUE".Equals(row["IS_NULLABLE"].ToString(), StringComparison.OrdinalIgnoreCase);
                // The type is upper-cased first; anything other than OUT, INOUT or RETURN, IN
                // included, becomes Input.
                switch (row["PARAMETER_TYPE"].ToString().ToUpperInvariant())
                {
                    case "OUT":
                        parm.Direction = ParameterDirection.Output;
                        break;
                    case "INOUT":
                        parm.Direction = ParameterDirection.InputOutput;
                        break;
                    case "RETURN":
                        parm.Direction = ParameterDirection.ReturnValue;
                        break;
                    default:
                        parm.Direction = ParameterDirection.Input;
                        break;
                }
                command.Parameters.Add(parm);
            }
        }

        private static int ToInt32(object value)
        {
            int result;
            // Parsing the text form accepts a number or numeric string. DBNull, empty or
            // non-integer text such as "1.5" gives 0.
            return int.TryParse(value.ToString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : 0;
        }

        /// <summary>
        /// Splits "schema.name" into its two parts, each without its quotes; the schema is empty
        /// when the name has none. A dot inside quotes belongs to the name.
        /// </summary>
        internal static void ParseProcedureName(string name, out string schemaOrDatabase, out string objectName)
        {
            List<string> parts = new List<string>();
            StringBuilder part = new StringBuilder();
            bool quoted = false;
            for (int i = 0; i < name.Length; i++)
            {
                char c = name[i];
                if (c == '"')
                {
                    // Inside quotes, a doubled quote stands for one literal quote. Example:
                    // "a"".b".c yields the parts a".b and c.
                    if (quoted && i + 1 < name.Length && name[i + 1] == '"')
                    {
                        part.Append(c);
                        i++;
                    }
                    else
                    {
                        quoted = !quoted;
                    }
                }
                else if (c == '.' && !quoted)
                {
                    parts.Add(part.ToString());
                    part.Length = 0;
                }
                else
                {
                    part.Append(c);
                }
            }
            // The last part is added even when it is empty, so "s." gives schema s and an empty
            // name.
            parts.Add(part.ToString());
            // With three or more parts only the last two count: a.b.c gives schema b and name c.
            // Trim removes spaces at a part's ends, whether they were quoted or not.
            objectName = parts[parts.Count - 1].Trim();
            schemaOrDatabase = parts.Count > 1 ? parts[parts.Count - 2].Trim() : string.Empty;
        }
    }
}
