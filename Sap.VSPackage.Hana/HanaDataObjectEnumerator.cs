using System;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;

using Microsoft.VisualStudio.Data;
using Microsoft.VisualStudio.Data.AdoDotNet;

namespace Sap.VSPackage.Hana
{
    /// <summary>
    /// Provides enumeration support for the HANA Data Provider for .NET.
    /// </summary>
    internal class HanaDataObjectEnumerator : AdoDotNetObjectEnumerator
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="HanaDataObjectEnumerator"/> class.
        /// </summary>
        public HanaDataObjectEnumerator()
        {
        }

        /// <summary>
        /// Enumerates the specified objects type using the provided enumeration context.
        /// </summary>
        /// <param name="typeName">The name of the object type being enumerated.</param>
        /// <param name="items">The array of item parameters defined by the <see cref="S:Microsoft.VisualStudio.Data.Services.DataExplorerServices"/> stub.</param>
        /// <param name="restrictions">The array of restrictions defined by the <see cref="S:Microsoft.VisualStudio.Data.Services.DataExplorerServices"/> stub.</param>
        /// <param name="sort">An ordered dictionary of sort arguments defined by the <see cref="S:Microsoft.VisualStudio.Data.Services.DataExplorerServices"/> stub.</param>
        /// <param name="parameters">An optional array of parameters used by the provider to enumerate specific details.</param>
        /// <returns>
        /// Returns a <see cref="DataReader"/> providing object information for
        /// the requested <paramref name="typeName"/>.
        /// </returns>
        public override DataReader EnumerateObjects(string typeName, object[] items, object[] restrictions, string sort, object[] parameters)
        {
            // The provider object stays locked for the whole enumeration and is released in the
            // finally block, so every return path, including exceptions from the queries, hands
            // the lock back. A new exit path must stay inside this try.
            DbConnection connection = Connection.GetLockedProviderObject() as DbConnection;
            try
            {
                // A closed connection is opened here and left open afterwards. Each Enumerate
                // helper below relies on this and does not open the connection itself.
                if (connection.State != ConnectionState.Open)
                {
                    connection.Open();
                }
                // An empty type name stands for the root node. It is checked first so that it
                // never reaches the named types or the base class.
                if (typeName.Equals("", StringComparison.InvariantCultureIgnoreCase))
                {
                    return EnumerateRoot(
                        connection, items, restrictions, sort, parameters);
                }
                else if (typeName.Equals("Catalog", StringComparison.InvariantCultureIgnoreCase))
                {
                    return EnumerateCatalog(
                        connection, items, restrictions, sort, parameters);
                }
                else if (typeName.Equals("Schema", StringComparison.InvariantCultureIgnoreCase))
                {
                    return EnumerateSchema(
                        connection, items, restrictions, sort, parameters);
                }
                else if (typeName.Equals("Table", StringComparison.InvariantCultureIgnoreCase))
                {
                    return EnumerateTable(
                        connection, items, restrictions, sort, parameters);
                }
                else if (typeName.Equals("View", StringComparison.InvariantCultureIgnoreCase))
                {
                    return EnumerateView(
                        connection, items, restrictions, sort, parameters);
                }
                else if (typeName.Equals("TableColumn", StringComparison.InvariantCultureIgnoreCase))
                {
                    return EnumerateTableColumn(
                        connection, items, restrictions, sort, parameters);
                }
                else if (typeName.Equals("ViewColumn", StringComparison.InvariantCultureIgnoreCase))
                {
                    return EnumerateViewColumn(
                        connection, items, restrictions, sort, parameters);
                }
                else if (typeName.Equals("Procedure", StringComparison.InvariantCultureIgnoreCase))
                {
                    return EnumerateProcedure(
                        connection, items, restrictions, sort, parameters);
                }
                else if (typeName.Equals("Function", StringComparison.InvariantCultureIgnoreCase))
                {
                    return EnumerateFunction(
                        connection, items, restrictions, sort, parameters);
                }                
                else if (typeName.Equals("ProcedureParameter", StringComparison.InvariantCultureIgnoreCase))
                {
                    // The false flag skips table-typed parameters, so this node lists only the
                    // scalar parameters of a procedure.
                    return EnumerateProcedureParameter(
                        connection, items, restrictions, sort, parameters,
                        false);
                }                
                else if (typeName.Equals("ProcedureColumn", StringComparison.InvariantCultureIgnoreCase))
                {
                    // The true flag expands each table-typed parameter into the columns of its
                    // table type. Those columns are added to the output as if they were
                    // parameters, alongside the scalar ones.
                    return EnumerateProcedureParameter(
                        connection, items, restrictions, sort, parameters,
                        true);
                }
                else if (typeName.Equals("TableUniqueKey", StringComparison.InvariantCultureIgnoreCase))
                {
                    return EnumerateTableUniqueKey(
                        connection, items, restrictions, sort, parameters);
                }
                else if (typeName.Equals("TableUniqueKeyColumn", StringComparison.InvariantCultureIgnoreCase))
                {
                    return EnumerateTableUniqueKeyColumn(
                        connection, items, restrictions, sort, parameters);
                }
                else if (typeName.Equals("TableForeignKey", StringComparison.InvariantCultureIgnoreCase))
                {
                    return EnumerateTableForeignKey(
                        connection, items, restrictions, sort, parameters);
                }
                else if (typeName.Equals("TableForeignKeyColumn", StringComparison.InvariantCultureIgnoreCase))
                {
                    return EnumerateTableForeignKeyColumn(
                        connection, items, restrictions, sort, parameters);
                }
                // Type names not matched above go to the base enumerator with the arguments
                // unchanged. Names are compared without regard to case, so "table" and "TABLE"
                // both reach EnumerateTable.
                return base.EnumerateObjects(
                    typeName, items, restrictions, sort, parameters);
            }
            finally
            {
                // This pairs with GetLockedProviderObject above. Removing it would leave the
                // provider object locked after the first enumeration.
                Connection.UnlockProviderObject();
            }
        }

        /// <summary>
        /// Gets the catalog name; the catalog is always reported as empty.
        /// </summary>
        /// <param name="restrictions"></param>
        /// <returns></returns>
        private string GetCatalog(object[] restrictions)
        {
            // The catalog is always the empty string, so every "Catalog" output column is empty.
            // This matches the literal '' AS Catalog in the SQL text below.
            return "";
        }

        /// <summary>
        /// Enumerates the database server (root) node.
        /// </summary>
        /// <param name="conn">The <see cref="DbConnection"/> object
        /// used to issue queries to the server.</param>
        /// <param name="items">The array of item parameters defined by the <see cref="S:Microsoft.VisualStudio.Data.Services.DataExplorerServices"/> stub.</param>
        /// <param name="restrictions">The array of restrictions defined by the <see cref="S:Microsoft.VisualStudio.Data.Services.DataExplorerServices"/> stub.</param>
        /// <param name="sort">An ordered dictionary of sort arguments defined by the <see cref="S:Microsoft.VisualStudio.Data.Services.DataExplorerServices"/> stub.</param>
        /// <param name="parameters">An optional array of parameters used by the provider to enumerate specific details.</param>
        /// <returns>
        /// Returns a <see cref="DataReader"/> providing object information for
        /// the requested <paramref name="typeName"/>.
        /// </returns>
        private DataReader EnumerateRoot(
            DbConnection conn, object[] items, object[] restrictions,
            string sort, object[] parameters)
        {
            // The root node is a single row with two columns: the connection's DataSource as
            // Server and its Database. No query is sent to the server.
            DataTable schema = new DataTable();
            schema.Columns.Add("Server", typeof(string));
            schema.Columns.Add("Database", typeof(string));
            
            DataRow row = schema.NewRow();
            row[0] = conn.DataSource;
            row[1] = conn.Database;
            schema.Rows.Add(row);
            
            return new AdoDotNetDataTableReader(schema);
        }

        /// <summary>
        /// Enumerates the catalog objects within the context of a database connection.
        /// </summary>
        /// <param name="conn">The <see cref="DbConnection"/> object
        /// used to issue queries to the server.</param>
        /// <param name="items">The array of item parameters defined by the <see cref="S:Microsoft.VisualStudio.Data.Services.DataExplorerServices"/> stub.</param>
        /// <param name="restrictions">The array of restrictions defined by the <see cref="S:Microsoft.VisualStudio.Data.Services.DataExplorerServices"/> stub.</param>
        /// <param name="sort">An ordered dictionary of sort arguments defined by the <see cref="S:Microsoft.VisualStudio.Data.Services.DataExplorerServices"/> stub.</param>
        /// <param name="parameters">An optional array of parameters used by the provider to enumerate specific details.</param>
        /// <returns>
        /// Returns a <see cref="DataReader"/> providing object information for
        /// the requested <paramref name="typeName"/>.
        /// </returns>
        private DataReader EnumerateCatalog(
            DbConnection conn, object[] items, object[] restrictions,
            string sort, object[] parameters)
        {
            // The catalog node is always exactly one row, whose name comes from GetCatalog.
            DataTable schema = new DataTable();
            schema.Columns.Add("Name", typeof(string));
            
            DataRow row = schema.NewRow();
            row[0] = GetCatalog(restrictions);
            schema.Rows.Add(row);
            
            return new AdoDotNetDataTableReader(schema);
        }

        /// <summary>
        /// Formats the restrictions.
        /// </summary>
        /// <param name="restrictions">The restrictions.</param>
        /// <returns>a string array.</returns>
        protected string[] FormatRestrictions(object[] restrictions)
        {
            // Index 0 of the restrictions is the catalog. It is dropped, and the remaining entries
            // shift down by one, to form the provider's restriction array. For example, { cat,
            // "S1", "T1" } becomes { "S1", "T1" }.
            if (restrictions == null)
            {
                throw new ArgumentNullException("restrictions");
            }
            
            // The result is one entry shorter than the input. A null entry stays null, so it
            // imposes no restriction at that position. An empty input array gives a negative
            // length here and throws.
            string[] emptyRestrictions = new string[restrictions.Length - 1];
            
            for (int i = 1; i < restrictions.Length; i++)
            {
                // Non-null entries are passed on as their ToString() text.
                if (restrictions[i] != null) emptyRestrictions[i - 1] = restrictions[i].ToString();
            }
            return emptyRestrictions;
        }

        /// <summary>
        /// Enumerates the schema objects within a catalog.
        /// </summary>
        /// <param name="conn">The <see cref="DbConnection"/> object
        /// used to issue queries to the server.</param>
        /// <param name="items">The array of item parameters defined by the <see cref="S:Microsoft.VisualStudio.Data.Services.DataExplorerServices"/> stub.</param>
        /// <param name="restrictions">The array of restrictions defined by the <see cref="S:Microsoft.VisualStudio.Data.Services.DataExplorerServices"/> stub.</param>
        /// <param name="sort">An ordered dictionary of sort arguments defined by the <see cref="S:Microsoft.VisualStudio.Data.Services.DataExplorerServices"/> stub.</param>
        /// <param name="parameters">An optional array of parameters used by the provider to enumerate specific details.</param>
        /// <returns>
        /// Returns a <see cref="DataReader"/> providing object information for
        /// the requested <paramref name="typeName"/>.
        /// </returns>
        private DataReader EnumerateSchema(
            DbConnection conn, object[] items, object[] restrictions,
            string sort, object[] parameters)
        {
            // Manual implementation of GetSchemaTables with HANA DBProvider
            string filterSchema = "( HAS_PRIVILEGES = 'TRUE' ) AND SCHEMA_NAME <> 'SYS' AND SCHEMA_NAME <> '_SYS_REPO' ";
            // This filter hides the SYS and _SYS_REPO schemas and schemas without privileges.
            // Restriction 1, when present, narrows the result to one SCHEMA_NAME.
            string whereClause = GenerateWhereClause(filterSchema, restrictions, "SCHEMA_NAME");


            // specify the the columns need to be output
            Type[] columnTypes = new Type[] { typeof(string), typeof(string) };

            // mappedFieldNames, sqlFieldNames and columnTypes are parallel arrays: index i of each
            // describes output column i. They must keep the same length and order. A null in
            // sqlFieldNames marks a column that is filled outside the copy loop.
            string[] mappedFieldNames = new string [] {
                "Catalog",      // catalog column
                "Name"          // sql name column
            };
            string[] sqlFieldNames = new string [] {
                null,           // catalog column - needs special mapping
                "Name"
            };

            DataTable schema = new DataTable();

            using (DbCommand cmd = conn.CreateCommand())
            {
                // The Name alias matches sqlFieldNames[1]. Renaming either one makes the copy loop
                // fail with a missing-column error.
                cmd.CommandText = string.Format(
                    "SELECT SCHEMA_NAME AS Name FROM SCHEMAS WHERE {0} ORDER BY SCHEMA_NAME ", whereClause);

                using (DbDataReader reader = cmd.ExecuteReader())
                {
                    DataTable sqlData = new DataTable();
                    sqlData.Load(reader);

                    // create the Catalog table
                    for (int i = 0; i < columnTypes.Length; ++i)
                    {
                        schema.Columns.Add(mappedFieldNames[i], columnTypes[i]);
                    }

                    String catalog = GetCatalog(restrictions);

                    foreach (DataRow sourceRow in sqlData.Rows)
                    {
                        DataRow schemaRow = schema.NewRow();
                        // Column 0 is set here because its sqlFieldNames entry is null, and the
                        // loop below skips it.
                        schemaRow[0] = catalog;
                        for (int i = 0; i < mappedFieldNames.Length; i++)
                        {
                            if (sqlFieldNames[i] != null) schemaRow[mappedFieldNames[i]] = sourceRow[sqlFieldNames[i]];
                        }
                        schema.Rows.Add(schemaRow);
                    }
                }
            }
            return new AdoDotNetDataTableReader(schema);
        }

        /// <summary>
        /// Enumerates the tables within the specified connection and restrictions.
        /// </summary>
        /// <param name="conn">The <see cref="DbConnection"/> object
        /// used to issue queries to the server.</param>
        /// <param name="items">The array of item parameters defined by the <see cref="S:Microsoft.VisualStudio.Data.Services.DataExplorerServices"/> stub.</param>
        /// <param name="restrictions">The array of restrictions defined by the <see cref="S:Microsoft.VisualStudio.Data.Services.DataExplorerServices"/> stub.</param>
        /// <param name="sort">An ordered dictionary of sort arguments defined by the <see cref="S:Microsoft.VisualStudio.Data.Services.DataExplorerServices"/> stub.</param>
        /// <param name="parameters">An optional array of parameters used by the provider to enumerate specific details.</param>
        /// <returns>
        /// Returns a <see cref="DataReader"/> providing object information for
        /// the requested <paramref name="typeName"/>.
        /// </returns>
        private DataReader EnumerateTable(
            DbConnection conn, object[] items, object[] restrictions,
            string sort, object[] parameters)
        {
            // Manual implementation of GetSchemaTables with HANA DBProvider
            string filterSchema = GetFilterObjectsBySchema();
            // Restriction 1 filters SCHEMA_NAME and restriction 2 filters TABLE_NAME. Further
            // restrictions are ignored because no column name is given for them.
            string whereClause = GenerateWhereClause(filterSchema, restrictions, "SCHEMA_NAME", "TABLE_NAME");


            // specify the the columns need to be output
            Type[] columnTypes = new Type[] { typeof(string), typeof(string), typeof(string) };

            string[] mappedFieldNames = new string [] {
                "Catalog",      // catalog column
                "Schema",       // schema column
                "Name"          // sql name column
            };
            // These source names must match the aliases in the SELECT below: Schema, and the
            // quoted "Table".
            string[] sqlFieldNames = new string [] {
                null,           // catalog column - needs special mapping
                "Schema",       // schema column
                "Table"         // sql name column
            };

            DataTable schema = new DataTable();

            using (DbCommand cmd = conn.CreateCommand())
            {
                // "Table" is quoted because TABLE is a keyword. The quoted alias keeps its case,
                // which is why the copy loop looks it up as "Table".
                cmd.CommandText = string.Format(
                    "SELECT '' AS Catalog, SCHEMA_NAME AS Schema, TABLE_NAME AS \"Table\" FROM SYS.TABLES WHERE {0} "
                    + "ORDER BY SCHEMA_NAME, TABLE_NAME",
                    whereClause);

                using (DbDataReader reader = cmd.ExecuteReader())
                {
                    DataTable sqlData = new DataTable();
                    sqlData.Load(reader);

                    // create the Catalog table
                    for(int i=0; i < columnTypes.Length; ++i)
                    {
                        schema.Columns.Add(mappedFieldNames[i], columnTypes[i]);
                    }

                    String catalog = GetCatalog(restrictions);

                    foreach (DataRow sourceRow in sqlData.Rows)
                    {
                        DataRow schemaRow = schema.NewRow();
                        schemaRow[0] = catalog;
                        for (int i = 0; i < mappedFieldNames.Length; i++)
                        {
                            if (sqlFieldNames[i] != null) schemaRow[mappedFieldNames[i]] = sourceRow[sqlFieldNames[i]];
                        }
                        schema.Rows.Add(schemaRow);
                    }
                }
            }
            return new AdoDotNetDataTableReader(schema);
        }

        /// <summary>
        /// Enumerates the views defined within a schema.
        /// </summary>
        /// <param name="conn">The <see cref="DbConnection"/> object
        /// used to issue queries to the server.</param>
        /// <param name="items">The array of item parameters defined by the <see cref="S:Microsoft.VisualStudio.Data.Services.DataExplorerServices"/> stub.</param>
        /// <param name="restrictions">The array of restrictions defined by the <see cref="S:Microsoft.VisualStudio.Data.Services.DataExplorerServices"/> stub.</param>
        /// <param name="sort">An ordered dictionary of sort arguments defined by the <see cref="S:Microsoft.VisualStudio.Data.Services.DataExplorerServices"/> stub.</param>
        /// <param name="parameters">An optional array of parameters used by the provider to enumerate specific details.</param>
        /// <returns>
        /// Returns a <see cref="DataReader"/> providing object information for
        /// the requested <paramref name="typeName"/>.
        /// </returns>
        protected DataReader EnumerateView(
            DbConnection conn, object[] items, object[] restrictions,
            string sort, object[] parameters)
        {
            Type[] columnTypes = new Type[] { typeof(string), typeof(string), typeof(string) };

            string[] mappedFieldNames = new string [] {
                "Catalog",      // catalog column
                "Schema",       // schema column
                "Name"          // sql name column
            };
            // These are the column names of the provider's "Views" schema collection, not of a SQL
            // query written here.
            string[] sqlFieldNames = new string [] {
                null,           // catalog column - needs special mapping
                "VIEW_SCHEMA",  // schema column
                "VIEW_NAME"     // sql name column
            };

            DataTable schema = new DataTable();

            // FormatRestrictions removes the catalog slot, so restriction 1 becomes the provider's
            // first restriction.
            using (DataTable sqlData = conn.GetSchema("Views", FormatRestrictions(restrictions)))
            {
                for (int i = 0; i < columnTypes.Length; ++i)
                {
                    schema.Columns.Add(mappedFieldNames[i], columnTypes[i]);
                }

                String catalog = GetCatalog(restrictions);

                foreach (DataRow sourceRow in sqlData.Rows)
                {
                    DataRow schemaRow = schema.NewRow();
                    schemaRow[0] = catalog;
                    for (int i = 0; i < mappedFieldNames.Length; i++)
                    {
                        if (sqlFieldNames[i] != null) schemaRow[mappedFieldNames[i]] = sourceRow[sqlFieldNames[i]];
                    }
                    schema.Rows.Add(schemaRow);
                }


            }
            return new AdoDotNetDataTableReader(schema);
        }

        /// <summary>
        /// Retrieves a restriction that filters out the objects owned by system users.
        /// </summary>
        /// <returns>a filter restriction string.</returns>
        private string GetFilterObjectsBySchema()
        {
            // The same two schemas are excluded inline in EnumerateSchema. Both lists must be
            // changed together to keep the schema and object nodes consistent.
            string[] systemSchemaIDs = new string[] { "SYS", "_SYS_REPO" };

            // Example result: "( NOT ( SCHEMA_NAME IN ( 'SYS', '_SYS_REPO') ) AND ( SCHEMA_NAME IN
            // ( SELECT SCHEMA_NAME FROM SCHEMAS WHERE HAS_PRIVILEGES = 'TRUE' ) ) )".
            StringBuilder builder = new StringBuilder("( NOT ("
                + " SCHEMA_NAME IN ( ");

            for (int i = 0; i < systemSchemaIDs.Length; ++i)
            {
                if (i > 0)
                {
                    builder.Append(", ");
                }
                // Each name is escaped for single quotes before it is placed inside a SQL string
                // literal.
                builder.AppendFormat("'{0}'",
                    Utility.EscapeQuotationMarks('\'', systemSchemaIDs[i]));
            }
            // The outer parentheses wrap the whole filter. This lets GenerateWhereClause append "
            // AND ( ... )" terms without changing the operator precedence.
            builder.Append(") )"
                           +  " AND ( SCHEMA_NAME IN ( "
                           +     "SELECT SCHEMA_NAME FROM SCHEMAS WHERE HAS_PRIVILEGES = 'TRUE' "
                           +     ") ) )");
            return builder.ToString();
        }

        /// <summary>
        /// Maps the data types from the DataTypes selection for schema.
        /// </summary>
        /// <param name="dataTypes">The data types.</param>
        /// <param name="inputRow">The input row.</param>
        /// <param name="outputRow">The output row.</param>
        protected void MapSchemaDataTypes(
            DataTable dataTypes, DataRow inputRow, DataRow outputRow)
        {
            if (dataTypes == null)
            {
                throw new ArgumentNullException("dataTypes");
            }
            if (inputRow == null)
            {
                throw new ArgumentNullException("inputRow");
            }
            if (outputRow == null)
            {
                throw new ArgumentNullException("outputRow");
            }
            // The lookup uses the primary key that GetDataTypesTable sets on TypeName. It needs
            // outputRow["DataTypeName"] to be filled in before this method is called. If no type
            // matches, the provider and framework columns and ColumnSize are left as they were.
            DataRow dataTypeRow =
                dataTypes.Rows.Find(outputRow["DataTypeName"]);
            if (dataTypeRow != null)
            {
                // ProviderDataType and ProviderDbType both receive the same ProviderDbType value
                // from the data type row.
                outputRow["ProviderDataType"] =
                    dataTypeRow["ProviderDbType"];
                outputRow["ProviderDbType"] =
                    dataTypeRow["ProviderDbType"];
                outputRow["FrameworkDataType"] =
                    dataTypeRow["DataType"];

                // ColumnSize is chosen in this order: the source's character length, then its
                // numeric precision, then the default size from the data type row. For example, an
                // NVARCHAR column with CHARACTER_MAXIMUM_LENGTH 40 gets 40. A DECIMAL column with
                // no character length and NUMERIC_PRECISION 10 gets 10.
                if (inputRow.Table.Columns.Contains("CHARACTER_MAXIMUM_LENGTH")
                    && !inputRow.IsNull("CHARACTER_MAXIMUM_LENGTH"))
                {
                    outputRow["ColumnSize"] = inputRow["CHARACTER_MAXIMUM_LENGTH"];
                }
                else if (inputRow.Table.Columns.Contains("NUMERIC_PRECISION")
                    && !inputRow.IsNull("NUMERIC_PRECISION"))
                {
                    outputRow["ColumnSize"] = inputRow["NUMERIC_PRECISION"];
                }
                else
                {
                    outputRow["ColumnSize"] = dataTypeRow["ColumnSize"];
                }
            }
        }

        /// <summary>
        /// Gets the data types table.
        /// </summary>
        /// <param name="conn">The connection.</param>
        /// <returns>a table of data types mapped to Framework datatypes.</returns>
        protected DataTable GetDataTypesTable(DbConnection conn)
        {
            // The collection is fetched again on every call. Setting the primary key makes
            // Rows.Find possible, and it requires TypeName values to be unique; duplicates would
            // make setting the key throw.
            DataTable dataTypes = conn.GetSchema("DataTypes");
            dataTypes.PrimaryKey = new DataColumn[] { dataTypes.Columns["TypeName"] };
            return dataTypes;
        }

        /// <summary>
        /// Enumerates columns that define a table's structure.
        /// </summary>
        /// <param name="conn">The <see cref="DbConnection"/> object
        /// used to issue queries to the server.</param>
        /// <param name="items">The array of item parameters defined by the <see cref="S:Microsoft.VisualStudio.Data.Services.DataExplorerServices"/> stub.</param>
        /// <param name="restrictions">The array of restrictions defined by the <see cref="S:Microsoft.VisualStudio.Data.Services.DataExplorerServices"/> stub.</param>
        /// <param name="sort">An ordered dictionary of sort arguments defined by the <see cref="S:Microsoft.VisualStudio.Data.Services.DataExplorerServices"/> stub.</param>
        /// <param name="parameters">An optional array of parameters used by the provider to enumerate specific details.</param>
        /// <returns>
        /// Returns a <see cref="DataReader"/> providing object information for
        /// the requested <paramref name="typeName"/>.
        /// </returns>
        private DataReader EnumerateTableColumn(
            DbConnection conn, object[] items, object[] restrictions,
            string sort, object[] parameters)
        {
            // specify all the columns need to be output
            string[] columnNames = new string[] {
                // the following columns are in a custom order
                "Catalog",
                "Schema",
                "Table",
                "Name",
                "Ordinal",
                "DataTypeName",
                "ColumnSize",
                "Nullable",
                "Precision",
                "Scale",
                // the following columns expose Framework objects at
                // design time
                "ProviderDataType",
                "ProviderDbType",
                "FrameworkDataType",
            };
            
            // columnNames and columnTypes are parallel arrays: "Nullable" is Boolean and
            // "Ordinal", "ColumnSize", "Precision" and "Scale" are Int32. Source values must
            // convert to these types, or adding them to the row fails.
            Type[] columnTypes = new Type[] {
                typeof(String), 
                typeof(String), 
                typeof(String),
                typeof(String),
                typeof(Int32), 
                typeof(String),
                typeof(Int32),
                typeof(Boolean),
                typeof(Int32), 
                typeof(Int32), 
                // the following columns expose Framework objects at
                // design time
                typeof(Int32), 
                typeof(Int32),
                typeof(String),
            };
            
            // This table is loaded once and reused for every row that MapSchemaDataTypes
            // processes.
            DataTable dataTypes = GetDataTypesTable(conn);

            DataTable schema = new DataTable();
            for (int i = 0; i < columnTypes.Length; ++i)
            {
                schema.Columns.Add(columnNames[i], columnTypes[i]);
            }
            
            // The column table is fully built before this call, because rows are created from
            // schema.NewRow().
            PopulateTableColumnData(conn, restrictions, columnNames,
                columnTypes, dataTypes, schema);
                
            return new AdoDotNetDataTableReader(schema);
        }
        
        private void PopulateTableColumnData(DbConnection conn, object[] restrictions,
            string[] columnNames, Type[] columnTypes, DataTable dataTypes, DataTable schema)
        {
            // This array is parallel to columnNames. A null means the column is filled elsewhere:
            // Catalog here, ColumnSize and the three framework columns in MapSchemaDataTypes.
            string[] mappedFieldNames = new string [] {
                // the following columns match the positions of
                // the output columns
                null,
                "TABLE_SCHEMA",
                "TABLE_NAME", 
                "COLUMN_NAME", 
                "ORDINAL_POSITION", 
                "DATA_TYPE",
                null,
                "IS_NULLABLE", 
                "NUMERIC_PRECISION", 
                "NUMERIC_SCALE",
                null,
                null,
                null
            };
            using (DataTable sqlData = conn.GetSchema("Columns", FormatRestrictions(restrictions)))
            {
                String catalog = GetCatalog(restrictions);
                
                foreach (DataRow sourceRow in sqlData.Rows)
                {
                    DataRow row = schema.NewRow();
                    
                    //catalog needs special mapping
                    row[0] = catalog;
                    for (int i = 0; i < columnNames.Length; i++)
                    {
                        if (mappedFieldNames[i] != null)
                        {
                            // Boolean output columns receive source strings converted with
                            // ConvertTrueFalseToBool. "TRUE" gives true, any other string gives
                            // false, and a non-string gives DBNull.
                            if (columnTypes[i] != typeof(bool))
                                row[columnNames[i]] = sourceRow[mappedFieldNames[i]];
                            else
                                row[columnNames[i]] = ConvertTrueFalseToBool( sourceRow[mappedFieldNames[i]] );
                        }
                    }
                    // This call must come after the copy loop, because it looks up DataTypeName
                    // from the row being built.
                    MapSchemaDataTypes(dataTypes, sourceRow, row);
                    schema.Rows.Add(row);
                }
            }
        }

        /// <summary>
        /// Enumerates columns that define a view's structure.
        /// </summary>
        /// <param name="conn">The <see cref="DbConnection"/> object
        /// used to issue queries to the server.</param>
        /// <param name="items">The array of item parameters defined by the <see cref="S:Microsoft.VisualStudio.Data.Services.DataExplorerServices"/> stub.</param>
        /// <param name="restrictions">The array of restrictions defined by the <see cref="S:Microsoft.VisualStudio.Data.Services.DataExplorerServices"/> stub.</param>
        /// <param name="sort">An ordered dictionary of sort arguments defined by the <see cref="S:Microsoft.VisualStudio.Data.Services.DataExplorerServices"/> stub.</param>
        /// <param name="parameters">An optional array of parameters used by the provider to enumerate specific details.</param>
        /// <returns>
        /// Returns a <see cref="DataReader"/> providing object information for
        /// the requested <paramref name="typeName"/>.
        /// </returns>
        private DataReader EnumerateViewColumn(
            DbConnection conn, object[] items, object[] restrictions,
            string sort, object[] parameters)
        {
            // Manual implementation of GetSchema("ViewColumns") with HANA DBProvider
            // because of the bug which is found in HANA V1.
            string sqlFormat =
                    "SELECT '' AS Catalog, SCHEMA_NAME AS Schema, VIEW_NAME AS \"View\", "
                    + "        COLUMN_NAME AS \"Name\", DATA_TYPE_NAME AS DATA_TYPE, POSITION AS Ordinal, LENGTH AS ColumnSize, "
                    + "        CASE DATA_TYPE_NAME WHEN 'DECIMAL' THEN LENGTH WHEN 'SMALLDECIMAL' THEN LENGTH ELSE NULL END AS NUMERIC_PRECISION, \n"
                    + "        CASE DATA_TYPE_NAME WHEN 'DECIMAL' THEN SCALE WHEN 'SMALLDECIMAL' THEN SCALE ELSE NULL END AS Scale, \n"
                    + "        IS_NULLABLE AS Nullable FROM SYS.VIEW_COLUMNS WHERE {0} ORDER BY SCHEMA_NAME, VIEW_NAME, POSITION";
            // A condition that is always true gives the appended " AND" restriction terms
            // something to attach to when there is no base filter.
            string filterSchema = "( 1 = 1 )";
            // Restrictions 1 to 3 filter schema, view and column name in that order.
            string whereClause = GenerateWhereClause(filterSchema, restrictions, "SCHEMA_NAME", "VIEW_NAME", "COLUMN_NAME");

            // The "Name", "View" and Scale names line up with the aliases in sqlFormat. The quoted
            // aliases keep their case, so they must match exactly.
            string[] columnNames = new string[] {
                // the following columns are in a custom order
                "Catalog",
                "Schema",
                "View",
                "Name",
                "Ordinal",
                "DataTypeName",
                "ColumnSize",
                "Nullable",
                "Precision",
                "Scale",
                // the following columns expose Framework objects at
                // design time
                "ProviderDataType",
                "ProviderDbType",
                "FrameworkDataType",
            };

            // There is no source for ColumnSize (index 6). MapSchemaDataTypes fills it from
            // NUMERIC_PRECISION when that is present. The query sets NUMERIC_PRECISION only for
            // DECIMAL and SMALLDECIMAL; every other type gets the data type's default size.
            string[] sqlColumnNames = new string[] {
                // the following columns match the positions of
                // the output columns
                null,
                "Schema",
                "View",
                "Name",
                "Ordinal",
                "DATA_TYPE",
                null,
                "Nullable",
                "NUMERIC_PRECISION",
                "Scale",
                null,
                null,
                null,
            };

            Type[] columnTypes = new Type[] {
                typeof(String), 
                typeof(String), 
                typeof(String),
                typeof(String),
                typeof(Int32), 
                typeof(String),
                typeof(Int32),
                typeof(Boolean),
                typeof(Int32), 
                typeof(Int32), 
                // the following columns expose Framework objects at
                // design time
                typeof(Int32), 
                typeof(Int32),
                typeof(String),
            };

            DataTable dataTypes = GetDataTypesTable(conn);

            DataTable schema = new DataTable();

            using (DbCommand cmd = conn.CreateCommand())
            {
                // The WHERE text is placed into the query as built, without command parameters.
                cmd.CommandText = string.Format(sqlFormat, whereClause);
                using (DbDataReader reader = cmd.ExecuteReader())
                {
                    DataTable sqlData = new DataTable();
                    sqlData.Load(reader);

                    for (int i = 0; i < columnTypes.Length; ++i)
                    {
                        schema.Columns.Add(columnNames[i], columnTypes[i]);
                    }

                    String catalog = GetCatalog(restrictions);

                    foreach (DataRow sourceRow in sqlData.Rows)
                    {
                        DataRow row = schema.NewRow();

                        //catalog needs special mapping
                        row[0] = catalog;
                        for (int i = 0; i < columnNames.Length; i++)
                        {
                            if (sqlColumnNames[i] != null)
                            {
                                // Nullable comes from IS_NULLABLE as "TRUE" or "FALSE" text and
                                // becomes a Boolean here.
                                if (columnTypes[i] != typeof(bool))
                                    row[columnNames[i]] = sourceRow[sqlColumnNames[i]];
                                else
                                    row[columnNames[i]] = ConvertTrueFalseToBool(sourceRow[sqlColumnNames[i]]);
                            }
                        }
                        // The source row has DATA_TYPE but no CHARACTER_MAXIMUM_LENGTH column, so
                        // only NUMERIC_PRECISION or the type default can set ColumnSize.
                        MapSchemaDataTypes(dataTypes, sourceRow, row);
                        schema.Rows.Add(row);
                    }
                }
            }
            return new AdoDotNetDataTableReader(schema);
        }

        /// <summary>
        /// Enumerates the stored procedures defined within a schema.
        /// </summary>
        /// <param name="conn">The <see cref="DbConnection"/> object
        /// used to issue queries to the server.</param>
        /// <param name="items">The array of item parameters defined by the <see cref="S:Microsoft.VisualStudio.Data.Services.DataExplorerServices"/> stub.</param>
        /// <param name="restrictions">The array of restrictions defined by the <see cref="S:Microsoft.VisualStudio.Data.Services.DataExplorerServices"/> stub.</param>
        /// <param name="sort">An ordered dictionary of sort arguments defined by the <see cref="S:Microsoft.VisualStudio.Data.Services.DataExplorerServices"/> stub.</param>
        /// <param name="parameters">An optional array of parameters used by the provider to enumerate specific details.</param>
        /// <returns>
        /// Returns a <see cref="DataReader"/> providing object information for
        /// the requested <paramref name="typeName"/>.
        /// </returns>
        private DataReader EnumerateProcedure(
            DbConnection conn, object[] items, object[] restrictions,
            string sort, object[] parameters)
        {
            Type[] columnTypes = new Type[] { typeof(string), typeof(string), typeof(string) };

            string[] mappedFieldNames = new string [] {
                "Catalog",              // catalog column
                "Schema",               // schema column
                "Name"                  // sql name column
            };
            // These are column names of the provider's "Procedures" schema collection.
            string[] sqlFieldNames = new string [] {
                null,                   // catalog column - needs special mapping
                "ROUTINE_SCHEMA",       // schema column
                "ROUTINE_NAME"          // sql name column
            };
            DataTable schema = new DataTable();

            // Restriction 1 becomes the provider's first restriction after the catalog slot is
            // removed.
            using (DataTable sqlData = conn.GetSchema("Procedures", FormatRestrictions(restrictions)))
            {
                for (int i = 0; i < columnTypes.Length; ++i)
                {
                    schema.Columns.Add(mappedFieldNames[i], columnTypes[i]);
                }

                String catalog = GetCatalog(restrictions);

                foreach (DataRow sourceRow in sqlData.Rows)
                {
                    DataRow schemaRow = schema.NewRow();
                    schemaRow[0] = catalog;
                    for (int i = 0; i < mappedFieldNames.Length; i++)
                    {
                        if (sqlFieldNames[i] != null) schemaRow[mappedFieldNames[i]] = sourceRow[sqlFieldNames[i]];
                    }
                    schema.Rows.Add(schemaRow);
                }


            }
            return new AdoDotNetDataTableReader(schema);
        }

        /// <summary>
        /// Enumerates the functions defined within a schema.
        /// </summary>
        /// <param name="conn">The <see cref="DbConnection"/> object
        /// used to issue queries to the server.</param>
        /// <param name="items">The array of item parameters defined by the <see cref="S:Microsoft.VisualStudio.Data.Services.DataExplorerServices"/> stub.</param>
        /// <param name="restrictions">The array of restrictions defined by the <see cref="S:Microsoft.VisualStudio.Data.Services.DataExplorerServices"/> stub.</param>
        /// <param name="sort">An ordered dictionary of sort arguments defined by the <see cref="S:Microsoft.VisualStudio.Data.Services.DataExplorerServices"/> stub.</param>
        /// <param name="parameters">An optional array of parameters used by the provider to enumerate specific details.</param>
        /// <returns>
        /// Returns a <see cref="DataReader"/> providing object information for
        /// the requested <paramref name="typeName"/>.
        /// </returns>
        private DataReader EnumerateFunction(
            DbConnection conn, object[] items, object[] restrictions,
            string sort, object[] parameters)
        {
            string filterSchema = GetFilterObjectsBySchema();
            string whereClause = GenerateWhereClause(filterSchema, restrictions, "SCHEMA_NAME", "FUNCTION_NAME");


            // specify the the columns need to be output
            Type[] columnTypes = new Type[] { typeof(string), typeof(string), typeof(string), typeof(int) };

            DataTable schema = new DataTable();

            using (DbCommand cmd = conn.CreateCommand())
            {
                // Every function starts with FunctionType 1; the code elsewhere uses 1 for value
                // and 2 for rowset. Ordering by schema and name keeps all rows for one function
                // next to each other.
                cmd.CommandText = string.Format(
                    "SELECT '' AS Catalog, SCHEMA_NAME AS Schema, FUNCTION_NAME AS \"Name\", 1 as \"FunctionType\" "
                    + "FROM SYS.FUNCTIONS WHERE {0} "
                    + "ORDER BY SCHEMA_NAME, FUNCTION_NAME",
                    whereClause);

                using (DbDataReader reader = cmd.ExecuteReader())
                {
                    String catalog = GetCatalog(restrictions);

                    // create the Catalog table
                    for(int i=0; i < columnTypes.Length; ++i)
                    {
                        schema.Columns.Add(reader.GetName(i), columnTypes[i]);
                    }

                    // These start empty, so the first row read always begins a new output row.
                    string currSchema = String.Empty;
                    string currProc = String.Empty;
                    DataRow newRow = null;

                    while (reader.Read())
                    {
                        // A row whose schema and name match the previous row belongs to the same
                        // function. It updates that function's output row instead of adding a new
                        // one. This only works because the query is sorted.
                        if (currSchema.Equals(reader["Schema"] as string)
                            && currProc.Equals(reader["Name"] as string))
                        {
                            if (Convert.ToInt32(reader["ParmType"]) == 1) // is return parameter
                            {
                                newRow["FunctionType"] = 2; // 1  VALUE, 2  ROWSET
                            }
                        }
                        else
                        {
                            currSchema = reader["Schema"] as string;
                            currProc = reader["Name"] as string;
                            // Columns 1 to 3 of the reader are Schema, Name and FunctionType.
                            // Column 0 is replaced by the catalog from GetCatalog.
                            newRow = schema.Rows.Add(catalog, reader[1], reader[2], reader[3]);
                        }
                    }
                }
            }
            return new AdoDotNetDataTableReader(schema);
        }

        /// <summary>
        /// Enumerates the parameters of stored procedures.
        /// </summary>
        /// <param name="conn">The <see cref="DbConnection"/> object
        /// used to issue queries to the server.</param>
        /// <param name="items">The array of item parameters defined by the <see cref="S:Microsoft.VisualStudio.Data.Services.DataExplorerServices"/> stub.</param>
        /// <param name="restrictions">The array of restrictions defined by the <see cref="S:Microsoft.VisualStudio.Data.Services.DataExplorerServices"/> stub.</param>
        /// <param name="sort">An ordered dictionary of sort arguments defined by the <see cref="S:Microsoft.VisualStudio.Data.Services.DataExplorerServices"/> stub.</param>
        /// <param name="parameters">An optional array of parameters used by the provider to enumerate specific details.</param>
        /// <param name="columnsOnly">if <c>true</c> also enumerates the columns of table-valued parameters: otherwise table-valued parameters are skipped.</param>
        /// <returns>
        /// Returns a <see cref="DataReader"/> providing object information for
        /// the requested <paramref name="typeName"/>.
        /// </returns>
        private DataReader EnumerateProcedureParameter(
            DbConnection conn, object[] items, object[] restrictions,
            string sort, object[] parameters, bool columnsOnly)
        {
            // specify the the columns need to be output
            string[] columnNames = new string [] {
                // the following columns are in a custom order
                "Catalog",
                "Schema",
                "Procedure",
                "Name",
                "Ordinal",
                "DataTypeName",
                "ColumnSize",
                "Precision",
                "Scale",
                "IsOutputParameter",
                "Direction",
                // the following columns expose Framework objects at
                // design time
                "ProviderDataType",
                "ProviderDbType",
                "FrameworkDataType"
            };

            // This array is parallel to columnNames. Precision (index 7) has no source here, so it
            // stays DBNull for scalar parameters.
            string[] mappedFieldNames = new string [] {
                // the following columns match the positions of
                // the output columns
                null,
                "PROCEDURE_SCHEMA",
                "PROCEDURE_NAME",
                "PARAMETER_NAME",
                "POSITION",
                "DATA_TYPE_NAME",
                "LENGTH",
                null,
                "SCALE",
                // the direction columns are derived from the parameter type
                null,
                null,
                // the Framework object columns are filled from the data types
                null,
                null,
                null
            };

            // Direction is text ("IN", "OUT", "IN/OUT") and IsOutputParameter is Boolean. Both are
            // set by ParameterDirection, not by the copy loop.
            Type[] columnTypes = new Type[] {
                typeof(String), 
                typeof(String), 
                typeof(String),
                typeof(String),
                typeof(Int32), 
                typeof(String),
                typeof(Int32),
                typeof(Int32), 
                typeof(Int32), 
                typeof(Boolean),
                typeof(String),
                // the following columns expose Framework objects at
                // design time
                typeof(String), 
                typeof(String),
                typeof(String)
            };

            DataTable dataTypes = GetDataTypesTable(conn);

            DataTable schema = new DataTable();
            for (int i = 0; i < columnNames.Length; ++i)
            {
                schema.Columns.Add(columnNames[i], columnTypes[i]);
            }

            using (DataTable sqlData = conn.GetSchema("ProcedureParameters", FormatRestrictions(restrictions)))
            {
                String catalog = GetCatalog(restrictions);
                
                // HANA has a data type issue for the schema object 'ProcedureParameters'.
                // The DATA_TYPE_NAME column was defined as nvarchar, but some values
                // were set via TABLE_TYPE_NAME. It will raise the cast error in reader
                // if the value of DATA_TYPE_NAME read.
                foreach (DataRow sourceRow in sqlData.Rows)
                {
                    // A DBNull type name becomes an empty string through ToString(), so such rows
                    // are treated as scalar parameters.
                    if (sourceRow["DATA_TYPE_NAME"].ToString().Equals("TABLE_TYPE", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // When only scalar parameters are wanted, table-typed parameters are left
                        // out entirely.
                        if (!columnsOnly) continue;

                        // This is a table-valued parameter. We need to go and enumerate each of its columns,
                        // and add them to the output as if they were parameters.
                        string[] mappedFieldNames2 = new string[] {
                            // the following columns match the positions of
                            // the output columns
                            null,
                            null,
                            null,
                            "COLUMN_NAME",
                            "ORDINAL_POSITION",
                            "DATA_TYPE",
                            null,
                            "NUMERIC_PRECISION",
                            "NUMERIC_SCALE",
                            null,
                            null,
                            null,
                            null,
                            null
                        };

                        // the procedure columns are taken from the parameter itself
                        string[] procedureFieldNames = new string[] {
                            null,
                            "PROCEDURE_SCHEMA",
                            "PROCEDURE_NAME",
                            null,
                            null,
                            null,
                            null,
                            null,
                            null,
                            null,
                            null,
                            null,
                            null,
                            null
                        };

                        // The slots are ordered like the request restrictions: catalog, schema,
                        // procedure, parameter. The array is reused further down for the table
                        // type lookup.
                        string[] restrictions2 = new string[] { null, sourceRow["PROCEDURE_SCHEMA"] as string, sourceRow["PROCEDURE_NAME"] as string, sourceRow["PARAMETER_NAME"] as string };

                        // An always-true base condition so that restriction terms can be appended
                        // with AND.
                        string filterSchema = "( 1 = 1 )";
                        string whereClause2 = GenerateWhereClause(filterSchema, restrictions2, "SCHEMA_NAME", "PROCEDURE_NAME", "PARAMETER_NAME");

                        // This finds the table type behind the parameter. Each row returned is
                        // expanded into that type's columns.
                        string sqlFormat2 = "SELECT TABLE_TYPE_SCHEMA, TABLE_TYPE_NAME "
                            + "        FROM SYS.PROCEDURE_PARAMETERS "
                            + "        WHERE {0} ";
                        using (DbCommand cmd = conn.CreateCommand())
                        {
                            cmd.CommandText = string.Format(sqlFormat2, whereClause2);

                            using(DbDataReader reader = cmd.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    // The table type is looked up like a table, by schema and
                                    // name. Slot 3 is cleared so that all of its columns are
                                    // returned.
                                    restrictions2[0] = null;
                                    restrictions2[1] = reader["TABLE_TYPE_SCHEMA"] as string;
                                    restrictions2[2] = reader["TABLE_TYPE_NAME"] as string;
                                    restrictions2[3] = null;
                                    // FormatRestrictions removes slot 0, so the provider receives
                                    // { type schema, type name, null }.
                                    using(DataTable sqlData2 = conn.GetSchema("Columns", FormatRestrictions(restrictions2)))
                                    {
                                        foreach (DataRow sourceRow2 in sqlData2.Rows)
                                        {
                                            DataRow row = schema.NewRow();

                                            // catalog and type require special mapping
                                            row[0] = catalog;
                                            // Column fields come from the table type's column row,
                                            // and schema and procedure come from the parameter
                                            // row. Because both arrays are checked at each index,
                                            // every output column takes its value from only one of
                                            // them.
                                            for (int i = 0; i < columnNames.Length; i++)
                                            {
                                                if (mappedFieldNames2[i] != null)
                                                {
                                                    if (columnTypes[i] != typeof(bool))
                                                        row[columnNames[i]] = sourceRow2[mappedFieldNames2[i]];
                                                    else
                                                        row[columnNames[i]] = ConvertTrueFalseToBool(sourceRow2[mappedFieldNames2[i]]);
                                                }
                                                if (procedureFieldNames[i] != null)
                                                {
                                                    if (columnTypes[i] != typeof(bool))
                                                        row[columnNames[i]] = sourceRow[procedureFieldNames[i]];
                                                    else
                                                        row[columnNames[i]] = ConvertTrueFalseToBool(sourceRow[procedureFieldNames[i]]);
                                                }
                                            }
                                            // The direction and IsOutputParameter come from the
                                            // parent parameter. Every column of the table type
                                            // shares them.
                                            ParameterDirection(sourceRow, row);
                                            // Data type mapping uses the column row, because it
                                            // holds DATA_TYPE, the character length and the
                                            // numeric precision of that column.
                                            MapSchemaDataTypes(dataTypes, sourceRow2, row);
                                            schema.Rows.Add(row);
                                        }
                                    }
                                }
                            }
                        }
                        
                    }
                    else
                    {
                        DataRow row = schema.NewRow();

                        // catalog and type require special mapping
                        row[0] = catalog;
                        for (int i = 0; i < columnNames.Length; i++)
                        {
                            if (mappedFieldNames[i] != null)
                            {
                                if (columnTypes[i] != typeof(bool))
                                    row[columnNames[i]] = sourceRow[mappedFieldNames[i]];
                                else
                                    row[columnNames[i]] = ConvertTrueFalseToBool(sourceRow[mappedFieldNames[i]]);
                            }
                        }
                        // This row has no DataTypeName before ParameterDirection runs; it is
                        // copied from DATA_TYPE_NAME by the loop above. Both calls must stay after
                        // that loop.
                        ParameterDirection(sourceRow, row);
                        MapSchemaDataTypes(dataTypes, sourceRow, row);
                        schema.Rows.Add(row);
                    }
                }
            }
            return new AdoDotNetDataTableReader(schema);
        }

        /// <summary>
        /// set values related with Parameter direction
        /// </summary>
        /// <param name="row">the row of ProcedureParameters data table</param>
        /// <param name="schemaRow">the row of the target schema data table</param>
        private static void ParameterDirection(DataRow row, DataRow schemaRow)
        {
            // IsOutputParameter defaults to false. A PARAMETER_TYPE other than IN, OUT or INOUT
            // leaves Direction as DBNull.
            schemaRow["IsOutputParameter"] = false;
            // The comparisons below expect PARAMETER_TYPE to be a non-null string.
            string parameterType = row["PARAMETER_TYPE"] as string;
            if (parameterType.Equals("INOUT", StringComparison.InvariantCultureIgnoreCase))
            {
                schemaRow["Direction"] = "IN/OUT";
                schemaRow["IsOutputParameter"] = true;
            }
            else if (parameterType.Equals("IN", StringComparison.InvariantCultureIgnoreCase))
            {
                schemaRow["Direction"] = "IN";
                schemaRow["IsOutputParameter"] = false;
            }
            else if (parameterType.Equals("OUT", StringComparison.InvariantCultureIgnoreCase))
            {
                schemaRow["Direction"] = "OUT";
                schemaRow["IsOutputParameter"] = true;
            }
        }

        /// <summary>
        /// Enumerates the key structures of a table.
        /// </summary>
        /// <param name="conn">The <see cref="DbConnection"/> object
        /// used to issue queries to the server.</param>
        /// <param name="items">The array of item parameters defined by the <see cref="S:Microsoft.VisualStudio.Data.Services.DataExplorerServices"/> stub.</param>
        /// <param name="restrictions">The array of restrictions defined by the <see cref="S:Microsoft.VisualStudio.Data.Services.DataExplorerServices"/> stub.</param>
        /// <param name="sort">An ordered dictionary of sort arguments defined by the <see cref="S:Microsoft.VisualStudio.Data.Services.DataExplorerServices"/> stub.</param>
        /// <param name="parameters">An optional array of parameters used by the provider to enumerate specific details.</param>
        /// <returns>
        /// Returns a <see cref="DataReader"/> providing object information for
        /// the requested <paramref name="typeName"/>.
        /// </returns>
        private DataReader EnumerateTableUniqueKey(
            DbConnection conn, object[] items, object[] restrictions,
            string sort, object[] parameters)
        {
            // Hana haven't support the schema required by DbDataObjectEnumerator 
            // (catalog is required).

            StringBuilder sqlFormat = new StringBuilder();

            // Union the primary keys with the unique key objects and sort the unioned records
            // by schema, table and constraint. However, exclude the unique keys from tables 
            // already containing a primary key.
            sqlFormat.Append(
                "SELECT * FROM ("
                + "    SELECT DISTINCT SCHEMA_NAME, TABLE_NAME, CONSTRAINT_NAME, IS_PRIMARY_KEY"
                + "    FROM SYS.CONSTRAINTS"
                + "    WHERE "
                );
            // Each GenerateWhereClause call starts from a fragment that has a leading space. This
            // keeps the fragment separated from the preceding "WHERE" in the concatenated SQL.
            sqlFormat.Append(GenerateWhereClause(" IS_PRIMARY_KEY = 'TRUE'", restrictions, "SCHEMA_NAME", "TABLE_NAME"));

            // UNION ALL keeps duplicates between the two branches. Each branch removes its own
            // duplicates with DISTINCT, which gives one row per constraint.
            sqlFormat.Append("   UNION ALL"
                + "    SELECT DISTINCT SCHEMA_NAME, TABLE_NAME, CONSTRAINT_NAME, IS_PRIMARY_KEY"
                + "    FROM SYS.CONSTRAINTS"
                + "    WHERE "
                );
            sqlFormat.Append(GenerateWhereClause(" IS_UNIQUE_KEY = 'TRUE'", restrictions, "SCHEMA_NAME", "TABLE_NAME"));

            // Unique keys are listed only for tables that have no primary key in the same
            // restriction scope. A table with a primary key shows just that key.
            sqlFormat.Append("AND TABLE_NAME NOT IN ( "
                + "SELECT TABLE_NAME FROM SYS.CONSTRAINTS "
                + "  WHERE ");
            sqlFormat.Append(GenerateWhereClause(" IS_PRIMARY_KEY = 'TRUE'", restrictions, "SCHEMA_NAME", "TABLE_NAME"));
            // The derived table needs an alias (ordered_result) so that the ORDER BY can sort the
            // combined result.
            sqlFormat.Append(") ) ordered_result ORDER BY SCHEMA_NAME, TABLE_NAME, CONSTRAINT_NAME ");

            // specify the the columns need to be output
            // specify all the columns need to be output
            string[] mappedFieldNames = new string[] {
                    // the following columns need to be mapped
                    "Catalog",           // catalog column
                    "Schema",               // schema column
                    "Table",                // table column
                    "Name",                 // sql column
                    "IsPrimary"             // sql column
                };
            // IS_PRIMARY_KEY is "TRUE" or "FALSE" text. The bool entry in columnTypes sends it
            // through ConvertTrueFalseToBool to fill IsPrimary.
            string[] sqlFieldNames = new string[] {
                    null,                   // catalog column - needs special mapping
                    "SCHEMA_NAME",          // schema column
                    "TABLE_NAME",           // table column
                    "CONSTRAINT_NAME",      // sql column
                    "IS_PRIMARY_KEY"        // sql column
                };

            Type[] columnTypes = new Type[] { typeof(string), typeof(string), typeof(string), typeof(string), typeof(bool) };

            DataTable schema = new DataTable();

            using (DbCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = sqlFormat.ToString();

                using (DbDataReader reader = cmd.ExecuteReader())
                {
                    DataTable sqlData = new DataTable();
                    sqlData.Load(reader);

                    // create the Catalog table
                    for(int i=0; i < columnTypes.Length; ++i)
                    {
                        schema.Columns.Add(mappedFieldNames[i], columnTypes[i]);
                    }

                    String catalog = GetCatalog(restrictions);

                    foreach (DataRow sourceRow in sqlData.Rows)
                    {
                        DataRow schemaRow = schema.NewRow();

                        //catalog needs special mapping
                        schemaRow[0] = catalog;
                        for (int i = 0; i < mappedFieldNames.Length; i++)
                        {
                            if (sqlFieldNames[i] != null)
                            {
                                if (columnTypes[i] != typeof(bool))
                                    schemaRow[mappedFieldNames[i]] = sourceRow[sqlFieldNames[i]];
                                else
                                    schemaRow[mappedFieldNames[i]] = ConvertTrueFalseToBool(sourceRow[sqlFieldNames[i]]);
                            }
                        }
                        schema.Rows.Add(schemaRow);
                    }
                }
            }

            return new AdoDotNetDataTableReader(schema);
        }

        /// <summary>
        /// Enumerates the key column structures of a table.
        /// </summary>
        /// <param name="conn">The <see cref="DbConnection"/> object
        /// used to issue queries to the server.</param>
        /// <param name="items">The array of item parameters defined by the <see cref="S:Microsoft.VisualStudio.Data.Services.DataExplorerServices"/> stub.</param>
        /// <param name="restrictions">The array of restrictions defined by the <see cref="S:Microsoft.VisualStudio.Data.Services.DataExplorerServices"/> stub.</param>
        /// <param name="sort">An ordered dictionary of sort arguments defined by the <see cref="S:Microsoft.VisualStudio.Data.Services.DataExplorerServices"/> stub.</param>
        /// <param name="parameters">An optional array of parameters used by the provider to enumerate specific details.</param>
        /// <returns>
        /// Returns a <see cref="DataReader"/> providing object information for
        /// the requested <paramref name="typeName"/>.
        /// </returns>
        private DataReader EnumerateTableUniqueKeyColumn(
            DbConnection conn, object[] items, object[] restrictions,
            string sort, object[] parameters)
        {
            StringBuilder sqlFormat = new StringBuilder();
            
            // Union the primary keys with the unique key objects and sort the unioned records
            // by schema, table and constraint. However, exclude the unique keys from tables 
            // already containing a primary key.
            sqlFormat.Append(
                "SELECT * FROM ("
                + "    SELECT SCHEMA_NAME, TABLE_NAME, CONSTRAINT_NAME, COLUMN_NAME, \"POSITION\""
                + "    FROM SYS.CONSTRAINTS"
                + "    WHERE "
                );
            // The primary key branch returns one row per key column. POSITION is quoted in the
            // select list.
            sqlFormat.Append(GenerateWhereClause(" IS_PRIMARY_KEY = 'TRUE'", restrictions, "SCHEMA_NAME", "TABLE_NAME"));
            sqlFormat.Append("   UNION ALL"
                + "    SELECT SCHEMA_NAME, TABLE_NAME, CONSTRAINT_NAME, COLUMN_NAME, \"POSITION\""
                + "    FROM SYS.CONSTRAINTS"
                + "    WHERE "
                );
            // Unique keys are filtered the same way as in EnumerateTableUniqueKey, so that the key
            // and key column nodes agree on which tables get unique keys.
            sqlFormat.Append(GenerateWhereClause(" IS_UNIQUE_KEY = 'TRUE'", restrictions, "SCHEMA_NAME", "TABLE_NAME"));
            sqlFormat.Append("AND TABLE_NAME NOT IN ( "
                + "SELECT TABLE_NAME FROM SYS.CONSTRAINTS "
                + "  WHERE ");
            sqlFormat.Append(GenerateWhereClause(" IS_PRIMARY_KEY = 'TRUE'", restrictions, "SCHEMA_NAME", "TABLE_NAME"));
            // Rows are ordered by key and then by POSITION, so the columns of each key appear in
            // key order.
            sqlFormat.Append(") ) ordered_result "
                + "ORDER BY SCHEMA_NAME, TABLE_NAME, CONSTRAINT_NAME, POSITION ");




            // specify the the columns need to be output
            string[] mappedFieldNames = new string [] {
                // the following columns need to be mapped
                "Catalog",               // catalog column
                "Schema",                // schema column
                "Table",                 // table column
                "TableUniqueKey",        // key object column
                "Name",                  // sql column
                "Ordinal"                // sql column
            };
            // CONSTRAINT_NAME fills TableUniqueKey, which links each column row to its parent key
            // row from EnumerateTableUniqueKey.
            string[] sqlFieldNames = new string [] {
                null,                   // catalog column - needs special mapping
                "SCHEMA_NAME",          // schema column
                "TABLE_NAME",           // table column
                "CONSTRAINT_NAME",      // parent key name column
                "COLUMN_NAME",          // sql column
                "POSITION"              // sql column
            };

            // Ordinal is Int32, so POSITION values must convert to an integer when they are
            // assigned.
            Type[] columnTypes = new Type[] { typeof(string), typeof(string), typeof(string), typeof(string), typeof(string), typeof(int) };

            DataTable schema = new DataTable();

            using (DbCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = sqlFormat.ToString();

                using (DbDataReader reader = cmd.ExecuteReader())
                {
                    DataTable sqlData = new DataTable();
                    sqlData.Load(reader);

                    // create the Catalog table
                    for(int i=0; i < columnTypes.Length; ++i)
                    {
                        schema.Columns.Add(mappedFieldNames[i], columnTypes[i]);
                    }

                    String catalog = GetCatalog(restrictions);

                    foreach (DataRow sourceRow in sqlData.Rows)
                    {
                        DataRow schemaRow = schema.NewRow();

                        //catalog needs special mapping
                        schemaRow[0] = catalog;
                        for (int i = 0; i < mappedFieldNames.Length; i++)
                        {
                            if (sqlFieldNames[i] != null)
                            {
                                if (columnTypes[i] != typeof(bool))
                                    schemaRow[mappedFieldNames[i]] = sourceRow[sqlFieldNames[i]];
                                else
                                    schemaRow[mappedFieldNames[i]] = ConvertTrueFalseToBool(sourceRow[sqlFieldNames[i]]);
                            }
                        }
                        schema.Rows.Add(schemaRow);
                    }
                }
            }

            return new AdoDotNetDataTableReader(schema);
        }

        /// <summary>
        /// Enumerates the structure of a table foreign key.
        /// </summary>
        /// <param name="conn">The <see cref="DbConnection"/> object
        /// used to issue queries to the server.</param>
        /// <param name="items">The array of item parameters defined by the <see cref="S:Microsoft.VisualStudio.Data.Services.DataExplorerServices"/> stub.</param>
        /// <param name="restrictions">The array of restrictions defined by the <see cref="S:Microsoft.VisualStudio.Data.Services.DataExplorerServices"/> stub.</param>
        /// <param name="sort">An ordered dictionary of sort arguments defined by the <see cref="S:Microsoft.VisualStudio.Data.Services.DataExplorerServices"/> stub.</param>
        /// <param name="parameters">An optional array of parameters used by the provider to enumerate specific details.</param>
        /// <returns>
        /// Returns a <see cref="DataReader"/> providing object information for
        /// the requested <paramref name="typeName"/>.
        /// </returns>
        private DataReader EnumerateTableForeignKey(
            DbConnection conn, object[] items, object[] restrictions,
            string sort, object[] parameters)
        {
            // Manual implementation of GetSchema("ForeignKeys") with HANA DBProvider
            // because of the bug which is found in HANA V1.

            string sqlFormat =
                "SELECT SCHEMA_NAME, TABLE_NAME, CONSTRAINT_NAME, "
                    + "REFERENCED_SCHEMA_NAME, REFERENCED_TABLE_NAME "
                    + "FROM SYS.REFERENTIAL_CONSTRAINTS "
                    + "WHERE {0} "
                    + "GROUP BY SCHEMA_NAME, TABLE_NAME, CONSTRAINT_NAME, REFERENCED_SCHEMA_NAME, REFERENCED_TABLE_NAME "
                    + "ORDER BY SCHEMA_NAME, TABLE_NAME";
            string filterSchema = "( 1 = 1 )";
            // Restrictions 1 and 2 filter the owning schema and table. They do not filter the
            // referenced side.
            string whereClause = GenerateWhereClause(filterSchema, restrictions, "SCHEMA_NAME", "TABLE_NAME");

            // specify the the columns need to be output
            string[] columnNames = new string[] {
                // the following columns are in a custom order
                "Catalog",
                "Schema",
                "Table",
                "Name",
                "ReferencedTableSchema",
                "ReferencedTable",
            };

            // This array is parallel to columnNames. Index 0 is null because the catalog is set
            // before the copy loop.
            string[] sqlColumnNames = new string[] {
                // the following columns match the positions of
                // the output columns
                null,
                "SCHEMA_NAME",
                "TABLE_NAME",
                "CONSTRAINT_NAME",
                "REFERENCED_SCHEMA_NAME",
                "REFERENCED_TABLE_NAME",
            };

            Type[] columnTypes = new Type[] {
                typeof(String), 
                typeof(String), 
                typeof(String),
                typeof(String),
                typeof(String), 
                typeof(String),
            };

            DataTable dataTypes = GetDataTypesTable(conn);

            DataTable schema = new DataTable();

            using (DbCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = string.Format(sqlFormat, whereClause);
                using (DbDataReader reader = cmd.ExecuteReader())
                {
                    DataTable sqlData = new DataTable();
                    sqlData.Load(reader);

                    for (int i = 0; i < columnTypes.Length; ++i)
                    {
                        schema.Columns.Add(columnNames[i], columnTypes[i]);
                    }

                    String catalog = GetCatalog(restrictions);

                    foreach (DataRow sourceRow in sqlData.Rows)
                    {
                        DataRow row = schema.NewRow();

                        //catalog requires special mapping
                        row[0] = catalog;
                        for (int i = 0; i < columnNames.Length; i++)
                        {
                            if (sqlColumnNames[i] != null)
                            {
                                if (columnTypes[i] != typeof(bool))
                                    row[columnNames[i]] = sourceRow[sqlColumnNames[i]];
                                else
                                    row[columnNames[i]] = ConvertTrueFalseToBool(sourceRow[sqlColumnNames[i]]);
                            }
                        }
                        schema.Rows.Add(row);
                    }
                }
            }
            return new AdoDotNetDataTableReader(schema);
        }

        /// <summary>
        /// Enumerates the columns of a table foreign key.
        /// </summary>
        /// <param name="conn">The <see cref="DbConnection"/> object
        /// used to issue queries to the server.</param>
        /// <param name="items">The array of item parameters defined by the <see cref="S:Microsoft.VisualStudio.Data.Services.DataExplorerServices"/> stub.</param>
        /// <param name="restrictions">The array of restrictions defined by the <see cref="S:Microsoft.VisualStudio.Data.Services.DataExplorerServices"/> stub.</param>
        /// <param name="sort">An ordered dictionary of sort arguments defined by the <see cref="S:Microsoft.VisualStudio.Data.Services.DataExplorerServices"/> stub.</param>
        /// <param name="parameters">An optional array of parameters used by the provider to enumerate specific details.</param>
        /// <returns>
        /// Returns a <see cref="DataReader"/> providing object information for
        /// the requested <paramref name="typeName"/>.
        /// </returns>
        private DataReader EnumerateTableForeignKeyColumn(
            DbConnection conn, object[] items, object[] restrictions,
            string sort, object[] parameters)
        {
            // Manual implementation of GetSchema("ForeignKeyColumns") with HANA DBProvider
            // because of the bug which is found in HANA V1.
            string sqlFormat =
                "SELECT SCHEMA_NAME, TABLE_NAME, CONSTRAINT_NAME, COLUMN_NAME, \"POSITION\", REFERENCED_COLUMN_NAME "
                    + "FROM SYS.REFERENTIAL_CONSTRAINTS "
                    + "WHERE {0} "
                    + "ORDER BY SCHEMA_NAME, TABLE_NAME, CONSTRAINT_NAME, \"POSITION\"";
            string filterSchema = "( 1 = 1 )";
            string whereClause = GenerateWhereClause(filterSchema, restrictions, "SCHEMA_NAME", "TABLE_NAME");

            // specify the the columns need to be output
            string[] columnNames = new string[] {
                // the following columns are in a custom order
                "Catalog",
                "Schema",
                "Table",
                "TableForeignKey",
                "Name",
                "Ordinal",
                "ReferencedColumn",
            };

            // CONSTRAINT_NAME fills TableForeignKey, which links each column to its parent row
            // from EnumerateTableForeignKey.
            string[] sqlColumnNames = new string[] {
                // the following columns match the positions of
                // the output columns
                null,
                "SCHEMA_NAME",
                "TABLE_NAME",
                "CONSTRAINT_NAME",
                "COLUMN_NAME",
                "POSITION",
                "REFERENCED_COLUMN_NAME",
            };

            // Every output column here is a string, including Ordinal. POSITION is therefore
            // stored as text.
            Type[] columnTypes = new Type[] {
                typeof(String), 
                typeof(String), 
                typeof(String),
                typeof(String),
                typeof(String), 
                typeof(String),
                typeof(String),
            };

            DataTable dataTypes = GetDataTypesTable(conn);

            DataTable schema = new DataTable();

            using (DbCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = string.Format(sqlFormat, whereClause);
                using (DbDataReader reader = cmd.ExecuteReader())
                {
                    DataTable sqlData = new DataTable();
                    sqlData.Load(reader);

                    for (int i = 0; i < columnTypes.Length; ++i)
                    {
                        schema.Columns.Add(columnNames[i], columnTypes[i]);
                    }

                    String catalog = GetCatalog(restrictions);

                    foreach (DataRow sourceRow in sqlData.Rows)
                    {
                        DataRow row = schema.NewRow();

                        //catalog requires special mapping
                        row[0] = catalog;
                        for (int i = 0; i < columnNames.Length; i++)
                        {
                            if (sqlColumnNames[i] != null)
                            {
                                if (columnTypes[i] != typeof(bool))
                                    row[columnNames[i]] = sourceRow[sqlColumnNames[i]];
                                else
                                    row[columnNames[i]] = ConvertTrueFalseToBool(sourceRow[sqlColumnNames[i]]);
                            }
                        }
                        schema.Rows.Add(row);
                    }
                }
            }
            return new AdoDotNetDataTableReader(schema);
        }

        /// <summary>
        /// Generates a where clause for selecting schema objects.
        /// </summary>
        /// <param name="where">The where clause to base the generated where clause upon.</param>
        /// <param name="restrictions">The array of restrictions specified in the object enumeration request.</param>
        /// <param name="columnNames">An array of column names matching to each restriction.</param>
        /// <returns>
        /// A where clause that incorporates the specified restrictions.
        /// </returns>
        private string GenerateWhereClause(
            string where, object[] restrictions, params string[] columnNames)
        {
            // The restrictions must not be null, because the loop reads their Length.
            string sqlText = where;
            
            // Restriction i filters on columnNames[i - 1]. Null restrictions, and restrictions
            // beyond the supplied names, add no term. For example, with where "( 1 = 1 )",
            // restrictions { null, "S1", null } and names SCHEMA_NAME and TABLE_NAME, the result
            // is "( 1 = 1 ) AND ( SCHEMA_NAME = 'S1' )".
            for (int i = 1; i < restrictions.Length; i++)
            {
                // the catalog restriction at index 0 is not used
                if (restrictions[i] != null && (i - 1) < columnNames.Length)
                {
                    // The builder is used only to strip double-quote identifier quoting from the
                    // value, so "\"MySchema\"" matches MySchema.
                    Sap.Data.Hana.HanaCommandBuilder builder = new Sap.Data.Hana.HanaCommandBuilder();
                    builder.QuotePrefix = "\"";
                    builder.QuoteSuffix = "\"";
                    
                    // After unquoting, the value is escaped for single quotes and compared as a
                    // string literal. Names are therefore matched exactly, with case preserved.
                    sqlText = string.Format("{0} AND ( {1} = '{2}' )", sqlText,
                                            columnNames[i - 1],
                                            Utility.EscapeQuotationMarks('\'', builder.UnquoteIdentifier(restrictions[i].ToString())));
                }
            }
            return sqlText;
        }


        private object GetColumnSize(string domainName, object columnSize)
        {
            // Null and DBNull sizes are returned unchanged. Any other value is passed through
            // ReviseDataTypeSize as text.
            if (columnSize != null && !DBNull.Value.Equals(columnSize))
            {
                return Utility.ReviseDataTypeSize(domainName, columnSize.ToString());
            }
            return columnSize;
        }

        private object GetPrecision(string domainName, object precision)
        {
            object result = DBNull.Value;
            // Precision is kept only for decimal types. For all other types the result is DBNull.
            if (Utility.IsDecimal(domainName))
            {
                return precision;
            }
            return result;
        }

        private object GetScale(string domainName, object scale)
        {
            object result = DBNull.Value;
            // Scale follows the same rule as precision: it is kept for decimal types and is DBNull
            // otherwise.
            if (Utility.IsDecimal(domainName))
            {
                return scale;
            }
            return result;
        }

        private object ConvertYNToBool(object val)
        {
            // "Y" in any case gives true, and any other string gives false. A non-string,
            // including DBNull, gives DBNull.
            if(val is string)
            {
                if ( ((string)val).Equals("Y", StringComparison.InvariantCultureIgnoreCase))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            return DBNull.Value;
        }

        private object ConvertTrueFalseToBool(object val)
        {
            // "TRUE" in any case gives true, and any other string, including "FALSE" or "", gives
            // false. A non-string, including DBNull, gives DBNull, so Boolean output columns stay
            // empty instead of false.
            if(val is string)
            {
                if ( ((string)val).Equals("TRUE", StringComparison.InvariantCultureIgnoreCase))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            return DBNull.Value;
        }
    }
}
