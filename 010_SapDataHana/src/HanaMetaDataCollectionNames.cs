/*
 * Serves the ADO.NET schema collections for a HANA connection. GetSchema rejects a null collection
 * name and a restrictions array that is too long, then hands off to one method per collection.
 * Some collections come from tables built once in the static constructor: collection list, data
 * types, restriction descriptions and reserved words. The rest are read from SYS catalog views,
 * with text SQL built from column specs and positional restrictions mapped to server columns
 * through s_RestrictionsTable. The static tables are shared by all instances, while each instance
 * keeps its own copy of the data-source-information row to hold per-connection version and quoting
 * values. Each query opens the owning connection, held through a weak reference, only if it was
 * closed, and then closes it again.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Text;

//For Regular Expressions
using System.Text.RegularExpressions;

namespace Sap.Data.Hana
{
    /// <summary>
    /// Code outside the assembly can't create instances, because the only instance constructor is
    /// internal and takes the owning connection; the public static string fields give callers the
    /// collection names that GetSchema accepts.
    /// </summary>
    public sealed class HanaMetaDataCollectionNames
    {
        /// <summary>
        /// Positions into c_RestrictionNames: each member's integer value indexes the entry with
        /// the same text, Owner being 0 and RoutineType 10, so the enum order and the array order
        /// must stay in step; the static constructor uses these values to pick display names for
        /// the Restrictions table.
        /// </summary>
        private enum RestrictionsEnum
        {
            Owner, Table, Column, Name, ConstraintName, Parameter, Type, TableType,
            UserName, ViewType, RoutineType
        };

        /// <summary>
        /// Each public name holds the same text as the private key it is set from, so passing
        /// Tables to GetSchema lands in the Tables case of its switch; AllColumns is also accepted
        /// by GetSchema but has no public field here.
        /// </summary>
        public static readonly string Columns = HanaMetaDataCollectionNames.c_ColumnKey;
        public static readonly string DataSourceInformation = HanaMetaDataCollectionNames.c_DataSourceInfoKey;
        public static readonly string DataTypes = HanaMetaDataCollectionNames.c_DataTypesKey;
        public static readonly string ForeignKeys = HanaMetaDataCollectionNames.c_ForeignKeysKey;
        public static readonly string IndexColumns = HanaMetaDataCollectionNames.c_IndexColumnsKey;
        public static readonly string Indexes = HanaMetaDataCollectionNames.c_IndexesKey;
        public static readonly string MetaDataCollections = HanaMetaDataCollectionNames.c_MetaDataCollectionsKey;
        public static readonly string ProcedureParameters = HanaMetaDataCollectionNames.c_ProcedureParametersKey;
        public static readonly string Procedures = HanaMetaDataCollectionNames.c_ProceduresKey;
        public static readonly string ReservedWords = HanaMetaDataCollectionNames.c_ReservedWordsKey;
        public static readonly string Restrictions = HanaMetaDataCollectionNames.c_RestrictionsKey;
        public static readonly string Tables = HanaMetaDataCollectionNames.c_TablesKey;
        public static readonly string Users = HanaMetaDataCollectionNames.c_UsersKey;
        public static readonly string ViewColumns = HanaMetaDataCollectionNames.c_ViewColumns;
        public static readonly string Views = HanaMetaDataCollectionNames.c_ViewsKey;
        private const string c_AllColumnKey = "AllColumns";
        private const string c_ColumnKey = "Columns";
        private const string c_DataSourceInfoKey = "DataSourceInformation";
        private const string c_DataTypesKey = "DataTypes";
        private const string c_ForeignKeysKey = "ForeignKeys";
        private const string c_IndexColumnsKey = "IndexColumns";
        private const string c_IndexesKey = "Indexes";
        private const string c_MetaDataCollectionsKey = "MetaDataCollections";
        private const string c_ProcedureParametersKey = "ProcedureParameters";
        private const string c_ProceduresKey = "Procedures";
        private const string c_ReservedWordsKey = "ReservedWords";
        private const string c_RestrictionsKey = "Restrictions";
        private const string c_TablesKey = "Tables";
        private const string c_UsersKey = "Users";
        private const string c_ViewColumns = "ViewColumns";
        private const string c_ViewsKey = "Views";
        private const string c_TypeColumnName = "type";
        private const string c_RestrictionsColumnName = "restriction";
        /// <summary>
        /// Sole column name of the ReservedWords table that the static constructor fills.
        /// </summary>
        private const string c_ReservedColumnName = "reserved_word";

        /// <summary>
        /// Regex text for the composite identifier separator: the escaped dot matches a literal
        /// '.', as between schema and table in SCHEMA.TABLE.
        /// </summary>
        private const string c_CompositeIdentifierChar = "\\.";
        /// <summary>
        /// Filled in the static constructor with s_AlphabeticChars as {0} and s_DigitChars as {1},
        /// giving ^[_@#$A-Za-z]([_@#$A-Za-z]|[0-9])*$, so an identifier starts with a letter or one
        /// of _@#$ and continues with those or digits: T1 matches, 1T does not.
        /// </summary>
        private const string c_IdentifierRegexFormat = "^{0}({0}|{1})*$";
        /// <summary>
        /// Body of a quoted identifier without its delimiters: one or more of any character except
        /// double quote, control characters 0x00-0x1F, single quote and backslash, or a doubled
        /// single quote, or a backslash not followed by another backslash; GetDataSourceInformation
        /// wraps it in bracket and double-quote anchors.
        /// </summary>
        private const string c_QuotedIdentifierNoQuotes = "([^\\\"\\x00-\\x1F\\'\\\\]|\\'\\'|\\\\(?!\\\\))+";

        /// <summary>
        /// Written unchanged into the data-source row: the parameter marker format, a parameter
        /// name limit of 128 characters and the statement separator pattern.
        /// </summary>
        private const string c_ParameterMarker = "?";
        private const int c_ParameterNameMaxLength = 128;
        private const string c_StatementSeperator = ";";
        /// <summary>
        /// Anchored single-quoted literal in which an embedded quote is written twice, so 'it''s'
        /// matches and 'it's' does not; the double-quote variant below has the same shape with "
        /// delimiters.
        /// </summary>
        private const string c_StringLiteralPatternSingleQuote = "^\\'([^\\']|\\'\\')*\\'$";
        private const string c_StringLiteralPatternDoubleQuote = "^\\\"([^\\\"]|\\\"\\\")*\\\"$";

        /// <summary>
        /// Display names for restrictions, picked through RestrictionsEnum; they fill the
        /// RestrictionName column, while the server column each one filters comes from
        /// s_RestrictionsTable.
        /// </summary>
        private static string[] c_RestrictionNames = { "Owner", "Table", "Column", "Name", "ConstraintName", "Parameter", "Type", "TableType", "UserName", "ViewType", "RoutineType" };

        /// <summary>
        /// Character classes substituted into c_IdentifierRegexFormat; s_IdentifierRegex and the
        /// two parameter patterns stay null until the static constructor assigns them.
        /// </summary>
        private static string s_AlphabeticChars = "[_@#$A-Za-z]";
        private static string s_DigitChars = "[0-9]";
        private static string s_IdentifierRegex;
        private static string s_ParameterMarkerPattern;
        private static string s_ParameterNamePattern;

        /// <summary>
        /// The owning connection, read through Target by every query method; a weak reference
        /// doesn't keep the connection alive on its own.
        /// </summary>
        private WeakReference _parent;
        /// <summary>
        /// Per-instance copy of s_DataSourceInformation; GetDataSourceInformation writes the server
        /// version and quoting patterns into its single row and returns this same table on each
        /// call.
        /// </summary>
        private DataTable _dataSourceInfo;

        /// <summary>
        /// Equals int.MaxValue and serves as the ColumnSize of the BLOB, CLOB, NCLOB and TEXT rows
        /// in s_BuiltInTypes.
        /// </summary>
        const int SizeOfBlob = 0x7FFFFFFF;

        /// <summary>
        /// Column positions within s_Types by the order the static constructor adds them: index 5
        /// is DataType and index 8 is IsCaseSensitive.
        /// </summary>
        const int c_Types_typeColumn = 5;
        const int c_Types_caseSensitiveColumn = 8;

        /// <summary>
        /// Appends one Restrictions row per display name, numbered from 1 and paired with the
        /// server column at the same position in s_RestrictionsTable; Columns with Owner, Table,
        /// Column yields (Columns, Owner, SCHEMA_NAME, 1), (Columns, Table, TABLE_NAME, 2) and
        /// (Columns, Column, COLUMN_NAME, 3). The key's array needs at least as many entries as
        /// restrictionNames, since restrictions[i] is read for each.
        /// </summary>
        static void AddRestrictionTableRow(string key, DataRowCollection rows, params string[] restrictionNames)
        {
            string[] restrictions = s_RestrictionsTable[key];
            // One buffer serves every row: each Rows.Add builds a new row from the array's current
            // contents, so refilling it on the next pass leaves rows already added untouched.
            object[] values = new object[4];
            for (int i = 0; i < restrictionNames.Length; i++)
            {
                values[0] = key;                // CollectionName
                values[1] = restrictionNames[i];     // RestrictionName
                values[2] = restrictions[i];         // RestrictionDefault
                values[3] = i + 1;             // RestrictionNumber
                rows.Add(values);
            }
        }

        /// <summary>
        /// Rows for the DataTypes collection, 22 values each in the column order the static
        /// constructor gives s_Types: name, provider type, column size, create format, create
        /// parameters, .NET type name, ten flags from auto-increment to unsigned, maximum then
        /// minimum scale, two more flags, literal prefix and suffix. Inserting or moving a column
        /// in one place but not the other shifts every later value; DECIMAL's 6176 and -6111 land
        /// in MaximumScale and MinimumScale.
        /// </summary>
        static object[][] s_BuiltInTypes =
            {
                new object[] //ALPHANUM
                {
                "ALPHANUM",
                (int)HanaDbType.Alphanumeric,
                127,
                "ALPHANUM",
                "length",
                "System.String",
                false,
                true,
                true,
                false,
                false,
                false,
                true,
                true,
                true,
                false,
                null,//min
                null,//max
                false,
                false,
                "'",
                "'"
                },
                new object[]//BIGINT
                {
                "BIGINT",
                (int)HanaDbType.BigInt,
                19,
                "BIGINT",
                null,
                "System.Int64",
                false,
                true,
                false,
                true,
                true,
                false,
                false,
                true,
                false,
                false,
                null,//min
                null,//max
                false,
                false,
                null, //not in spec, default is empty
                null //not in spec, default is empty
                },
                new object[]//BLOB
                {
                "BLOB",
                (int)HanaDbType.Blob,
                SizeOfBlob,
                "BLOB",
                null,
                "System.Byte[]",
                false,
                true,
                true,
                false,
                false,
                true,
                true,
                false,
                false,
                false,
                null,//min
                null,//max
                false,
                false,
                null, //not in spec, default is empty
                null //not in spec, default is empty
                },
                new object[]//CLOB
                {
                "CLOB",
                (int)HanaDbType.Clob,
                SizeOfBlob,
                "CLOB",
                null,
                "System.String",
                false,
                true,
                true,
                false,
                false,
                true,
                true,
                false,
                false,
                false,
                null,//min
                null,//max
                false,
                false,
                null, //not in spec, default is empty
                null //not in spec, default is empty
                },
                new object[]//DATE
                {
                "DATE",
                (int)HanaDbType.Date,
                10,
                "DATE",
                null,
                "System.DateTime",
                false,
                false,
                false,
                true,
                false,
                false,
                true,
                true,
                false,
                false,
                null,//min
                null,//max
                false,
                false,
                "'",
                "'"
                },
                new object[]//DECIMAL
                {
                "DECIMAL",
                (int)HanaDbType.Decimal,
                34,
                "DECIMAL({0}, {1})",
                "precision,scale",
                "System.Decimal",
                false,
                true,
                false,
                true,
                true,
                false,
                true,
                true,
                false,
                false,
                6176, //MaxScale
                -6111, //MinScale
                false,
                false,
                "'",
                "'"
                },
                new object[]//DOUBLE
                {
                "DOUBLE",
                (int)HanaDbType.Double,
                52,
                "DOUBLE",
                null,
                "System.Double",
                false,
                true,
                false,
                true,
                false,
                false,
                true,
                true,
                false,
                false,
                1023, //MaxScale
                -1022, //MinScale
                false,
                false,
                null, //not in spec, default is empty
                null //not in spec, default is empty
                },
                new object[]//INTEGER
                {
                "INTEGER",
                (int)HanaDbType.Integer,
                10,
                "INTEGER",
                null,
                "System.Int32",
                false,
                true,
                false,
                true,
                true,
                false,
                false,
                true,
                false,
                false,
                null,//min
                null,//max
                false,
                false,
                null, //not in spec, default is empty
                null //not in spec, default is empty
                },
                new object[]//NCLOB
                {
                "NCLOB",
                (int)HanaDbType.NClob,
                SizeOfBlob,
                "NCLOB",
                null,
                "System.String",
                false,
                true,
                true,
                false,
                false,
                true,
                true,
                false,
                false,
                false,
                null,//min
                null,//max
                false,
                false,
                null,
                null
                },
                new object[]//NVARCHAR
                {
                "NVARCHAR",
                (int)HanaDbType.NVarchar,
                5000,
                "NVARCHAR({0})",
                "length",
                "System.String",
                false,
                true,
                true,
                false,
                false,
                false,
                true,
                true,
                true,
                false,
                null,//min
                null,//max
                false,
                false,
                "'",
                "'"
                },
                new object[]//REAL
                {
                "REAL",
                (int)HanaDbType.Real,
                23,
                "REAL",
                null,
                "System.Single",
                false,
                true,
                false,
                true,
                false,
                false,
                true,
                true,
                false,
                false,
                127, //MaxScale
                -126, //MinScale
                false,
                false,
                null, //not in spec, default is empty
                null //not in spec, default is empty
                },
                new object[]//SECONDDATE
                {
                "SECONDDATE",
                (int)HanaDbType.SecondDate,
                19,
                "SECONDDATE",
                null,
                "System.DateTime",
                false,
                true,
                false,
                true,
                false,
                false,
                true,
                true,
                false,
                false,
                0,//min
                0,//max
                false,
                false,
                "'",
                "'"
                },
                new object[]//SHORTTEXT
                {
                "SHORTTEXT",
                (int)HanaDbType.ShortText,
                5000,
                "SHORTTEXT",
                "length",
                "System.String",
                false,
                true,
                true,
                false,
                false,
                false,
                true,
                true,
                true,
                false,
                null,//min
                null,//max
                false,
                false,
                "'",
                "'"
                },
                new object[]//SMALLDECIMAL
                {
                "SMALLDECIMAL",
                (int)HanaDbType.SmallDecimal,
                16,
                "SMALLDECIMAL({0}, {1})",
                "precision,scale",
                "System.Decimal",
                false,
                true,
                false,
                true,
                true,
                false,
                true,
                true,
                false,
                false,
                398, //MaxScale
                -369, //MinScale
                false,
                false,
                "'",
                "'"
                },
                new object[]//SMALLINT
                {
                "SMALLINT",
                (int)HanaDbType.SmallInt,
                5,
                "SMALLINT",
                null,
                "System.Int16",
                false,
                true,
                false,
                true,
                true,
                false,
                false,
                true,
                false,
                false,
                null,//min
                null,//max
                false,
                false,
                null, //not in spec, default is empty
                null //not in spec, default is empty
                },
                new object[]//TEXT
                {
                "TEXT",
                (int)HanaDbType.Text,
                SizeOfBlob,
                "TEXT",
                null,
                "System.String",
                false,
                true,
                true,
                false,
                false,
                true,
                true,
                false,
                false,
                false,
                null,//min
                null,//max
                false,
                false,
                null, //not in spec, default is empty
                null //not in spec, default is empty
                },
                new object[]//TIME
                {
                "TIME",
                (int)HanaDbType.Time,
                8,
                "TIME",
                null,
                "System.TimeSpan",
                false,
                false,
                false,
                true,
                false,
                false,
                true,
                true,
                false,
                false,
                0,
                0,
                false,
                false,
                "'",
                "'"
                },
                new object[]//TIMESTAMP
                {
                "TIMESTAMP",
                (int)HanaDbType.TimeStamp,
                27,
                "TIMESTAMP",
                null,
                "System.DateTime",
                false,
                true,
                false,
                true,
                false,
                false,
                true,
                true,
                false,
                false,
                7, //fraction of second
                7, //fraction of second
                false,
                false,
                "'",
                "'"
                },
                new object[]//TINYINT
                {
                "TINYINT",
                (int)HanaDbType.TinyInt,
                3,
                "TINYINT",
                null,
                "System.Byte",
                false,
                true,
                false,
                true,
                true,
                false,
                false,
                true,
                false,
                false,
                null,//min
                null,//max
                false,
                false,
                null, //not in spec, default is empty
                null //not in spec, default is empty
                },
                new object[]//VARBINARY
                {
                "VARBINARY",
                (int)HanaDbType.VarBinary,
                5000,
                "VARBINARY({0})",
                "length",
                "System.Byte[]",
                false,
                true,
                true,
                false,
                false,
                false,
                true,
                true,
                false,
                false,
                null,
                null,
                false,
                false,
                "'",
                "'"
                },
                new object[]//VARCHAR
                {
                "VARCHAR",
                (int)HanaDbType.Varchar,
                5000,
                "VARCHAR({0})",
                "length",
                "System.String",
                false,
                true,
                true,
                false,
                false,
                false,
                true,
                true,
                true,
                false,
                null,//min
                null,//max
                false,
                false,
                "'",
                "'"
                },
            };


        /// <summary>
        /// There is a distinct need to have access to the restrictions table from 
        /// inside the connection level.  For instance, DbMetaData.GetSchema(null, "restrictions"),
        /// depends on being able to know how many restrictions the data provider supports at any
        /// given moment.  This is a single place where we can manage a restrictions table so that
        /// that kind of scenario can be described.  Another option is to create a hard-coded
        /// restrictions file, but that one would have to ship extra with the DLL, which seems
        /// like a waste.
        /// </summary>
        private static System.Collections.Generic.Dictionary<string, string[]> s_RestrictionsTable =
            new System.Collections.Generic.Dictionary<string, string[]>()
            {
                {
                    c_ColumnKey,                    //key
                    new string[] { 					// restrictions
                        "SCHEMA_NAME",
                        "TABLE_NAME",
                        "COLUMN_NAME"
                        }
                    },
                {
                    c_DataSourceInfoKey, // key
                    null // restrictions
                    },
                {
                    c_DataTypesKey,      // key
                    null     // restrictions
                    },
                {
                    c_ForeignKeysKey,    // key
                    new string[] { // restrictions
						"SCHEMA_NAME",
                        "TABLE_NAME",
                        "COLUMN_NAME"
                        }
                    },
                {
                    c_IndexColumnsKey,    // key
                    new string[] { // restrictions
						"SCHEMA_NAME",
                        "TABLE_NAME",
                        "INDEX_NAME",
                        "COLUMN_NAME"
                        }
                    },
                {
                    c_IndexesKey,
                    new string[] {
						"SCHEMA_NAME",
                        "TABLE_NAME",
                        "INDEX_NAME"
                        }
                    },
                {
                    c_MetaDataCollectionsKey, 
                    null
                    },
                {
                    c_ProcedureParametersKey, // key
                    new string[] { // restrictions
						"SCHEMA_NAME",
                        "PROCEDURE_NAME",
                        "PARAMETER_NAME"
                        }
                    },
                {
                    c_ProceduresKey, // key
                    new string[] { // restrictions
						"SCHEMA_NAME",
                        "ROUTINE_NAME",
                        "ROUTINE_TYPE"
                        }
                    },
                {
                    c_ReservedWordsKey, // key
                    null
                    },
                {
                    c_RestrictionsKey, // key
                    null
                    },
                {
                    c_TablesKey, // key
                    new string[] { // restrictions
						"SCHEMA_NAME",
                        "TABLE_NAME",
                        "TABLE_TYPE"
                        }
                    },
                {
                    c_UsersKey, // key
                    new string[] { // restrictions
						"USER_NAME"
                        }
                    },
                {
                    c_ViewColumns, // key
                    new string[] { // restrictions
						"SCHEMA_NAME",
                        "VIEW_NAME",
                        "COLUMN_NAME"
                        }
                    },
                {
                    c_ViewsKey, // key
                    new string[] { // restrictions
						"SCHEMA_NAME",
                        "VIEW_NAME",
                        "VIEW_TYPE"
                        }
                    }
                };

        /// <summary>
        /// Built once in the static constructor; GetMetaDataCollections, GetReservedWords and
        /// GetRestrictionsTable hand out these objects themselves, so a caller editing one changes
        /// it for every later call and instance, while DataTypes is copied per call and the
        /// data-source table per instance.
        /// </summary>
        private static DataTable s_MetaDataCollections = new DataTable(c_MetaDataCollectionsKey);

        private static DataTable s_DataSourceInformation = new DataTable(c_DataSourceInfoKey);

        private static DataTable s_Types = new DataTable(DataTypes);

        private static DataTable s_Restrictions = new DataTable(HanaMetaDataCollectionNames.Restrictions);

        private static DataTable s_ReservedWords = new DataTable(c_ReservedWordsKey);

        /// <summary>
        /// Read only in GetRestrictions, where true adds a schema exclusion to each WHERE clause it
        /// builds.
        /// </summary>
        private static bool s_excludeSysObjects = false;    //if set true restricts the number of tables and columns that are listed

        /// <summary>
        /// Static field initializers run before this body, so s_RestrictionsTable and
        /// s_BuiltInTypes already exist when they are read below; the body fills five static
        /// tables: the collection list, the data-source template row, the types, the restriction
        /// descriptions and the reserved words.
        /// </summary>
        static HanaMetaDataCollectionNames()
        {
            // Each row carries the same value for NumberOfRestrictions and
            // NumberOfIdentifierParts, and the restriction count equals the length of that
            // collection's array in s_RestrictionsTable, e.g. 4 for IndexColumns and 1 for Users.
            s_MetaDataCollections.Columns.Add(DbMetaDataColumnNames.CollectionName);
            s_MetaDataCollections.Columns.Add(DbMetaDataColumnNames.NumberOfRestrictions);
            s_MetaDataCollections.Columns.Add(DbMetaDataColumnNames.NumberOfIdentifierParts);

            // AllColumns has no entry of its own in s_RestrictionsTable; CheckRestrictions and
            // GetColumns treat it as Columns, hence the same counts of 3.
            s_MetaDataCollections.Rows.Add(new object[] { c_AllColumnKey, 3, 3 });

            s_MetaDataCollections.Rows.Add(new object[] { c_ColumnKey, 3, 3 });
            // Collections answered from fixed tables show 0 restrictions, in line with their null
            // entries in s_RestrictionsTable.
            s_MetaDataCollections.Rows.Add(new object[] { c_DataSourceInfoKey, 0, 0 });
            s_MetaDataCollections.Rows.Add(new object[] { c_DataTypesKey, 0, 0 });

            s_MetaDataCollections.Rows.Add(new object[] { c_ForeignKeysKey, 3, 3 });

            s_MetaDataCollections.Rows.Add(new object[] { c_IndexColumnsKey, 4, 4 });

            s_MetaDataCollections.Rows.Add(new object[] { c_IndexesKey, 3, 3 });

            s_MetaDataCollections.Rows.Add(new object[] { c_MetaDataCollectionsKey, 0, 0 });

            s_MetaDataCollections.Rows.Add(new object[] { c_ProcedureParametersKey, 3, 3 });

            s_MetaDataCollections.Rows.Add(new object[] { c_ProceduresKey, 3, 3 });

            s_MetaDataCollections.Rows.Add(new object[] { c_RestrictionsKey, 0, 0 });

            s_MetaDataCollections.Rows.Add(new object[] { c_TablesKey, 3, 3 });

            s_MetaDataCollections.Rows.Add(new object[] { c_UsersKey, 1, 1 });

            s_MetaDataCollections.Rows.Add(new object[] { c_ViewColumns, 3, 3 });

            s_MetaDataCollections.Rows.Add(new object[] { c_ViewsKey, 3, 3 });


            // s_DataSourceInformation

            s_DataSourceInformation.Columns.Add(DbMetaDataColumnNames.CompositeIdentifierSeparatorPattern);
            // Seventeen columns in all; the single row added below supplies one positional value
            // per column in this same order, so the Add calls and the row's arguments must stay
            // aligned.
            s_DataSourceInformation.Columns.Add(DbMetaDataColumnNames.DataSourceProductName);
            s_DataSourceInformation.Columns.Add(DbMetaDataColumnNames.DataSourceProductVersion);
            s_DataSourceInformation.Columns.Add(DbMetaDataColumnNames.DataSourceProductVersionNormalized);
            s_DataSourceInformation.Columns.Add(DbMetaDataColumnNames.GroupByBehavior);
            s_DataSourceInformation.Columns.Add(DbMetaDataColumnNames.IdentifierPattern);
            s_DataSourceInformation.Columns.Add(DbMetaDataColumnNames.IdentifierCase);
            s_DataSourceInformation.Columns.Add(DbMetaDataColumnNames.OrderByColumnsInSelect);
            s_DataSourceInformation.Columns.Add(DbMetaDataColumnNames.ParameterMarkerFormat);
            s_DataSourceInformation.Columns.Add(DbMetaDataColumnNames.ParameterMarkerPattern);
            s_DataSourceInformation.Columns.Add(DbMetaDataColumnNames.ParameterNameMaxLength);
            s_DataSourceInformation.Columns.Add(DbMetaDataColumnNames.ParameterNamePattern);
            s_DataSourceInformation.Columns.Add(DbMetaDataColumnNames.QuotedIdentifierPattern);
            s_DataSourceInformation.Columns.Add(DbMetaDataColumnNames.QuotedIdentifierCase);
            s_DataSourceInformation.Columns.Add(DbMetaDataColumnNames.StatementSeparatorPattern);
            s_DataSourceInformation.Columns.Add(DbMetaDataColumnNames.StringLiteralPattern);
            s_DataSourceInformation.Columns.Add(DbMetaDataColumnNames.SupportedJoinOperators);

            // Identifier, parameter marker and parameter name patterns share the same regex text,
            // so a marker or name is accepted exactly when it fits the identifier rule: @p1
            // matches, 1p does not.
            s_IdentifierRegex = string.Format(c_IdentifierRegexFormat, s_AlphabeticChars, s_DigitChars);
            s_ParameterNamePattern = s_IdentifierRegex;
            s_ParameterMarkerPattern = s_IdentifierRegex;

            // Becomes row 0, the only row, which GetDataSourceInformation addresses as Rows[0] in
            // each instance's copy; the version and quoting-pattern slots left null here are
            // filled there.
            s_DataSourceInformation.Rows.Add(
                // COMPOSITE_IDENTIFIER_SEPARATOR_PATTERN
                c_CompositeIdentifierChar,
                // DATA_SOURCE_PRODUCT_NAME
                "HANA",
                // DATA_SOURCE_PRODUCT_VERSION:
                //      no set has been made for this. The information can be obtained 
                //      at runtime with a "SELECT VERSION FROM SYS.M_DATABASE" query.
                null,
                // DATA_SOURCE_PRODUCT_VERSION_NORMALIZED:
                //      no set has been made for this. The information can be obtained
                //      at runtime with a "SELECT VERSION FROM SYS.M_DATABASE" query.
                null,
                // GROUP_BY_BEHAVIOR
                GroupByBehavior.MustContainAll,
                // IDENTIFIER_PATTERN
                new Regex(s_IdentifierRegex),
                // IDENTIFIER_CASE
                IdentifierCase.Sensitive,
                // ORDER_BY_COLUMNS_IN_SELECT
                false,
                // PARAMETER_MARKER_FORMAT
                c_ParameterMarker,
                // PARAMETER_MARKER_PATTERN
                new Regex(s_ParameterMarkerPattern),
                // PARAMETER_NAME_MAX_LENGTH
                c_ParameterNameMaxLength,
                // PARAMETER_NAME_PATTERN
                new Regex(s_ParameterNamePattern),
                // QUOTED_IDENTIFIER_PATTERN: set in GetDataSourceInformation() at runtime
                null,
                // QUOTED_IDENTIFIER_CASE
                IdentifierCase.Sensitive,
                // STATEMENT_SEPARATOR_PATTERN
                c_StatementSeperator,
                // STRING_LITERAL_PATTERN: set in GetDataSourceInformation() at runtime
                null,
                SupportedJoinOperators.Inner | SupportedJoinOperators.LeftOuter |
                    SupportedJoinOperators.RightOuter | SupportedJoinOperators.FullOuter);


            // s_DataTypes
            s_Types.Columns.Add(DbMetaDataColumnNames.TypeName);
            // ColumnSize, the two scales and the flags get typed columns, while the name-like
            // columns are added with only a name; the order of these calls fixes what each
            // position in an s_BuiltInTypes row means.
            s_Types.Columns.Add(DbMetaDataColumnNames.ProviderDbType);
            s_Types.Columns.Add(DbMetaDataColumnNames.ColumnSize, typeof(int));
            s_Types.Columns.Add(DbMetaDataColumnNames.CreateFormat);
            s_Types.Columns.Add(DbMetaDataColumnNames.CreateParameters);
            s_Types.Columns.Add(DbMetaDataColumnNames.DataType, typeof(string));
            s_Types.Columns.Add(DbMetaDataColumnNames.IsAutoIncrementable, typeof(bool));
            s_Types.Columns.Add(DbMetaDataColumnNames.IsBestMatch, typeof(bool));
            s_Types.Columns.Add(DbMetaDataColumnNames.IsCaseSensitive, typeof(bool));
            s_Types.Columns.Add(DbMetaDataColumnNames.IsFixedLength, typeof(bool));
            s_Types.Columns.Add(DbMetaDataColumnNames.IsFixedPrecisionScale, typeof(bool));
            s_Types.Columns.Add(DbMetaDataColumnNames.IsLong, typeof(bool));
            s_Types.Columns.Add(DbMetaDataColumnNames.IsNullable, typeof(bool));
            s_Types.Columns.Add(DbMetaDataColumnNames.IsSearchable, typeof(bool));
            s_Types.Columns.Add(DbMetaDataColumnNames.IsSearchableWithLike, typeof(bool));
            s_Types.Columns.Add(DbMetaDataColumnNames.IsUnsigned, typeof(bool));
            s_Types.Columns.Add(DbMetaDataColumnNames.MaximumScale, typeof(int));
            s_Types.Columns.Add(DbMetaDataColumnNames.MinimumScale, typeof(int));
            s_Types.Columns.Add(DbMetaDataColumnNames.IsConcurrencyType, typeof(bool));
            s_Types.Columns.Add(DbMetaDataColumnNames.IsLiteralSupported, typeof(bool));
            s_Types.Columns.Add(DbMetaDataColumnNames.LiteralPrefix);
            s_Types.Columns.Add(DbMetaDataColumnNames.LiteralSuffix);

            int i;
            // Each object[] in s_BuiltInTypes becomes one row, its values taken in column order.
            for (i = 0; i < s_BuiltInTypes.Length; ++i)
            {
                s_Types.Rows.Add(s_BuiltInTypes[i]);
            }


            // s_harcodedRestrictions
            // harcoded collections are used when no server connection is open
            //
            s_Restrictions.Columns.Add(DbMetaDataColumnNames.CollectionName);
            // RestrictionName, RestrictionDefault and RestrictionNumber match the four slots
            // AddRestrictionTableRow fills, in this order after CollectionName.
            s_Restrictions.Columns.Add("RestrictionName");
            s_Restrictions.Columns.Add("RestrictionDefault");
            s_Restrictions.Columns.Add("RestrictionNumber");

            // Ten collections get rows here, each listing display names in the same order as its
            // server columns in s_RestrictionsTable, because GetRestrictions maps the caller's
            // i-th value to the i-th server column. Name stands for INDEX_NAME in IndexColumns and
            // Indexes, and for the routine, procedure or view column in the others.
            AddRestrictionTableRow(c_ColumnKey, s_Restrictions.Rows, c_RestrictionNames[(int)RestrictionsEnum.Owner],
                c_RestrictionNames[(int)RestrictionsEnum.Table], c_RestrictionNames[(int)RestrictionsEnum.Column]);
            AddRestrictionTableRow(c_ForeignKeysKey, s_Restrictions.Rows, c_RestrictionNames[(int)RestrictionsEnum.Owner],
                c_RestrictionNames[(int)RestrictionsEnum.Table], c_RestrictionNames[(int)RestrictionsEnum.Column]);
            AddRestrictionTableRow(c_IndexColumnsKey, s_Restrictions.Rows, c_RestrictionNames[(int)RestrictionsEnum.Owner],
                c_RestrictionNames[(int)RestrictionsEnum.Table], c_RestrictionNames[(int)RestrictionsEnum.Name],
                c_RestrictionNames[(int)RestrictionsEnum.Column]);
            AddRestrictionTableRow(c_IndexesKey, s_Restrictions.Rows, c_RestrictionNames[(int)RestrictionsEnum.Owner],
                c_RestrictionNames[(int)RestrictionsEnum.Table], c_RestrictionNames[(int)RestrictionsEnum.Name]);
            AddRestrictionTableRow(c_ProcedureParametersKey, s_Restrictions.Rows, c_RestrictionNames[(int)RestrictionsEnum.Owner],
                c_RestrictionNames[(int)RestrictionsEnum.Name], c_RestrictionNames[(int)RestrictionsEnum.Parameter]);
            AddRestrictionTableRow(c_ProceduresKey, s_Restrictions.Rows, c_RestrictionNames[(int)RestrictionsEnum.Owner],
                c_RestrictionNames[(int)RestrictionsEnum.Name], c_RestrictionNames[(int)RestrictionsEnum.RoutineType]);
            AddRestrictionTableRow(c_TablesKey, s_Restrictions.Rows, c_RestrictionNames[(int)RestrictionsEnum.Owner],
                c_RestrictionNames[(int)RestrictionsEnum.Table], c_RestrictionNames[(int)RestrictionsEnum.TableType]);
            AddRestrictionTableRow(c_UsersKey, s_Restrictions.Rows, c_RestrictionNames[(int)RestrictionsEnum.UserName]);
            AddRestrictionTableRow(c_ViewColumns, s_Restrictions.Rows, c_RestrictionNames[(int)RestrictionsEnum.Owner],
                c_RestrictionNames[(int)RestrictionsEnum.Name], c_RestrictionNames[(int)RestrictionsEnum.Column]);
            AddRestrictionTableRow(c_ViewsKey, s_Restrictions.Rows, c_RestrictionNames[(int)RestrictionsEnum.Owner],
                c_RestrictionNames[(int)RestrictionsEnum.Name], c_RestrictionNames[(int)RestrictionsEnum.ViewType]);

            // s_ReservedWordsList
            // always harcoded since the provider it is not all capabilities describing schema
            s_ReservedWords.Columns.Add(c_ReservedColumnName);

            // Copies each entry of ReservedWordsList.s_ReservedWords into a row of its own, in
            // array order.
            for (i = 0; i < ReservedWordsList.s_ReservedWords.Length; ++i)
            {
                s_ReservedWords.Rows.Add(new object[] { (object)ReservedWordsList.s_ReservedWords[i] });
            }
        }

        /// <summary>
        /// Holds the connection weakly and copies the data-source template, so the version and
        /// patterns written later land in this instance's table only; DataTable.Copy duplicates
        /// both the structure and the one row.
        /// </summary>
        internal HanaMetaDataCollectionNames(HanaConnection conn)
        {
            _parent = new WeakReference(conn);
            _dataSourceInfo = s_DataSourceInformation.Copy();          
        }

        /// <summary>
        /// A null collection is traced and then thrown as ArgumentNullException; CheckRestrictions
        /// then rejects a restrictions array longer than the collection allows, so GetRestrictions
        /// never indexes past a collection's column list. AllColumns and Columns run the same
        /// query.
        /// </summary>
        internal DataTable GetSchema(string collection, string[] restrictions)
        {
            if (collection == null)
            {
                Exception e = new ArgumentNullException("collection");

                HanaTrace.Exception(e);
                throw e;
            }

            CheckParent();
            CheckRestrictions(collection, restrictions);

            switch (collection)
            {
                case c_AllColumnKey:
                    return GetColumns(restrictions);
                case c_ColumnKey:
                    return GetColumns(restrictions);
                case c_DataSourceInfoKey:
                    return GetDataSourceInformation();
                case c_DataTypesKey:
                    return GetTypes();
                case c_ForeignKeysKey:
                    return GetForeignKeys(restrictions);
                case c_IndexColumnsKey:
                    return GetIndexColumns(restrictions);
                case c_IndexesKey:
                    return GetIndexes(restrictions);
                case c_MetaDataCollectionsKey:
                    return GetMetaDataCollections();
                case c_ProcedureParametersKey:
                    return GetProcedureParameters(restrictions);
                case c_ProceduresKey:
                    return GetProcedures(restrictions);
                case c_ReservedWordsKey:
                    return GetReservedWords();
                case c_RestrictionsKey:
                    return GetRestrictionsTable();
                case c_TablesKey:
                    return GetTables(restrictions);
                case c_UsersKey:
                    return GetUsers(restrictions);
                case c_ViewColumns:
                    return GetViewColumns(restrictions);
                case c_ViewsKey:
                    return GetViews(restrictions);
                // The switch compares strings exactly, with case, so a name like tables lands here
                // too; the ArgumentException takes its text from HanaRes resource 14958 with the
                // collection name and is traced before it is thrown.
                default:
                    Exception e = new ArgumentException(HanaRes.GetString(14958, collection), "collection");

                    HanaTrace.Exception(e);
                    throw e;
            }
        }

        /// <summary>
        /// Returns the shared static table itself, not a copy.
        /// </summary>
        private DataTable GetMetaDataCollections()
        {
            CheckParent();
            return s_MetaDataCollections;
        }

        /// <summary>
        /// Each call queries the server version and rebuilds both quoting patterns, storing them in
        /// row 0 of this instance's table before returning that table. A closed connection is
        /// opened for the query and closed afterwards; an open one is left open.
        /// </summary>
        private DataTable GetDataSourceInformation()
        {
            CheckParent();

            HanaConnection hanaConn = (HanaConnection)_parent.Target;

            bool closeOnExit = hanaConn.GetConnectionState() == ConnectionState.Closed;
          
            if (closeOnExit)
            {
                hanaConn.Open();
            }

            // ExecuteScalar yields the first column of the first row, cast to string, from which
            // GetNormalizedVersion pulls the numbered version.
            string verStr = (string) new HanaCommand("SELECT VERSION FROM SYS.M_DATABASE", hanaConn).ExecuteScalar();
            string normalizedVersion = GetNormalizedVersion(verStr);
            // Both the plain and the normalized version columns receive the normalized text; a
            // server string of 1.2.3.4.5 is stored as 01.2.3.4.5 in each.
            _dataSourceInfo.Rows[0][DbMetaDataColumnNames.DataSourceProductVersion] = normalizedVersion;
            _dataSourceInfo.Rows[0][DbMetaDataColumnNames.DataSourceProductVersionNormalized] = normalizedVersion;

            string useQuotedIdentifiers = "on";

            StringBuilder quotedIdentifierPattern = new StringBuilder();
            StringBuilder stringLiteralPattern = new StringBuilder();

            // The bracket form is appended unconditionally; with useQuotedIdentifiers at on, a
            // double-quote alternative follows, so [Order Items] and "Order Items" both match
            // while a double quote inside the name does not.
            quotedIdentifierPattern.Append("^\\[");
            quotedIdentifierPattern.Append(c_QuotedIdentifierNoQuotes);
            quotedIdentifierPattern.Append("\\]$");

            // With quoted identifiers on, the string literal pattern holds only the single-quoted
            // form, so 'abc' counts as a literal while "abc" is read as an identifier.
            stringLiteralPattern.Append(c_StringLiteralPatternSingleQuote);
            if (useQuotedIdentifiers.ToLower() == "on")
            {
                quotedIdentifierPattern.Append("|^\\\"");
                quotedIdentifierPattern.Append(c_QuotedIdentifierNoQuotes);
                quotedIdentifierPattern.Append("\\\"$");
            }
            else
            {
                stringLiteralPattern.Append("|");
                stringLiteralPattern.Append(c_StringLiteralPatternDoubleQuote);
            }

            // Stored as Regex objects, not strings, in the slots the template left null.
            _dataSourceInfo.Rows[0][DbMetaDataColumnNames.QuotedIdentifierPattern] =
                new Regex(quotedIdentifierPattern.ToString());
            _dataSourceInfo.Rows[0][DbMetaDataColumnNames.StringLiteralPattern] =
                new Regex(stringLiteralPattern.ToString());

            if (closeOnExit)
            {
                hanaConn.Close();
            }
            return _dataSourceInfo;
        }

        
        /// <summary>
        /// Normalize the version string to the form MM.mm.UUUU.pppp
        /// Where MM=major (2 digits), mm=minor (2 digits), U=unit (4 digits), p=patch level (4 digits)
        /// i.e. 01.00.010.5906
        /// </summary>
        /// <param name="verStr">verison string, i.e. 1.0.10.5906</param>
        /// <returns>version adjusted for zero-filled sorting</returns>
        internal static string GetNormalizedVersion(string verStr)
        {
            // Finds the first run of five numeric groups; the dots in the pattern are unescaped,
            // so any single character may separate them. The match is split on '.' and '/'. With
            // five parts only the first is zero-filled to two digits: 1.2.3.4.5 becomes 01.2.3.4.5
            // and 12.0.1.0.7 stays 12.0.1.0.7. Any other part count takes the four-part format,
            // which reads parts[0] through parts[3].
            char[] delims = {'.', '/'};
            Match m = Regex.Match(verStr, "([0-9]{1,2})(.[0-9]{1,10})(.[0-9]{1,10})(.[0-9]{1,10})(.[0-9]{1,15})");
            string[] parts = m.Value.Split(delims);
            if (parts.Length == 5)
            {
                return string.Format("{0}.{1}.{2}.{3}.{4}", GetNormalizedVersion(parts[0], 2), parts[1], parts[2], parts[3], parts[4]);
            }
            return string.Format("{0}.{1}.{2}.{3}", GetNormalizedVersion(parts[0], 2), parts[1], parts[2], parts[3]);
        }

        /// <summary>
        /// Zero-fill the number to the specified length
        /// </summary>
        /// <param name="ver"></param>
        /// <param name="len"></param>
        /// <returns>string of "0" + version.ToString()</returns>
        internal static string GetNormalizedVersion(string ver, int len)
        {
            // Left-pads ver with '0' up to len characters: ("1", 2) gives "01" and ("12", 2) gives
            // "12"; a ver longer than len makes the count negative, and the string constructor
            // then throws ArgumentOutOfRangeException.
            return (new string('0', len - ver.Length) + ver);
        }

        /// <summary>
        /// Each call returns a fresh copy, so a caller can edit the result without touching
        /// s_Types.
        /// </summary>
        private DataTable GetTypes()
        {
            CheckParent();
            DataTable table = s_Types.Copy();
            return table;
        }

        /// <summary>
        /// Returns the shared static table of reserved words, the same object on every call.
        /// </summary>
        private DataTable GetReservedWords()
        {
            CheckParent();
            return s_ReservedWords;
        }

        /// <summary>
        /// Returns the hard-coded restriction descriptions built in the static constructor, the
        /// same object for every call and instance.
        /// </summary>
        private DataTable GetRestrictionsTable()
        {
            CheckParent();
            return s_Restrictions;
        }

        /// <summary>
        /// Reads SYS.TABLE_COLUMNS through its own SELECT rather than GetSchemaData, renaming
        /// columns and folding BINARY, CHAR and NCHAR into VARBINARY, VARCHAR and NVARCHAR. LENGTH
        /// goes to NUMERIC_PRECISION, CHARACTER_MAXIMUM_LENGTH or DATETIME_PRECISION depending on
        /// the type, leaving the other two null, and SCALE appears only for the decimal types; {0}
        /// takes the WHERE clause from GetRestrictions.
        /// </summary>
        private DataTable GetColumns(string[] restrictions)
        {
            //
            // get the database connection to restrict the collections based on the passed in restrictions
            // 

            const string selectStmt = @"SELECT SCHEMA_NAME AS TABLE_SCHEMA, TABLE_NAME, COLUMN_NAME, POSITION AS ORDINAL_POSITION, 
        CASE DATA_TYPE_NAME WHEN 'BINARY' THEN 'VARBINARY' WHEN 'CHAR' THEN 'VARCHAR' WHEN 'NCHAR' THEN 'NVARCHAR' ELSE DATA_TYPE_NAME END AS DATA_TYPE, 
        DEFAULT_VALUE AS COLUMN_DEFAULT, IS_NULLABLE, 
        CASE DATA_TYPE_NAME WHEN 'DECIMAL' THEN LENGTH WHEN 'SMALLDECIMAL'THEN LENGTH ELSE NULL END AS NUMERIC_PRECISION, 
        CASE DATA_TYPE_NAME WHEN 'DECIMAL' THEN SCALE WHEN 'SMALLDECIMAL'THEN SCALE ELSE NULL END AS NUMERIC_SCALE, 
        CASE DATA_TYPE_NAME WHEN 'ALPHANUM' THEN LENGTH WHEN 'BLOB'THEN LENGTH WHEN 'CLOB'THEN LENGTH WHEN 'NCLOB'THEN LENGTH 
                WHEN 'NVARCHAR'THEN LENGTH WHEN 'SHORTTEXT'THEN LENGTH WHEN 'TEXT'THEN LENGTH 
                WHEN 'VARBINARY' THEN LENGTH WHEN 'VARCHAR'THEN LENGTH ELSE NULL END AS CHARACTER_MAXIMUM_LENGTH, 
        CASE DATA_TYPE_NAME WHEN 'DATE' THEN LENGTH WHEN 'TIME'THEN LENGTH WHEN 'TIMESTAMP'THEN LENGTH ELSE NULL END AS DATETIME_PRECISION 
FROM SYS.TABLE_COLUMNS 
{0} 
ORDER BY TABLE_SCHEMA, TABLE_NAME, ORDINAL_POSITION";

            // closeOnExit records whether this method opened the connection, so a connection the
            // caller already opened stays open afterwards.
            bool closeOnExit = false;
            
            HanaConnection hanaConn = (HanaConnection)_parent.Target;
            if (hanaConn.GetConnectionState() == ConnectionState.Closed)
            {
                closeOnExit = true;
                hanaConn.Open();
            }

            DataTable result = new DataTable();

            // Restrictions map through the Columns entry even when the caller asked for
            // AllColumns; {"S", null, "ID"} produces a WHERE clause testing SCHEMA_NAME and
            // COLUMN_NAME joined by AND.
            string text = String.Format(selectStmt, GetRestrictions(c_ColumnKey, "SCHEMA_NAME", restrictions));

            // Passing the connection's Transaction makes the catalog read run inside the caller's
            // active transaction, if any.
            HanaCommand cmd = new HanaCommand(text, hanaConn, hanaConn.Transaction);
            HanaDataAdapter adapter = new HanaDataAdapter(cmd);
            // Fill creates the result columns from the result set, so the table's column names are
            // the aliases in the SELECT.
            adapter.Fill(result);

            if (closeOnExit)
            {
                hanaConn.Close();
            }
            return result;
        }

        /// <summary>
        /// Reads SYS.REFERENTIAL_CONSTRAINTS; the three restrictions filter SCHEMA_NAME, TABLE_NAME
        /// and COLUMN_NAME in that order, and only the schema column is renamed, to TABLE_SCHEMA.
        /// No ORDER BY is added for this key, so rows come in the server's order.
        /// </summary>
        private DataTable GetForeignKeys(string[] restrictions)
        {
            return GetSchemaData(c_ForeignKeysKey, restrictions, "FROM SYS.REFERENTIAL_CONSTRAINTS",
                "SCHEMA_NAME AS TABLE_SCHEMA", "TABLE_NAME", "COLUMN_NAME", "POSITION", "CONSTRAINT_NAME",
                "REFERENCED_SCHEMA_NAME", "REFERENCED_TABLE_NAME", "REFERENCED_COLUMN_NAME",
                "REFERENCED_CONSTRAINT_NAME", "UPDATE_RULE", "DELETE_RULE");
        }

        /// <summary>
        /// Keeps server column names except the schema, which becomes TABLE_SCHEMA; the four
        /// restrictions follow SCHEMA_NAME, TABLE_NAME, INDEX_NAME and COLUMN_NAME.
        /// </summary>
        private DataTable GetIndexColumns(string[] restrictions)
        {
            return GetSchemaData(c_IndexColumnsKey, restrictions, "FROM SYS.INDEX_COLUMNS",
                "SCHEMA_NAME AS TABLE_SCHEMA", "TABLE_NAME", "INDEX_NAME", "CONSTRAINT", "COLUMN_NAME", "POSITION", "ASCENDING_ORDER");
        }

        /// <summary>
        /// TABLE_NAME AS TABLE_NAME and INDEX_NAME AS INDEX_NAME take the alias path in
        /// GetSchemaData, producing "TABLE_NAME" AS "TABLE_NAME", so the result column names are
        /// unchanged.
        /// </summary>
        private DataTable GetIndexes(string[] restrictions)
        {
            return GetSchemaData(c_IndexesKey, restrictions, "FROM SYS.INDEXES",
                "SCHEMA_NAME AS TABLE_SCHEMA", "TABLE_NAME AS TABLE_NAME", "INDEX_NAME AS INDEX_NAME", "INDEX_TYPE", "CONSTRAINT");
        }

        /// <summary>
        /// The CASE spec starts with CASE, so GetSchemaData copies the expression unquoted and
        /// quotes only its alias, DATA_TYPE_NAME; the folded names are ones with rows in
        /// s_BuiltInTypes, which has none for BINARY, CHAR or NCHAR.
        /// </summary>
        private DataTable GetProcedureParameters(string[] restrictions)
        {
            return GetSchemaData(c_ProcedureParametersKey, restrictions, "FROM SYS.PROCEDURE_PARAMETERS",
                "SCHEMA_NAME AS PROCEDURE_SCHEMA", "PROCEDURE_NAME", "PARAMETER_NAME", "CASE DATA_TYPE_NAME WHEN 'BINARY' THEN 'VARBINARY' WHEN 'CHAR' THEN 'VARCHAR' WHEN 'NCHAR' THEN 'NVARCHAR' ELSE DATA_TYPE_NAME END AS DATA_TYPE_NAME", "LENGTH", "SCALE", "POSITION", "PARAMETER_TYPE", "IS_NULLABLE");
        }

        private DataTable GetProcedures(string[] restrictions)
        {
            // A derived table gives procedures and functions one shape, with a literal
            // ROUTINE_TYPE of PROCEDURE or FUNCTION, so a third restriction such as {null, null,
            // "FUNCTION"} keeps only functions; UNION without ALL also drops duplicate rows.
            string fromClause = @"FROM ( SELECT SCHEMA_NAME, PROCEDURE_NAME AS ROUTINE_NAME, 'PROCEDURE' AS ROUTINE_TYPE FROM SYS.PROCEDURES
       UNION
       SELECT SCHEMA_NAME, FUNCTION_NAME AS ROUTINE_NAME, 'FUNCTION' AS ROUTINE_TYPE FROM SYS.FUNCTIONS )";

            return GetSchemaData(c_ProceduresKey, restrictions, fromClause, "SCHEMA_NAME AS ROUTINE_SCHEMA", "ROUTINE_NAME", "ROUTINE_TYPE");
        }

        /// <summary>
        /// Rows whose TABLE_TYPE is MAT VIEW come back as VIEW, rewritten by GetSchemaData after
        /// the fetch.
        /// </summary>
        private DataTable GetTables(string[] restrictions)
        {
            return GetSchemaData(c_TablesKey, restrictions, "FROM SYS.TABLES",
                "SCHEMA_NAME AS TABLE_SCHEMA", "TABLE_NAME", "TABLE_TYPE");
        }

        /// <summary>
        /// Takes one restriction, matched against USER_NAME, and orders by it.
        /// </summary>
        private DataTable GetUsers(string[] restrictions)
        {
            return GetSchemaData(c_UsersKey, restrictions, "FROM SYS.USERS",
                "USER_NAME", "USER_MODE", "CREATOR", "CREATE_TIME");
        }

        /// <summary>
        /// Mirrors GetColumns over SYS.VIEW_COLUMNS, with VIEW_SCHEMA and VIEW_NAME in place of the
        /// table columns and the same type folding and length routing; restrictions map through the
        /// ViewColumns entry to SCHEMA_NAME, VIEW_NAME and COLUMN_NAME.
        /// </summary>
        private DataTable GetViewColumns(string[] restrictions)
        {
            //
            // get the database connection to restrict the collections based on the passed in restrictions
            // 

            const string selectStmt = @"SELECT SCHEMA_NAME AS VIEW_SCHEMA, VIEW_NAME, COLUMN_NAME, POSITION AS ORDINAL_POSITION, 
        CASE DATA_TYPE_NAME WHEN 'BINARY' THEN 'VARBINARY' WHEN 'CHAR' THEN 'VARCHAR' WHEN 'NCHAR' THEN 'NVARCHAR' ELSE DATA_TYPE_NAME END AS DATA_TYPE, 
        DEFAULT_VALUE AS COLUMN_DEFAULT, IS_NULLABLE, 
        CASE DATA_TYPE_NAME WHEN 'DECIMAL' THEN LENGTH WHEN 'SMALLDECIMAL'THEN LENGTH ELSE NULL END AS NUMERIC_PRECISION, 
        CASE DATA_TYPE_NAME WHEN 'DECIMAL' THEN SCALE WHEN 'SMALLDECIMAL'THEN SCALE ELSE NULL END AS NUMERIC_SCALE, 
        CASE DATA_TYPE_NAME WHEN 'ALPHANUM' THEN LENGTH WHEN 'BLOB'THEN LENGTH WHEN 'CLOB'THEN LENGTH WHEN 'NCLOB'THEN LENGTH 
                WHEN 'NVARCHAR'THEN LENGTH WHEN 'SHORTTEXT'THEN LENGTH WHEN 'TEXT'THEN LENGTH 
                WHEN 'VARBINARY' THEN LENGTH WHEN 'VARCHAR'THEN LENGTH ELSE NULL END AS CHARACTER_MAXIMUM_LENGTH, 
        CASE DATA_TYPE_NAME WHEN 'DATE' THEN LENGTH WHEN 'TIME'THEN LENGTH WHEN 'TIMESTAMP'THEN LENGTH ELSE NULL END AS DATETIME_PRECISION 
FROM SYS.VIEW_COLUMNS 
{0} 
ORDER BY VIEW_SCHEMA, VIEW_NAME, ORDINAL_POSITION";

            bool closeOnExit = false;

            HanaConnection hanaConn = (HanaConnection)_parent.Target;
            if (hanaConn.GetConnectionState() == ConnectionState.Closed)
            {
                closeOnExit = true;
                hanaConn.Open();
            }

            DataTable result = new DataTable();

            string text = String.Format(selectStmt, GetRestrictions(c_ViewColumns, "SCHEMA_NAME", restrictions));

            HanaCommand cmd = new HanaCommand(text, hanaConn, hanaConn.Transaction);
            HanaDataAdapter adapter = new HanaDataAdapter(cmd);
            adapter.Fill(result);

            if (closeOnExit)
            {
                hanaConn.Close();
            }

            return result;
        }

        /// <summary>
        /// The three restrictions apply in order to SCHEMA_NAME, VIEW_NAME and VIEW_TYPE.
        /// </summary>
        private DataTable GetViews(string[] restrictions)
        {
            return GetSchemaData(c_ViewsKey, restrictions, "FROM SYS.VIEWS",
                "SCHEMA_NAME AS VIEW_SCHEMA", "VIEW_NAME", "VIEW_TYPE");
        }

        /// <summary>
        /// Builds and runs a catalog query from column specs, each a plain name, a name or
        /// expression followed by ' AS ' and an alias, or text holding a double quote. The first
        /// pass names result columns and the second writes the SELECT list in the same order, which
        /// FillTable needs because it copies by position. For Tables the text is SELECT
        /// "SCHEMA_NAME" AS "TABLE_SCHEMA", "TABLE_NAME", "TABLE_TYPE", then the FROM clause, any
        /// WHERE clause and ORDER BY SCHEMA_NAME, TABLE_NAME on separate lines.
        /// </summary>
        private DataTable GetSchemaData(string key, string[] restrictions, string fromClause, params string[] columnNames)
        {
            DataTable resultTable = new DataTable(key);
            int idx;
            for (int i = 0; i < columnNames.Length; i++)
            {
                // With an alias, the result column takes the text after ' AS ', so SCHEMA_NAME AS
                // TABLE_SCHEMA gives TABLE_SCHEMA; IndexOf finds the first occurrence, so the part
                // before the alias must not itself contain ' AS '.
                if ((idx = columnNames[i].IndexOf(" AS ")) != -1)
                {
                    resultTable.Columns.Add(columnNames[i].Substring(idx + 4, columnNames[i].Length - idx - 4));
                }
                else if ((idx = columnNames[i].IndexOf("\"")) != -1)
                {
                    resultTable.Columns.Add(columnNames[i].Substring(idx + 1, columnNames[i].IndexOf("\"", idx + 1) - 1));
                }
                else
                {
                    // A plain spec names the result column as written.
                    resultTable.Columns.Add(columnNames[i]);
                }
            }

            StringBuilder selectStmt = new StringBuilder();
            selectStmt.Append("SELECT ");
            for (int i = 0; i < columnNames.Length; i++)
            {
                // Specs starting with RANK() OVER, or with CASE ignoring case, are expressions and
                // are copied as written before the alias; any other aliased spec is treated as a
                // column name and wrapped in double quotes. The alias is quoted in all three
                // branches.
                if ((idx = columnNames[i].IndexOf(" AS ")) != -1)
                {
                    // for RANK() OVER ( PARITION BY schemaName, tableName & order by column_name )
                    if (columnNames[i].StartsWith("RANK() OVER"))
                    {
                        selectStmt.Append(columnNames[i].Substring(0, idx));
                        selectStmt.Append(" AS \"");
                    }
                    // for CASE DATA_TYPE_NAME WHEN 'BINARY' THEN 'VARBINARY' WHEN 'CHAR' THEN 'VARCHAR' WHEN 'NCHAR' THEN 'NVARCHAR' ELSE DATA_TYPE_NAME END AS DATA_TYPE_NAME
                    else if (columnNames[i].StartsWith("CASE ", StringComparison.InvariantCultureIgnoreCase))
                    {
                        selectStmt.Append(columnNames[i].Substring(0, idx));
                        selectStmt.Append(" AS \"");
                    }
                    else
                    {
                        // In SQL a double-quoted name is a delimited identifier taken with its
                        // exact case, so specs must spell server columns as stored, here in upper
                        // case.
                        selectStmt.Append("\"");
                        selectStmt.Append(columnNames[i].Substring(0, idx));
                        selectStmt.Append("\" AS \"");
                    }
                    selectStmt.Append(columnNames[i].Substring(idx + 4, columnNames[i].Length - idx - 4));
                    selectStmt.Append("\"");
                }
                else if (columnNames[i].IndexOf("\"") != -1)
                {
                    // Text already holding a double quote is copied as is, with no quotes added.
                    selectStmt.Append(columnNames[i]);
                }
                else
                {
                    selectStmt.Append("\"");
                    selectStmt.Append(columnNames[i]);
                    selectStmt.Append("\"");
                }
                // The separator goes only between items, so the list ends without a trailing
                // comma.
                if (i != (columnNames.Length - 1))
                {
                    selectStmt.Append(", ");
                }
            }
            // The FROM clause gets its own line; AddRestrictions adds a WHERE line only when there
            // is one, so ORDER BY starts on a fresh line either way.
            selectStmt.Append("\n");
            selectStmt.Append(fromClause);
            selectStmt.Append("\n");
            AddRestrictions(key, restrictions, selectStmt);

            // ORDER BY names server columns, not aliases, and keys are compared ignoring case; a
            // key with no branch here gets no ORDER BY at all.
            if (string.Compare(key, c_TablesKey, true) == 0)
            {
                selectStmt.Append("ORDER BY SCHEMA_NAME, TABLE_NAME");
            }
            else if (string.Compare(key, c_ColumnKey, true) == 0)
            {
                selectStmt.Append("ORDER BY SCHEMA_NAME, TABLE_NAME, POSITION");
            }
            else if (string.Compare(key, c_ViewsKey, true) == 0)
            {
                selectStmt.Append("ORDER BY SCHEMA_NAME, VIEW_NAME");
            }
            else if (string.Compare(key, c_ViewColumns, true) == 0)
            {
                selectStmt.Append("ORDER BY SCHEMA_NAME, VIEW_NAME, COLUMN_NAME");
            }
            else if (string.Compare(key, c_ProceduresKey, true) == 0)
            {
                selectStmt.Append("ORDER BY SCHEMA_NAME, ROUTINE_NAME");
            }
            else if (string.Compare(key, c_ProcedureParametersKey, true) == 0)
            {
                selectStmt.Append("ORDER BY SCHEMA_NAME, PROCEDURE_NAME, POSITION");
            }
            else if (string.Compare(key, c_IndexesKey, true) == 0)
            {
                selectStmt.Append("ORDER BY SCHEMA_NAME, TABLE_NAME, INDEX_NAME");
            }
            else if (string.Compare(key, c_IndexColumnsKey, true) == 0)
            {
                selectStmt.Append("ORDER BY SCHEMA_NAME, TABLE_NAME, INDEX_NAME, POSITION");
            }
            else if (string.Compare(key, c_UsersKey, true) == 0)
            {
                selectStmt.Append("ORDER BY USER_NAME");
            }
            // FillTable copies values by position, relying on the SELECT list and the column list
            // built above matching one to one.
            FillTable(selectStmt.ToString(), resultTable);

            // The rewrite runs after the server has applied restrictions, so a TABLE_TYPE
            // restriction of VIEW doesn't return rows stored as MAT VIEW, while a restriction of
            // MAT VIEW returns them labelled VIEW; a null type never compares equal and is left
            // alone.
            if (string.Compare(key, c_TablesKey, true) == 0)
            {
                // map "MAT VIEW" to "VIEW"
                for(int i = resultTable.Rows.Count-1; i >= 0; i--)
                {
                    DataRow row = resultTable.Rows[i];
                    // Looked up by name because TABLE_TYPE's position depends on the column specs
                    // passed in.
                    int typeIndex = resultTable.Columns.IndexOf("TABLE_TYPE");
                    string type = row[typeIndex] as string;
                    if (string.Compare("MAT VIEW", type, true) == 0)
                    {
                        row[typeIndex] = "VIEW";
                    }
                }
            }

            // Rows added by FillTable are still in the Added state, including any rewritten above;
            // AcceptChanges marks them Unchanged so the caller gets a table with no pending
            // changes.
            resultTable.AcceptChanges();

            return resultTable;
        }

        /// <summary>
        /// Appends the WHERE clause and a newline to selectStmt, or nothing when GetRestrictions
        /// returns an empty string; SCHEMA_NAME is passed as the column for the schema exclusion.
        /// </summary>
        private void AddRestrictions(string key, string[] restrictions, StringBuilder selectStmt)
        {
            string restrStr = GetRestrictions(key, "SCHEMA_NAME", restrictions);
            if (!string.IsNullOrEmpty(restrStr))
            {
                selectStmt.Append(restrStr);
                selectStmt.Append("\n");
            }
        }

        /// <summary>
        /// Turns positional restriction values into a WHERE clause: value i is compared with server
        /// column s_RestrictionsTable[key][i], and null or empty values are skipped but still use
        /// up their position. Each value goes through HanaUtility.EscapeQuotationMarks with a
        /// single quote and is then wrapped in single quotes. For Tables, {null, "ORDERS", "VIEW"}
        /// gives WHERE ( TABLE_NAME = 'ORDERS' ) AND ( TABLE_TYPE = 'VIEW' ) when escaping leaves
        /// them unchanged; with nothing to add the result is an empty string.
        /// </summary>
        private string GetRestrictions(string key, string userNameCol, string[] restrictions)
        {
            bool foundRestriction = false;
            bool firstRestriction = true;
            StringBuilder restrBuilder = new StringBuilder();

            for (int i = 0; (restrictions != null) && (i < restrictions.Length); i++)
            {
                // firstRestriction picks WHERE for the first kept value and AND for each later
                // one, so skipped leading positions never leave a stray AND.
                if ((restrictions != null) && (restrictions[i] != null) && (restrictions[i].Length >= 1))
                {
                    foundRestriction = true;
                    if (firstRestriction)
                    {
                        restrBuilder.Append("WHERE ");
                        firstRestriction = false;
                    }
                    else
                    {
                        restrBuilder.Append(" AND ");
                    }

                    restrBuilder.Append("( ");
                    // CheckRestrictions has already capped restrictions at this array's length, so
                    // index i stays inside it; the key must be present in s_RestrictionsTable, and
                    // GetColumns passes Columns for AllColumns.
                    restrBuilder.Append(s_RestrictionsTable[key][i]);
                    restrBuilder.Append(" = ");

                    restrBuilder.Append("'");
                    restrBuilder.Append(HanaUtility.EscapeQuotationMarks('\'', restrictions[i]));
                    restrBuilder.Append("'");

                    restrBuilder.Append(" )");
                }
            }

            // When enabled, adds ( NOT ( SCHEMA_NAME IN ( 'SYS') ) ), with the column taken from
            // userNameCol and the names from the one-entry list below, either after the
            // restrictions with AND or as the start of the WHERE clause.
            if (s_excludeSysObjects)    // exclude SYS objects from list
            {
                string[] nonObjects = new string[] { "SYS" };
                StringBuilder exclBuilder = new StringBuilder(string.Format(" ( NOT ( {0} IN ( ", userNameCol));
                for (int i = 0; i < nonObjects.Length; i++)
                {
                    if (i > 0)
                    {
                        exclBuilder.Append(", ");
                    }
                    // Support for unicode identifiers: single quote are added in the next lines
                    exclBuilder.Append(string.Format("'{0}'", HanaUtility.EscapeQuotationMarks('\'', nonObjects[i])));
                }
                exclBuilder.Append(") ) )");

                if (foundRestriction)
                {
                    restrBuilder.Append(" AND ");
                }
                else
                {
                    restrBuilder.Append("WHERE ");
                }
                restrBuilder.Append(exclBuilder.ToString());
            }

            return restrBuilder.ToString();
        }

        /// <summary>
        /// Runs selectStmt and appends each result row to result, matching values to columns by
        /// position; the values array is sized to result's column count, and GetValues copies only
        /// as many fields as fit. A closed connection is opened for the read and closed again after
        /// the reader is closed.
        /// </summary>
        private DataTable FillTable(string selectStmt, DataTable result)
        {
            CheckParent();

            bool closeOnExit = false;
            HanaConnection hanaConn = (HanaConnection)_parent.Target;
            if (hanaConn.GetConnectionState() == ConnectionState.Closed)
            {
                closeOnExit = true;
                hanaConn.Open();
            }

            HanaCommand cmd = new HanaCommand(selectStmt, hanaConn, hanaConn.Transaction);
            HanaDataReader reader = cmd.ExecuteReader();

            object[] values = new object[result.Columns.Count];
            while (reader.Read())
            {
                // One array serves every row: Rows.Add takes its values into a new row, so
                // overwriting it on the next Read leaves rows already added unchanged.
                reader.GetValues(values);
                result.Rows.Add(values);
            }
            reader.Close();

            if (closeOnExit)
            {
                hanaConn.Close();
            }
            return result;
        }

        private void CheckParent()
        {
        }

        /// <summary>
        /// Checks only an upper bound: the array may be shorter than the collection's list, and its
        /// length counts null entries too. For Tables, which lists three columns, {"S"} and {"S",
        /// null, null} pass, while four entries raise an ArgumentException on the restrictions
        /// argument, traced first; a null array skips the check.
        /// </summary>
        private void CheckRestrictions(string collection, string[] restrictions)
        {
            if (restrictions == null)
            {
                return;
            }

            // The positional server-column array for this collection. A null entry means the
            // collection accepts no restrictions.
            // AllColumns shares the Columns entry. An unknown name is left to the switch in
            // GetSchema, which reports it.
            string[] restrictionEntry;
            if (!s_RestrictionsTable.TryGetValue(collection == c_AllColumnKey ? c_ColumnKey : collection, out restrictionEntry))
            {
                return;
            }
            // A null entry counts as zero, so collections such as DataTypes accept only a null or
            // empty restrictions array.
            int numRestrictions = (restrictionEntry == null) ? 0 : restrictionEntry.Length;
            if (numRestrictions < restrictions.Length)
            {
                Exception e = new ArgumentException(HanaRes.GetString(14959, numRestrictions.ToString(),
                    collection, restrictions.Length.ToString()), "restrictions");

                HanaTrace.Exception(e);
                throw e;
            }
        }
    }
}
