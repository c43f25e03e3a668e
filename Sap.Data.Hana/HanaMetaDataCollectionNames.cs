/*
 * Serves the schema collections of a HANA connection, following the DbConnection.GetSchema model.
 * A static constructor builds, once, shared tables for the collection list, a
 * data-source-information template, built-in data types, restrictions and reserved words. Each
 * instance holds a weak reference to its connection and its own copy of the data-source template.
 * GetSchema first checks the restriction count with CheckRestrictions, then dispatches on the
 * exact collection name. Fixed collections are answered from the static tables; catalog
 * collections turn restriction values into a WHERE clause through GetRestrictions and run SQL
 * against SYS views, opening the connection only when it is closed and closing it again
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Text.RegularExpressions;
using System.Data;
using System.Data.Common;
using Sap.Data.Hana;
namespace Sap.Data.Hana{
    /// <summary>
    /// Represents a list of collections that are exposed by SAP HANA
    /// </summary>    
    public sealed class HanaMetaDataCollectionNames
    {
        /// <summary>
        /// Enumeration that contains the HANA supported restrictions by name.
        /// Note that the column names have to match up with s_RestrictionNames
        /// </summary>
        enum RestrictionsEnum : int
        {
            /// <summary>
            /// Each value is a position in c_RestrictionNames, so the two lists must stay in the
            /// same order; for example, (int)RestrictionsEnum.TableType is 7, which selects
            /// "TableType".
            /// </summary>
            Owner = 0,
            Table = 1,
            Column = 2,
            Name = 3,
            ConstraintName = 4,
            Parameter = 5,
            Type = 6,
            TableType = 7,
            UserName = 8,
            ViewType = 9,
            RoutineType = 10
        }

        /// <summary>
        /// Keep an ordered list of restrictions for easy indexing
        /// </summary>
        private static string[] c_RestrictionNames = new string[] { "Owner", "Table", "Column", "Name", "ConstraintName", "Parameter", "Type", "TableType", "UserName", "ViewType", "RoutineType" };
        /// <summary>
        /// These keys are both the public collection names and the exact strings the GetSchema
        /// switch matches. AllColumns has no entry in s_RestrictionsTable; CheckRestrictions and
        /// GetColumns treat it as Columns.
        /// </summary>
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
        /// <summary>
        /// Used as the collection name and restrictions key for the view-column collection, the
        /// same way the other keys are.
        /// </summary>
        private const string c_ViewColumns = "ViewColumns";
        private const string c_ViewsKey = "Views";
        private const string c_TypeColumnName = "type";
        private const string c_RestrictionsColumnName = "restriction";
        /// <summary>
        /// Names the single column of the reserved-words table filled at the end of the static
        /// constructor.
        /// </summary>
        private const string c_ReservedColumnName = "reserved_word";
        /// <summary>
        /// A regex that matches one literal dot, reported as the separator between the parts of a
        /// composite name such as SCHEMA.TABLE.
        /// </summary>
        private const string c_CompositeIdentifierChar = "\\.";
        /// <summary>
        /// {0} is the class of allowed first characters and {1} the digits. With the values filled
        /// in by the static constructor the pattern is ^[_@#$A-Za-z]([_@#$A-Za-z]|[0-9])*$, so "T1"
        /// matches and "1T" does not.
        /// </summary>
        private const string c_IdentifierRegexFormat = "^{0}({0}|{1})*$";
        /// <summary>
        /// Body of a quoted identifier without its delimiters. It takes one or more of: any
        /// character other than a double quote, a control character 0x00-0x1F, a single quote or a
        /// backslash; a doubled single quote; or a backslash not followed by another backslash.
        /// GetDataSourceInformation wraps it in brackets or double quotes.
        /// </summary>
        private const string c_QuotedIdentifierNoQuotes = @"([^\""\x00-\x1F\'\\]|\'\'|\\(?!\\))+";

        /// <summary>
        /// Character classes inserted into c_IdentifierRegexFormat: the first set may start an
        /// identifier, and digits may follow it.
        /// </summary>
        private static string s_AlphabeticChars = "[_@#$A-Za-z]";
        private static string s_DigitChars = "[0-9]";
        /// <summary>
        /// Assigned in the static constructor, and reused there as both the parameter-marker and
        /// the parameter-name pattern.
        /// </summary>
        private static string s_IdentifierRegex;

        // HANA DB specific parameter marker
        private const string c_ParameterMarker = "?";
        /// <summary>
        /// Holds the same text as s_IdentifierRegex once the static constructor has run.
        /// </summary>
        private static string s_ParameterMarkerPattern;
        /// <summary>
        /// Reported as ParameterNameMaxLength in the data-source-information row.
        /// </summary>
        private const int c_ParameterNameMaxLength = 128;
        /// <summary>
        /// Set equal to s_IdentifierRegex in the static constructor.
        /// </summary>
        private static string s_ParameterNamePattern;
        /// <summary>
        /// Reported as the StatementSeparatorPattern; a bare semicolon is also a valid regex.
        /// </summary>
        private const string c_StatementSeperator = ";";
        /// <summary>
        /// A whole single-quoted literal in which an embedded quote is doubled, so 'it''s' matches
        /// and 'it's' does not.
        /// </summary>
        private const string c_StringLiteralPatternSingleQuote = @"^\'([^\']|\'\')*\'$";
        /// <summary>
        /// The double-quoted counterpart; GetDataSourceInformation appends it only on the branch
        /// where quoted identifiers are not on.
        /// </summary>
        private const string c_StringLiteralPatternDoubleQuote = @"^\""([^\""]|\""\"")*\""$";

        //HANA SPECIFIC
        private const int SizeOfBlob = 2147483647;

        /// <summary>
        /// Built in types and their supported characteristics
        /// </summary>
        private const int c_Types_typeColumn = 5;
        /// <summary>
        /// Positions within an s_BuiltInTypes row: 8 is IsCaseSensitive, and the 5 declared above
        /// is DataType, counting the columns in the order the static constructor adds them to
        /// s_Types.
        /// </summary>
        private const int c_Types_caseSensitiveColumn = 8;
        /// <summary>
        /// Each row holds 22 values in exactly the order of the 22 columns added to s_Types,
        /// starting with TypeName, ProviderDbType, ColumnSize, CreateFormat and CreateParameters.
        /// CreateFormat placeholders are filled in CreateParameters order; for example,
        /// DECIMAL({0}, {1}) takes precision then scale. Null entries become the column default
        /// when the row is added.
        /// </summary>
        private static object[][] s_BuiltInTypes = new object[][] 
	        {
				 new object[]{"ALPHANUM", 1, 127, "ALPHANUM", "length", "System.String", false, true, true, false, false, false, true, true, true, false, null, null, false, false, "'", "'"},
				 new object[]{"BIGINT", 2, 19, "BIGINT", null, "System.Int64", false, true, false, true, true, false, false, true, false, false, null, null, false, false, null, null},
				 new object[]{"BLOB", 3, HanaMetaDataCollectionNames.SizeOfBlob, "BLOB", null, "System.Byte[]", false, true, true, false, false, true, true, false, false, false, null, null, false, false, null, null},
				 new object[]{"CLOB", 5, HanaMetaDataCollectionNames.SizeOfBlob, "CLOB", null, "System.String", false, true, true, false, false, true, true, false, false, false, null, null, false, false, null, null},
				 new object[]{"DATE", 6, 10, "DATE", null, "System.DateTime", false, false, false, true, false, false, true, true, false, false, null, null, false, false, "'", "'"},
				 new object[]{"DECIMAL", 7, 34, "DECIMAL({0}, {1})", "precision,scale", "System.Decimal", false, true, false, true, true, false, true, true, false, false, 6176, -6111, false, false, "'", "'"},
				 new object[]{"DOUBLE", 8, 52, "DOUBLE", null, "System.Double", false, true, false, true, false, false, true, true, false, false, 1023, -1022, false, false, null, null},
				 new object[]{"INTEGER", 9, 10, "INTEGER", null, "System.Int32", false, true, false, true, true, false, false, true, false, false, null, null, false, false, null, null},
 				 new object[]{"NCLOB", 10, HanaMetaDataCollectionNames.SizeOfBlob, "NCLOB", null, "System.String", false, true, true, false, false, true, true, false, false, false, null, null, false, false, null, null},
				 new object[]{"NVARCHAR", 11, 5000, "NVARCHAR({0})", "length", "System.String", false, true, true, false, false, false, true, true, true, false, null, null, false, false, "'", "'"},
				 new object[]{"REAL", 12, 23, "REAL", null, "System.Single", false, true, false, true, false, false, true, true, false, false, 127, -126, false, false, null, null},
				 new object[]{"SECONDDATE", 14, 19, "SECONDDATE", null, "System.DateTime", false, true, false, true, false, false, true, true, false, false, 0, 0, false, false, "'", "'"},
				 new object[]{"SHORTTEXT", 15, 5000, "SHORTTEXT", "length", "System.String", false, true, true, false, false, false, true, true, true, false, null, null, false, false, "'", "'"},
				 new object[]{"SMALLDECIMAL", 16, 16, "SMALLDECIMAL({0}, {1})", "precision,scale", "System.Decimal", false, true, false, true, true, false, true, true, false, false, 398, -369, false, false, "'", "'"},
				 new object[]{"SMALLINT", 17, 5, "SMALLINT", null, "System.Int16", false, true, false, true, true, false, false, true, false, false, null, null, false, false, null, null},
				 new object[]{"TEXT", 18, HanaMetaDataCollectionNames.SizeOfBlob, "TEXT", null, "System.String", false, true, true, false, false, true, true, false, false, false, null, null, false, false, null, null},
				 new object[]{"TIME", 19, 8, "TIME", null, "System.TimeSpan", false, false, false, true, false, false, true, true, false, false, 0, 0, false, false, "'", "'"},
				 new object[]{"TIMESTAMP", 20, 27, "TIMESTAMP", null, "System.DateTime", false, true, false, true, false, false, true, true, false, false, 7, 7, false, false, "'", "'"},
				 new object[]{"TINYINT", 21, 3, "TINYINT", null, "System.Byte", false, true, false, true, true, false, false, true, false, false, null, null, false, false, null, null},
				 new object[]{"VARBINARY", 22, 5000, "VARBINARY({0})", "length", "System.Byte[]", false, true, true, false, false, false, true, true, false, false, null, null, false, false, "'", "'"},
				 new object[]{"VARCHAR", 23, 5000, "VARCHAR({0})", "length", "System.String", false, true, true, false, false, false, true, true, true, false, null, null, false, false, "'", "'"}
			};

        /// <summary>
        /// Restrictions supported by the HANA DB provider
        /// </summary>
        private static Dictionary<string, string[]> s_RestrictionsTable = new Dictionary<string, string[]>() {
			{ HanaMetaDataCollectionNames.c_ColumnKey, new string[]{"SCHEMA_NAME", "TABLE_NAME", "COLUMN_NAME"}},
			{ HanaMetaDataCollectionNames.c_DataSourceInfoKey, null},
			{ HanaMetaDataCollectionNames.c_DataTypesKey, null},
			{ HanaMetaDataCollectionNames.c_ForeignKeysKey, new string[]{"SCHEMA_NAME", "TABLE_NAME", "COLUMN_NAME"}},
			{ HanaMetaDataCollectionNames.c_IndexColumnsKey, new string[]{"SCHEMA_NAME", "TABLE_NAME", "INDEX_NAME", "COLUMN_NAME"}},
			{ HanaMetaDataCollectionNames.c_IndexesKey, new string[]{"SCHEMA_NAME", "TABLE_NAME", "INDEX_NAME"}},
			{ HanaMetaDataCollectionNames.c_MetaDataCollectionsKey, null},
			{ HanaMetaDataCollectionNames.c_ProcedureParametersKey, new string[]{"SCHEMA_NAME", "PROCEDURE_NAME", "PARAMETER_NAME"}},
			{ HanaMetaDataCollectionNames.c_ProceduresKey, new string[]{"SCHEMA_NAME", "ROUTINE_NAME", "ROUTINE_TYPE"}},
			{ HanaMetaDataCollectionNames.c_ReservedWordsKey, null},
			{ HanaMetaDataCollectionNames.c_RestrictionsKey, null},
			{ HanaMetaDataCollectionNames.c_TablesKey, new string[]{"SCHEMA_NAME", "TABLE_NAME", "TABLE_TYPE"}},
			{ HanaMetaDataCollectionNames.c_UsersKey, new string[]{"USER_NAME"}},
			{ HanaMetaDataCollectionNames.c_ViewColumns, new string[]{"SCHEMA_NAME", "VIEW_NAME", "COLUMN_NAME"}},
			{ HanaMetaDataCollectionNames.c_ViewsKey, new string[]{"SCHEMA_NAME", "VIEW_NAME", "VIEW_TYPE"}}
		};

        /// <summary>
        /// Meta Data Collection Names schema table
        /// </summary>
        private static DataTable s_MetaDataCollections = new System.Data.DataTable(c_MetaDataCollectionsKey);

        /// <summary>
        /// DataSourceInformation table
        /// </summary>
        private static DataTable s_DataSourceInformation = new System.Data.DataTable(c_DataSourceInfoKey);

        /// <summary>
        /// Types table
        /// </summary>
        private static System.Data.DataTable s_Types = new System.Data.DataTable(c_DataTypesKey);

        /// <summary>
        /// Restrictions table
        /// </summary>
        private static System.Data.DataTable s_Restrictions = new System.Data.DataTable(c_RestrictionsKey);

        /// <summary>
        /// Schema table of the reserved words in HANA
        /// </summary>
        private static System.Data.DataTable s_ReservedWords = new System.Data.DataTable(c_ReservedWordsKey);

        /// <summary>
        /// Runs once, before first use of the type, after the static field initializers, so
        /// s_RestrictionsTable is already filled when AddRestrictionTableRow reads it. It builds
        /// the column layout and then the rows of every shared table, in the order: collections,
        /// data-source information, types, restrictions, reserved words.
        /// </summary>
        static HanaMetaDataCollectionNames()
        {
            // Initialize the _metadataCollection schema table
            s_MetaDataCollections.Columns.Add(DbMetaDataColumnNames.CollectionName);
            // No type is given for these columns, so they are string columns and counts such as 3
            // are stored as text.
            s_MetaDataCollections.Columns.Add(DbMetaDataColumnNames.NumberOfRestrictions);
            s_MetaDataCollections.Columns.Add(DbMetaDataColumnNames.NumberOfIdentifierParts);

            // AllColumns reports the same three restrictions and identifier parts as Columns,
            // because both are answered by GetColumns.
            s_MetaDataCollections.Rows.Add(new object[] { c_AllColumnKey, 3, 3 });
            s_MetaDataCollections.Rows.Add(new object[] { c_ColumnKey, 3, 3 });
            s_MetaDataCollections.Rows.Add(new object[] { c_DataSourceInfoKey, 0, 0 });
            s_MetaDataCollections.Rows.Add(new object[] { c_DataTypesKey, 0, 0 });
            s_MetaDataCollections.Rows.Add(new object[] { c_ForeignKeysKey, 3, 3 });
            // Four restrictions here match the four SQL columns listed for IndexColumns in
            // s_RestrictionsTable; each count in this table follows the length of that
            // collection's s_RestrictionsTable entry, and zero where the entry is null.
            s_MetaDataCollections.Rows.Add(new object[] { c_IndexColumnsKey, 4, 4 });
            s_MetaDataCollections.Rows.Add(new object[] { c_IndexesKey, 3, 3 });
            s_MetaDataCollections.Rows.Add(new object[] { c_MetaDataCollectionsKey, 0, 0 });
            s_MetaDataCollections.Rows.Add(new object[] { c_ProcedureParametersKey, 3, 3 });
            s_MetaDataCollections.Rows.Add(new object[] { c_ProceduresKey, 3, 3 });
            s_MetaDataCollections.Rows.Add(new object[] { c_ReservedWordsKey, 0, 0 });
            s_MetaDataCollections.Rows.Add(new object[] { c_RestrictionsKey, 0, 0 });
            s_MetaDataCollections.Rows.Add(new object[] { c_TablesKey, 3, 3 });
            // Users has one restriction, USER_NAME.
            s_MetaDataCollections.Rows.Add(new object[] { c_UsersKey, 1, 1 });
            s_MetaDataCollections.Rows.Add(new object[] { c_ViewColumns, 3, 3 });
            s_MetaDataCollections.Rows.Add(new object[] { c_ViewsKey, 3, 3 });

            // Setup Data source Information table
            s_DataSourceInformation.Columns.Add(DbMetaDataColumnNames.CompositeIdentifierSeparatorPattern);
            // The column order here must match the positional values of the single Rows.Add call
            // below.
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

            // Builds the identifier pattern, for example ^[_@#$A-Za-z]([_@#$A-Za-z]|[0-9])*$.
            s_IdentifierRegex = string.Format(c_IdentifierRegexFormat, s_AlphabeticChars, s_DigitChars);
            // Parameter names and markers are validated with the same identifier pattern.
            s_ParameterNamePattern = s_IdentifierRegex;
            s_ParameterMarkerPattern = s_IdentifierRegex;
            // Adds the template's only row, with 17 values in column order. The product version,
            // normalized version, quoted-identifier pattern and string-literal pattern are null
            // here; GetDataSourceInformation fills them in on each instance's copy after asking
            // the server for its version.
            s_DataSourceInformation.Rows.Add(
                c_CompositeIdentifierChar,
                "HANA",
                null,
                null,
                GroupByBehavior.MustContainAll,
                new Regex(s_IdentifierRegex),
                IdentifierCase.Sensitive,
                false,
                c_ParameterMarker,
                new Regex(s_ParameterMarkerPattern),
                c_ParameterNameMaxLength,
                new Regex(s_ParameterNamePattern),
                null,
                IdentifierCase.Sensitive,
                c_StatementSeperator,
                null,
                SupportedJoinOperators.Inner |
                SupportedJoinOperators.LeftOuter |
                SupportedJoinOperators.RightOuter |
                SupportedJoinOperators.FullOuter);

            // initialize Types table schema
            s_Types.Columns.Add(DbMetaDataColumnNames.TypeName);
            s_Types.Columns.Add(DbMetaDataColumnNames.ProviderDbType);
            // ColumnSize and the two scale columns are int, so the null scales in s_BuiltInTypes
            // become DBNull, while SizeOfBlob fits exactly.
            s_Types.Columns.Add(DbMetaDataColumnNames.ColumnSize, typeof(int));
            s_Types.Columns.Add(DbMetaDataColumnNames.CreateFormat);
            s_Types.Columns.Add(DbMetaDataColumnNames.CreateParameters);
            // DataType holds the CLR type name as text, such as "System.Int64", not a Type object.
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
            /* We are no longer providing our own literal support. */
            s_Types.Columns.Add(DbMetaDataColumnNames.IsLiteralSupported, typeof(bool));
            s_Types.Columns.Add(DbMetaDataColumnNames.LiteralPrefix);
            s_Types.Columns.Add(DbMetaDataColumnNames.LiteralSuffix);

            // Adds one row per built-in type; a row with more values than there are columns would
            // make Rows.Add throw here, inside the static constructor.
            for (int i = 0; i < s_BuiltInTypes.Length; ++i) {
                s_Types.Rows.Add(s_BuiltInTypes[i]);
            }


            // initalize the Restrictions schema table
            s_Restrictions.Columns.Add(DbMetaDataColumnNames.CollectionName);
            // RestrictionName holds a name from c_RestrictionNames, RestrictionDefault the SQL
            // column it filters, and RestrictionNumber its 1-based position.
            s_Restrictions.Columns.Add("RestrictionName");
            s_Restrictions.Columns.Add("RestrictionDefault");
            s_Restrictions.Columns.Add("RestrictionNumber");

            // Restriction names are paired with the SQL columns of s_RestrictionsTable by
            // position. For Columns this yields (Columns, Owner, SCHEMA_NAME, 1), (Columns, Table,
            // TABLE_NAME, 2) and (Columns, Column, COLUMN_NAME, 3).
            AddRestrictionTableRow(HanaMetaDataCollectionNames.c_ColumnKey, s_Restrictions.Rows,
                c_RestrictionNames[(int)RestrictionsEnum.Owner],
                c_RestrictionNames[(int)RestrictionsEnum.Table],
                c_RestrictionNames[(int)RestrictionsEnum.Column]);
            AddRestrictionTableRow(HanaMetaDataCollectionNames.c_ForeignKeysKey, s_Restrictions.Rows,
                c_RestrictionNames[(int)RestrictionsEnum.Owner],
                c_RestrictionNames[(int)RestrictionsEnum.Table],
                c_RestrictionNames[(int)RestrictionsEnum.Column]);
            // IndexColumns uses Name for INDEX_NAME, then Column as its fourth restriction.
            AddRestrictionTableRow(HanaMetaDataCollectionNames.c_IndexColumnsKey, s_Restrictions.Rows,
                c_RestrictionNames[(int)RestrictionsEnum.Owner],
                c_RestrictionNames[(int)RestrictionsEnum.Table],
                c_RestrictionNames[(int)RestrictionsEnum.Name],
                c_RestrictionNames[(int)RestrictionsEnum.Column]);
            AddRestrictionTableRow(HanaMetaDataCollectionNames.c_IndexesKey, s_Restrictions.Rows,
                c_RestrictionNames[(int)RestrictionsEnum.Owner],
                c_RestrictionNames[(int)RestrictionsEnum.Table],
                c_RestrictionNames[(int)RestrictionsEnum.Name]);
            // For procedure parameters, Name maps to PROCEDURE_NAME and Parameter to
            // PARAMETER_NAME.
            AddRestrictionTableRow(HanaMetaDataCollectionNames.c_ProcedureParametersKey, s_Restrictions.Rows,
                c_RestrictionNames[(int)RestrictionsEnum.Owner],
                c_RestrictionNames[(int)RestrictionsEnum.Name],
                c_RestrictionNames[(int)RestrictionsEnum.Parameter]);
            // The third Procedures restriction filters ROUTINE_TYPE, which GetProcedures sets to
            // 'PROCEDURE' or 'FUNCTION'.
            AddRestrictionTableRow(HanaMetaDataCollectionNames.c_ProceduresKey, s_Restrictions.Rows,
                c_RestrictionNames[(int)RestrictionsEnum.Owner],
                c_RestrictionNames[(int)RestrictionsEnum.Name],
                c_RestrictionNames[(int)RestrictionsEnum.RoutineType]);
            AddRestrictionTableRow(HanaMetaDataCollectionNames.c_TablesKey, s_Restrictions.Rows,
                c_RestrictionNames[(int)RestrictionsEnum.Owner],
                c_RestrictionNames[(int)RestrictionsEnum.Table],
                c_RestrictionNames[(int)RestrictionsEnum.TableType]);
            // Users exposes only UserName, which maps to USER_NAME.
            AddRestrictionTableRow(HanaMetaDataCollectionNames.c_UsersKey, s_Restrictions.Rows,
                c_RestrictionNames[(int)RestrictionsEnum.UserName]);
            // ViewColumns and Views reuse Name for VIEW_NAME rather than Table.
            AddRestrictionTableRow(HanaMetaDataCollectionNames.c_ViewColumns, s_Restrictions.Rows,
                c_RestrictionNames[(int)RestrictionsEnum.Owner],
                c_RestrictionNames[(int)RestrictionsEnum.Name],
                c_RestrictionNames[(int)RestrictionsEnum.Column]);
            AddRestrictionTableRow(HanaMetaDataCollectionNames.c_ViewsKey, s_Restrictions.Rows,
                c_RestrictionNames[(int)RestrictionsEnum.Owner],
                c_RestrictionNames[(int)RestrictionsEnum.Name],
                c_RestrictionNames[(int)RestrictionsEnum.ViewType]);


            // Reserved words table
            s_ReservedWords.Columns.Add(c_ReservedColumnName);

            // One row per entry of ReservedWordsList.s_ReservedWords, in that array's order.
            for (int i = 0; i < ReservedWordsList.s_ReservedWords.Length; ++i) {
                s_ReservedWords.Rows.Add(new object[] { ReservedWordsList.s_ReservedWords[i] });
            }
        }

        //===========================================================================
        // Properties/Public Methods
        //===========================================================================

        // Set common strings up for easier comparisons

        /// <summary>
        /// Contains a collection of columns and information about them
        /// Note that the View Columns are also grouped inside of the Columns collection.  However, the View_Columns and Columns
        /// collections differ in the names of the return columns
        /// </summary>
        public static readonly string Columns = c_ColumnKey;

        /// <summary>
        /// Contains a collection of key value pairs that describe
        /// the connection to a specific data source
        /// </summary>
        public static readonly string DataSourceInformation = c_DataSourceInfoKey;

        /// <summary>
        /// Describes the different data types supported by the HANA DB provider
        /// </summary>
        public static readonly string DataTypes = c_DataTypesKey;

        /// <summary>
        /// Contains a collection of the foreign keys behind the tables in a database
        /// </summary>
        public static readonly string ForeignKeys = c_ForeignKeysKey;

        /// <summary>
        /// Contains a collection of the columns that are part of indexes in the database
        /// </summary>
        public static readonly string IndexColumns = c_IndexColumnsKey;

        /// <summary>
        /// Contains a collection of the indexes behind a database
        /// </summary>
        public static readonly string Indexes = c_IndexesKey;

        /// <summary>
        /// Contains a collection of MetaData for each collection
        /// </summary>
        public static readonly string MetaDataCollections = c_MetaDataCollectionsKey;

        /// <summary>
        /// Provides a collection of parameters to be executed against a collection of procedures
        /// </summary>
        public static readonly string ProcedureParameters = c_ProcedureParametersKey;

        /// <summary>
        /// Provides a collection of stored procedures that can be executed
        /// </summary>
        public static readonly string Procedures = c_ProceduresKey;

        /// <summary>
        /// Shows a list of key words that are reserved words
        /// </summary>
        public static readonly string ReservedWords = c_ReservedWordsKey;

        /// <summary>
        /// Contains a collection of restrictions defined for each collection in the database
        /// </summary>
        public static readonly string Restrictions = c_RestrictionsKey;

        /// <summary>
        /// Provides a list of the schemas for the tables in a database
        /// </summary>
        public static readonly string Tables = c_TablesKey;

        /// <summary>
        /// Allows for auditing of the user behind the schema
        /// </summary>
        public static readonly string Users = c_UsersKey;

        /// <summary>
        /// Displays a collection of columns behind a set of views
        /// </summary>
        public static readonly string ViewColumns = c_ViewColumns;

        /// <summary>
        /// Show a list of views that exist on the database
        /// </summary>
        public static readonly string Views = c_ViewsKey;

        //------------------------------------------------------
        // private instance fields

        // store parent connection (to ensure they don't get disposed.)
        private System.WeakReference _parent;

        // store schema cache for connection (to prevent re-retrieval of schema)
        private DataTable _dataSourceInfo;


        // It would be better if this information was read from the server
        private static bool s_excludeSysObjects = false;

        //---------------------------------------------------------
        // constructors

        /// <summary>
        /// Create a new instance using the HanaConnection Object
        /// </summary>
        /// <param name="conn">Hana connection object</param>
        internal HanaMetaDataCollectionNames(HanaConnection conn)
        {
            // Only checked in debug builds; every other member depends on _parent.Target being a
            // live HanaConnection.
            Debug.Assert(conn != null, "conn != null");

            // The weak reference does not keep the connection alive; each query method casts
            // Target back to HanaConnection, and CheckParent asserts that it is still alive.
            _parent = new System.WeakReference(conn);
            // A private copy of the template, so the version and patterns written by
            // GetDataSourceInformation stay out of the static table and out of other connections'
            // results.
            _dataSourceInfo = s_DataSourceInformation.Copy();
        }

        /// <summary>
        /// Entry point for schema requests. It rejects a null collection, checks the restriction
        /// count, and then dispatches with an ordinal, case-sensitive match, so "tables" is not the
        /// same as "Tables". MetaDataCollections, ReservedWords and Restrictions return shared
        /// static tables; DataTypes returns a fresh copy; DataSourceInformation returns this
        /// instance's copy; the rest return tables built from a query.
        /// </summary>
        internal DataTable GetSchema(string collection, string[] restrictions)
        {
            if (collection == null)
            {
                ArgumentNullException e = new ArgumentNullException("collection");
                // The exception is traced before it is thrown, the same way the other errors in
                // this class are.
                HanaTrace.Exception(e);
                throw e;
            }

            CheckParent();
            // Runs before the switch, so too many restrictions fail before any SQL is sent; an
            // unknown name passes this check and reaches the default case.
            CheckRestrictions(collection, restrictions);

            switch (collection)
            {
                // AllColumns and Columns give the same result, since CheckRestrictions and
                // GetColumns both use the Columns restriction entry.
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
                default:
                    // The message is looked up by resource number, with the rejected collection
                    // name as its argument.
                    ArgumentException argException = new ArgumentException(HanaRes.GetString(14958, new object[]{ collection }), "collection");
                    HanaTrace.Exception(argException);
                    throw argException;
            }            
        }

        /// <summary>
        /// Adds one Restrictions row per restriction name. The name at position i is paired with
        /// SQL column i of the key's s_RestrictionsTable entry, and the restriction number is i +
        /// 1.
        /// </summary>
        private static void AddRestrictionTableRow(string key, DataRowCollection rows, params string[] restrictionNames)
        {
            // The key must exist in s_RestrictionsTable and have a non-null entry; otherwise the
            // lookup or the Length read below throws.
            string[] colNames = s_RestrictionsTable[key];
            object[] args = new object[4];
            // The caller's names and the table's columns must pair one to one; this is checked
            // only in debug builds.
            Debug.Assert(colNames.Length == restrictionNames.Length, "columnNames.Length == restrictionNames.Length");

            for (int i = 0; i < restrictionNames.Length; ++i)
            {
                args[0] = key;
                args[1] = restrictionNames[i];
                args[2] = colNames[i];
                // For the second restriction of Tables, for example, the row is (Tables, Table,
                // TABLE_NAME, 2).
                args[3] = i + 1;
                // One args array is reused for every row, which works because each Rows.Add builds
                // a new row from the current values.
                rows.Add(args);
            }
        }

        private DataTable GetMetaDataCollections()
        {
            CheckParent();

            // The static table itself is returned, so every instance and caller receive the same
            // object.
            return s_MetaDataCollections;
        }


        /// <summary>
        /// Opens the connection when needed, reads the server version, normalizes it, and writes it
        /// into this instance's copy together with the quoted-identifier and string-literal
        /// patterns. Each call overwrites and returns the same per-instance table.
        /// </summary>
        private DataTable GetDataSourceInformation()
        {
            CheckParent();
            HanaConnection conn = (HanaConnection)(_parent.Target);
            // The closed state is remembered so the method closes only a connection it opened
            // itself.
            bool isClosed = conn.GetConnectionState() == ConnectionState.Closed;

            if (isClosed)
                conn.Open();

            // determine version of whatever we are connection like
            string connVersion = (string)new HanaCommand("SELECT VERSION FROM SYS.M_DATABASE", conn).ExecuteScalar();

            // normalize the version
            string versionStr = GetNormalizedVersion(connVersion);

            // now we have the real version and the normalized version
            _dataSourceInfo.Rows[0][DbMetaDataColumnNames.DataSourceProductVersion] = versionStr;
            // Both version columns receive the normalized text; the raw server string is not kept.
            _dataSourceInfo.Rows[0][DbMetaDataColumnNames.DataSourceProductVersionNormalized] = versionStr;

            // defaults QUOTED_IDENTIFIER Setting for HANA to "on"
            string quotedIdentifierStr = "on";
            StringBuilder quotedIDBuilder = new StringBuilder();
            StringBuilder stringLiteralBuilder = new StringBuilder();

            // First alternative: a bracketed identifier such as [MY TABLE], anchored at both ends.
            quotedIDBuilder.Append(@"^\[");
            quotedIDBuilder.Append(c_QuotedIdentifierNoQuotes);
            quotedIDBuilder.Append(@"\]$");

            stringLiteralBuilder.Append(c_StringLiteralPatternSingleQuote);

            // quotedIdentifierStr is set to "on" just above, so this branch is taken.
            // Double-quoted identifiers are added, and the string-literal pattern keeps single
            // quotes only.
            if (quotedIdentifierStr.ToLower() == "on")
            {
                // The combined pattern becomes ^\[body\]$|^"body"$, so both [Order Items] and
                // "Order Items" are recognized as quoted identifiers.
                quotedIDBuilder.Append(@"|^\""");
                quotedIDBuilder.Append(c_QuotedIdentifierNoQuotes);
                quotedIDBuilder.Append(@"\""$");
            }
            else
            {
                // In this branch, double-quoted text would count as a string literal instead of an
                // identifier.
                stringLiteralBuilder.Append("|");
                stringLiteralBuilder.Append(c_StringLiteralPatternDoubleQuote);
            }

            // Stored as Regex objects, in the same way the static constructor stores the
            // identifier and parameter patterns.
            _dataSourceInfo.Rows[0][DbMetaDataColumnNames.QuotedIdentifierPattern] = new Regex(quotedIDBuilder.ToString());
            _dataSourceInfo.Rows[0][DbMetaDataColumnNames.StringLiteralPattern] = new Regex(stringLiteralBuilder.ToString());

            // Restores the closed state only when this method did the opening.
            if (isClosed)
                conn.Close();

            return _dataSourceInfo;
        }

        /// <summary>
        /// Normalize the format of the version into MM.mm.ii.bbbb.rrrrrrrrrrrrrrr format. . 
        /// If the version number does not fit the standard format then no normalization is done
        /// </summary>
        internal static string GetNormalizedVersion(string verStr)
        {
            // The parts of the matched version are split on either a dot or a slash.
            char[] Separator = { '.', '/' };
            // Finds the first run made of a 1-2 digit major number followed by four more digit
            // groups. For "1.00.122.05.1481577062 (extra)", the match is "1.00.122.05.1481577062",
            // and the text after it is ignored.
            Match m = Regex.Match(verStr, @"([0-9]{1,2})(.[0-9]{1,10})(.[0-9]{1,10})(.[0-9]{1,10})(.[0-9]{1,15})");
            string[] strArr = m.Value.Split(Separator);

            // With five parts, all five are kept; with any other count, only the first four are
            // formatted. The example above yields "01.00.122.05.1481577062" because the major
            // number is padded to two digits.
            if (strArr.Length == 5)
                return string.Format("{0}.{1}.{2}.{3}.{4}", GetNormalizedVersion(strArr[0], 2), strArr[1], strArr[2], strArr[3], strArr[4]);
            else
                return string.Format("{0}.{1}.{2}.{3}", GetNormalizedVersion(strArr[0], 2), strArr[1], strArr[2], strArr[3]);
        }

        /// <summary>
        /// Left-pads with zeros to len characters, so "2" with len 2 gives "02". ver must not be
        /// longer than len, or the String constructor gets a negative count and throws; the
        /// caller's regex keeps the major number to at most two digits.
        /// </summary>
        internal static string GetNormalizedVersion(System.String ver, int len)
        {
            return new String('0', len - ver.Length) + ver;
        }

        private DataTable GetTypes()
        {
            CheckParent();
            // A copy is returned, so callers can change it without altering s_Types or what later
            // calls return.
            DataTable newTable = s_Types.Copy();

            return newTable;
        }

        /// <summary>
        /// Returns a table of the reserved words made available from schema 
        /// </summary>
        private System.Data.DataTable GetReservedWords()
        {
            CheckParent();
            // Shared static table, returned by reference.
            return s_ReservedWords;
        }

        /// <summary>
        /// Return the table of Restrictions supported on the Hana DB Server  
        /// </summary>
        private System.Data.DataTable GetRestrictionsTable()
        {
            CheckParent();
            // Shared static table built in the static constructor, returned by reference.
            return s_Restrictions;
        }

        //
        // Results based upon each hana version and if it supports schema.  Data collections for GetTables, GetColumns, GetProcedures, and GetProcedureParameters

        /// <summary>
        /// Returns a list of columns behind the set of tables on the HANA DB Server
        /// </summary>
        private DataTable GetColumns(string[] restrictions)
        {
            // {0} receives the WHERE clause from GetRestrictions. The CASE expressions map BINARY,
            // CHAR and NCHAR to their VAR forms, which are the names listed in s_BuiltInTypes.
            // LENGTH and SCALE are split into precision and scale for the decimal types, maximum
            // length for the character, binary and LOB types, and datetime precision for DATE,
            // TIME and TIMESTAMP; every other case gives NULL.
            string sPrimitive = @"SELECT SCHEMA_NAME AS TABLE_SCHEMA, TABLE_NAME, COLUMN_NAME, POSITION AS ORDINAL_POSITION, 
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
            // Set only when this method opens the connection, so a connection the caller left open
            // stays open.
            bool closeConnection = false;

            HanaConnection conn = (HanaConnection)_parent.Target;

            if (conn.GetConnectionState() == ConnectionState.Closed)
            {
                closeConnection = true;
                conn.Open();
            }

            DataTable columnTable = new DataTable();
            // The Columns restriction entry is used for both Columns and AllColumns, and the
            // command joins the connection's current transaction. Restrictions {"S1", "T1"} become
            // WHERE ( SCHEMA_NAME = 'S1' ) AND ( TABLE_NAME = 'T1' ).
            HanaCommand command = new HanaCommand(String.Format(sPrimitive, GetRestrictions(c_ColumnKey, "SCHEMA_NAME", restrictions)), conn, conn.Transaction);
            HanaDataAdapter dataAdapter = new HanaDataAdapter(command);
            // The adapter creates the result columns from the query's aliases, such as
            // TABLE_SCHEMA and DATA_TYPE, instead of a fixed layout.
            dataAdapter.Fill(columnTable);

            if (closeConnection)
            {
                conn.Close();
            }

            return columnTable;
        }

        /// <summary>
        /// Returns a list of foreign keys that exist on the Hana DB Server
        /// </summary>
        private DataTable GetForeignKeys(string[] restrictions)
        {
            // Each "X AS Y" entry becomes result column Y, and plain names are used as is. Foreign
            // keys have no ORDER BY branch in GetSchemaData, so rows come back in the server's
            // order.
            return GetSchemaData(
                c_ForeignKeysKey,
                restrictions,
                "FROM SYS.REFERENTIAL_CONSTRAINTS",
                "SCHEMA_NAME AS TABLE_SCHEMA",
                "TABLE_NAME",
                "COLUMN_NAME",
                "POSITION",
                "CONSTRAINT_NAME",
                "REFERENCED_SCHEMA_NAME",
                "REFERENCED_TABLE_NAME",
                "REFERENCED_COLUMN_NAME",
                "REFERENCED_CONSTRAINT_NAME",
                "UPDATE_RULE",
                "DELETE_RULE");
        }

        /// <summary>
        /// Return a list of the Index Columns that exist on the Hana Server 
        /// </summary>
        private DataTable GetIndexColumns(string[] restrictions)
        {
            // Restrictions filter SCHEMA_NAME, TABLE_NAME, INDEX_NAME and COLUMN_NAME, in that
            // order; rows are ordered by index and column position.
            return GetSchemaData(
                c_IndexColumnsKey,
                restrictions,
                "FROM SYS.INDEX_COLUMNS",
                "SCHEMA_NAME AS TABLE_SCHEMA",
                "TABLE_NAME",
                "INDEX_NAME",
                "CONSTRAINT",
                "COLUMN_NAME",
                "POSITION",
                "ASCENDING_ORDER");
        }

        /// <summary>
        /// Returns a collection of the Indexes that exist on the Hana Server
        /// </summary>
        private DataTable GetIndexes(string[] restrictions)
        {
            // Aliasing TABLE_NAME and INDEX_NAME to themselves still sends them through the quoted
            // "X" AS "Y" form.
            return GetSchemaData(
                c_IndexesKey,
                restrictions,
                "FROM SYS.INDEXES",
                "SCHEMA_NAME AS TABLE_SCHEMA",
                "TABLE_NAME AS TABLE_NAME",
                "INDEX_NAME AS INDEX_NAME",
                "INDEX_TYPE",
                "CONSTRAINT");
        }

        /// <summary>
        /// Returns a list of the Parameters behind the Procedures stored on the HANA server 
        /// </summary>
        private DataTable GetProcedureParameters(string[] restrictions)
        {
            // The CASE entry starts with "CASE ", so GetSchemaData emits it unquoted and quotes
            // only its alias, DATA_TYPE_NAME; the type mapping matches GetColumns.
            return GetSchemaData(
                c_ProcedureParametersKey,
                restrictions,
                "FROM SYS.PROCEDURE_PARAMETERS",
                "SCHEMA_NAME AS PROCEDURE_SCHEMA",
                "PROCEDURE_NAME",
                "PARAMETER_NAME",
                "CASE DATA_TYPE_NAME WHEN 'BINARY' THEN 'VARBINARY' WHEN 'CHAR' THEN 'VARCHAR' WHEN 'NCHAR' THEN 'NVARCHAR' ELSE DATA_TYPE_NAME END AS DATA_TYPE_NAME",
                "LENGTH",
                "SCALE",
                "POSITION",
                "PARAMETER_TYPE",
                "IS_NULLABLE");
        }

        /// <summary>
        /// Returns the list of procedures stored on the HANA server
        /// </summary>
        private DataTable GetProcedures(string[] restrictions)
        {
            // A derived table joins procedures and functions into one list, labeled by
            // ROUTINE_TYPE. The restrictions SCHEMA_NAME, ROUTINE_NAME and ROUTINE_TYPE apply to
            // its columns, so a third restriction of "FUNCTION" keeps functions only.
            string procFromClause = @"FROM ( SELECT SCHEMA_NAME, PROCEDURE_NAME AS ROUTINE_NAME, 'PROCEDURE' AS ROUTINE_TYPE FROM SYS.PROCEDURES
       UNION
       SELECT SCHEMA_NAME, FUNCTION_NAME AS ROUTINE_NAME, 'FUNCTION' AS ROUTINE_TYPE FROM SYS.FUNCTIONS )";

            return GetSchemaData(
                c_ProceduresKey,
                restrictions,
                procFromClause,
                "SCHEMA_NAME AS ROUTINE_SCHEMA",
                "ROUTINE_NAME",
                "ROUTINE_TYPE");
        }

        /// <summary>
        /// Provides a list of the tables on the Hana Server
        /// </summary>
        private DataTable GetTables(string[]  restrictions)
        {
            // GetSchemaData reports the TABLE_TYPE value MAT VIEW as VIEW for this collection.
            return GetSchemaData(
                c_TablesKey,
                restrictions,
                "FROM SYS.TABLES",
                "SCHEMA_NAME AS TABLE_SCHEMA",
                "TABLE_NAME",
                "TABLE_TYPE");
        }

        /// <summary>
        /// Returns a list of users on the server
        /// </summary>
        private DataTable GetUsers(string[] restrictions)
        {
            // Only USER_NAME can be restricted; rows are ordered by user name.
            return GetSchemaData(
                c_UsersKey,
                restrictions,
                "FROM SYS.USERS",
                "USER_NAME",
                "USER_MODE",
                "CREATOR",
                "CREATE_TIME");
        }

        /// <summary>
        /// Returns a list og the Hana Server view columns
        /// </summary>
        private DataTable GetViewColumns(string[] restrictions)
        {
            // Same shape and type mapping as GetColumns, but read from SYS.VIEW_COLUMNS, with
            // VIEW_SCHEMA and VIEW_NAME as the leading columns.
            string sPrimitive = 
@"SELECT SCHEMA_NAME AS VIEW_SCHEMA, VIEW_NAME, COLUMN_NAME, POSITION AS ORDINAL_POSITION, 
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
            bool closeConnection = false;

            // Like GetColumns, this method opens and closes the connection itself instead of going
            // through FillTable.
            HanaConnection conn = (HanaConnection)_parent.Target;

            if (conn.GetConnectionState() == ConnectionState.Closed)
            {
                closeConnection = true;
                conn.Open();
            }

            DataTable columnTable = new DataTable();
            // Restriction values map by position to SCHEMA_NAME, VIEW_NAME and COLUMN_NAME from
            // the ViewColumns entry.
            HanaCommand command = new HanaCommand(String.Format(sPrimitive, GetRestrictions(c_ViewColumns, "SCHEMA_NAME", restrictions)), conn, conn.Transaction);
            HanaDataAdapter dataAdapter = new HanaDataAdapter(command);
            dataAdapter.Fill(columnTable);

            if (closeConnection)
            {
                conn.Close();
            }

            return columnTable;
        }

        /// <summary>
        /// Returns a list of views stored on the Hana Server
        /// </summary>
        private DataTable GetViews(string[] restrictions)
        {
            // Restrictions filter SCHEMA_NAME, VIEW_NAME and VIEW_TYPE; rows are ordered by schema
            // and view name.
            return GetSchemaData(
                c_ViewsKey,
                restrictions,
                "FROM SYS.VIEWS",
                "SCHEMA_NAME AS VIEW_SCHEMA",
                "VIEW_NAME",
                "VIEW_TYPE");
        }

        /// <summary>
        /// Shared builder for the catalog collections. It creates an untyped result column for each
        /// entry in columnNames, writes a matching SELECT list, appends the FROM text, any WHERE
        /// clause and an ORDER BY chosen by key, runs the query with FillTable, and then applies
        /// the Tables-only type mapping. The SELECT list and the result columns come from the same
        /// array, so their counts match.
        /// </summary>
        private DataTable GetSchemaData(string key, string[] restrictions, string fromClause, params string[] columnNames)
        {
            int index = 0;
            DataTable newTable = new DataTable(key);

            foreach (string columnName in columnNames)
            {
                // The result column takes the alias after " AS ", so "SCHEMA_NAME AS TABLE_SCHEMA"
                // gives TABLE_SCHEMA; otherwise a name containing a double quote takes its quoted
                // part, and any other name is used unchanged.
                index = columnName.IndexOf(" AS ");
                if (index != -1)
                    newTable.Columns.Add(columnName.Substring(index + 4, columnName.Length - index - 4));
                else if ((index = columnName.IndexOf("\"")) != -1)
                    newTable.Columns.Add(columnName.Substring(index + 1, columnName.IndexOf("\"", index + 1) - 1));
                else
                    newTable.Columns.Add(columnName);
            }

            StringBuilder selectStmt = new StringBuilder();

            selectStmt.Append("SELECT ");
            for (int i = 0; i < columnNames.Length; i++)
            {
                // index marks where " AS " starts; the text before it is the column or expression,
                // and the text after it is the alias.
                index = columnNames[i].IndexOf(" AS ");
                if (columnNames[i].IndexOf(" AS ") != -1)
                {
                    // Window and CASE expressions are written unquoted, since quoting them would
                    // turn them into identifiers; only their alias is quoted.
                    if (columnNames[i].StartsWith("RANK() OVER"))
                    {
                        selectStmt.Append(columnNames[i].Substring(0, index));
                        selectStmt.Append(" AS \"");
                    }
                    else
                    {
                        if (columnNames[i].StartsWith("CASE ", StringComparison.InvariantCultureIgnoreCase))
                        {
                            selectStmt.Append(columnNames[i].Substring(0, index));
                            selectStmt.Append(" AS \"");
                        }
                        else
                        {
                            // A plain aliased column is written as "SCHEMA_NAME" AS
                            // "TABLE_SCHEMA"; quoting keeps identifiers exactly as written.
                            selectStmt.Append("\"");
                            selectStmt.Append(columnNames[i].Substring(0, index));
                            selectStmt.Append("\" AS \"");
                        }
                    }
                    selectStmt.Append(columnNames[i].Substring(index + 4, columnNames[i].Length - index - 4));
                    selectStmt.Append("\"");
                }
                else if (columnNames[i].IndexOf("\"") != -1)
                {
                    // An entry that already contains a double quote is copied into the SELECT list
                    // unchanged.
                    selectStmt.Append(columnNames[i]);
                }
                else
                {
                    // A plain name becomes a quoted identifier, for example "TABLE_TYPE".
                    selectStmt.Append("\"");
                    selectStmt.Append(columnNames[i]);
                    selectStmt.Append("\"");
                }

                // Commas go between items only, never after the last one.
                if (i != columnNames.Length - 1)
                {
                    selectStmt.Append(", ");
                }
            }
            selectStmt.Append("\n");
            // The statement is split by newlines; for Tables with restriction "S1" it reads SELECT
            // "SCHEMA_NAME" AS "TABLE_SCHEMA", "TABLE_NAME", "TABLE_TYPE", then FROM SYS.TABLES,
            // then WHERE ( SCHEMA_NAME = 'S1' ), then ORDER BY SCHEMA_NAME, TABLE_NAME.
            selectStmt.Append(fromClause);
            selectStmt.Append("\n");

            // Appends the WHERE clause, with its own trailing newline, only when there is one.
            AddRestrictions(key, restrictions, selectStmt);

            // The key is compared case-insensitively with the public collection names. The ORDER
            // BY uses the underlying SYS column names, such as SCHEMA_NAME, not the output
            // aliases. A key with no branch, such as ForeignKeys, gets no ordering.
            if (String.Compare(key, Tables, true) == 0)
            {
                selectStmt.Append("ORDER BY SCHEMA_NAME, TABLE_NAME");
            }
            else if (String.Compare(key, Columns, true) == 0)
            {
                selectStmt.Append("ORDER BY SCHEMA_NAME, TABLE_NAME, POSITION");
            }
            else if (String.Compare(key, Views, true) == 0)
            {
                selectStmt.Append("ORDER BY SCHEMA_NAME, VIEW_NAME");
            }
            else if (String.Compare(key, ViewColumns, true) == 0)
            {
                selectStmt.Append("ORDER BY SCHEMA_NAME, VIEW_NAME, COLUMN_NAME");
            }
            else if (String.Compare(key, Procedures, true) == 0)
            {
                selectStmt.Append("ORDER BY SCHEMA_NAME, ROUTINE_NAME");
            }
            else if (String.Compare(key, ProcedureParameters, true) == 0)
            {
                selectStmt.Append("ORDER BY SCHEMA_NAME, PROCEDURE_NAME, POSITION");
            }
            else if (String.Compare(key, Indexes, true) == 0)
            {
                selectStmt.Append("ORDER BY SCHEMA_NAME, TABLE_NAME, INDEX_NAME");
            }
            else if (String.Compare(key, IndexColumns, true) == 0)
            {
                selectStmt.Append("ORDER BY SCHEMA_NAME, TABLE_NAME, INDEX_NAME, POSITION");
            }
            else if (String.Compare(key, Users, true) == 0)
            {
                selectStmt.Append("ORDER BY USER_NAME");
            }

            // FillTable adds the query's rows to newTable, whose columns were created above in the
            // same order.
            FillTable(selectStmt.ToString(), newTable);

            if (String.Compare(key, Tables, true) == 0)
            {
                // Report the table type "MAT VIEW" as "VIEW"
                for (int rowIndex = newTable.Rows.Count - 1; rowIndex >= 0; rowIndex--)
                {
                    DataRow row = newTable.Rows[rowIndex];

                    // TABLE_TYPE is found by name; GetTables passes it without an alias, so the
                    // result column keeps that name.
                    int columIndex = newTable.Columns.IndexOf("TABLE_TYPE");
                    string t = row[columIndex] as string;
                    // The match ignores case. A DBNull type becomes null through "as", which never
                    // equals MAT VIEW, so that row keeps its value.
                    if (String.Compare("MAT VIEW", t, true) == 0) row[columIndex] = "VIEW"; //Unify Views
                }
            }
            // Marks all rows as unchanged, so callers receive no pending additions or edits,
            // including the VIEW replacements made above.
            newTable.AcceptChanges();
            return newTable;
        }

        private void AddRestrictions(string key, string[] restrictions, StringBuilder selectStmt)
        {
            // SCHEMA_NAME is always passed as the column used to exclude system objects, whatever
            // the collection.
            string restrictionStr = GetRestrictions(key, "SCHEMA_NAME", restrictions);
            if (!String.IsNullOrEmpty(restrictionStr))
            {
                selectStmt.Append(restrictionStr);
                selectStmt.Append("\n");
            }
        }

        /// <summary>
        /// Builds a WHERE clause from the restriction values by position. Entry i filters column i
        /// of the key's s_RestrictionsTable entry, and null or empty entries are skipped but still
        /// hold their place. For Tables, {null, "T1"} gives WHERE ( TABLE_NAME = 'T1' ).
        /// CheckRestrictions has already limited the array's length for the collection.
        /// </summary>
        private string GetRestrictions(string key, string userNameCol, string[] restrictions)
        {
            bool hasRestrictions = false;
            bool firstRestriction = true;
            StringBuilder filterStmt = new StringBuilder();
            int index = 0;

            // A null restrictions array adds no filter at all.
            while (restrictions != null && index < restrictions.Length)
            {
                // Null and empty strings both mean "no filter" for their position.
                if (restrictions != null && restrictions[index] != null && restrictions[index].Length >= 1)
                {
                    hasRestrictions = true;

                    if (firstRestriction)
                    {
                        filterStmt.Append("WHERE ");
                        firstRestriction = false;
                    }
                    else
                    {
                        filterStmt.Append(" AND ");
                    }

                    filterStmt.Append("( ");
                    // SQL column names come from s_RestrictionsTable and are inserted unquoted;
                    // only the values are quoted.
                    filterStmt.Append(s_RestrictionsTable[key][index]);
                    filterStmt.Append(" = ");
                    filterStmt.Append("'");
                    // Single quotes in the value are escaped by HanaUtility.EscapeQuotationMarks
                    // before the value is wrapped in quotes.
                    filterStmt.Append(HanaUtility.EscapeQuotationMarks('\'', restrictions[index]));
                    filterStmt.Append("' )");

                }
                index++;
            }

            // exclude system objects if requested
            if (s_excludeSysObjects)
            {
                // s_excludeSysObjects is false in this class, so this clause is added only if that
                // field is changed. When it is added, the result is " ( NOT ( SCHEMA_NAME IN (
                // 'SYS') ) )".
                string[] sysObjects = new string[] { "SYS" };
                StringBuilder excludeSysObjectClause = new StringBuilder(string.Format(" ( NOT ( {0} IN ( ", userNameCol));
                for (int i = 0; i < sysObjects.Length; ++i)
                {
                    if (i > 0)
                        excludeSysObjectClause.Append(", ");

                    excludeSysObjectClause.Append(string.Format("'{0}'", HanaUtility.EscapeQuotationMarks('\'', sysObjects[i])));
                }
                excludeSysObjectClause.Append(") ) )");

                // The exclusion either extends an existing filter with AND or starts the clause
                // with WHERE.
                if (hasRestrictions)
                    filterStmt.Append(" AND ");
                else
                    filterStmt.Append("WHERE ");

                filterStmt.Append(excludeSysObjectClause.ToString());
            }

            // Returns an empty string when no restriction is set and the exclusion is off;
            // AddRestrictions then appends nothing.
            return filterStmt.ToString();
        }

        /// <summary>
        /// Runs selectStmt on the parent connection within its current transaction, and adds each
        /// result row to result. It opens the connection only if it is closed and closes it only in
        /// that case. The values array is sized to result's columns and reused for every row, since
        /// each Rows.Add builds a new row from its contents.
        /// </summary>
        private DataTable FillTable(string selectStmt, DataTable result)
        {
            CheckParent();
            bool closeConnection = false;

            HanaConnection conn = (HanaConnection)_parent.Target;
            if (conn.GetConnectionState() == ConnectionState.Closed)
            {
                closeConnection = true;
                conn.Open();
            }

            HanaCommand command = new HanaCommand(selectStmt, conn, conn.Transaction);

            // Result columns line up with the reader's fields by position, not by name.
            HanaDataReader dataReader = command.ExecuteReader();

            object[] values = new object[result.Columns.Count];

            while (dataReader.Read())
            {
                // GetValues copies the current row's fields into values, in order.
                dataReader.GetValues(values);
                result.Rows.Add(values);

            }
            // The reader is closed before the connection, so the connection has no open reader
            // when it is closed.
            dataReader.Close();

            if (closeConnection)
            {
                conn.Close();
            }

            return result;
        }

        private void CheckParent()
        {
			// A debug-build assertion only; in release builds nothing is checked, and callers go
			// on to dereference _parent.Target.
			System.Diagnostics.Debug.Assert(_parent != null && _parent.IsAlive, "_parent != null && _parent.IsAlive");
		}

        /// <summary>
        /// Rejects a restrictions array longer than the collection supports. A null array, or a
        /// collection name not in s_RestrictionsTable, passes without error, and GetSchema reports
        /// unknown names. Only the array's length counts, so for Tables {null, null, null, null}
        /// fails (four given, three supported), while {"S1"} passes.
        /// </summary>
        private void CheckRestrictions(string collection, string[] restrictions)
        {
            if (restrictions == null)
            {
                return;
            }

            // AllColumns takes the restrictions of Columns; an unknown collection is left for
            // GetSchema to report.
            string[] supportedRestrictions;
            // AllColumns has no entry of its own and borrows the three restrictions of Columns.
            if (!s_RestrictionsTable.TryGetValue(collection == c_AllColumnKey ? c_ColumnKey : collection, out supportedRestrictions))
            {
                return;
            }

            // A null entry, as for DataTypes or ReservedWords, supports zero restrictions, so any
            // non-empty array for those collections throws.
            int supportedLength = supportedRestrictions == null ? 0 : supportedRestrictions.Length;

            if (supportedLength < restrictions.Length)
            {


                // The resource message is formatted with the supported count, the collection name
                // and the count that was given.
                ArgumentException argException = new ArgumentException(
                    HanaRes.GetString(14959, supportedLength.ToString(), collection, restrictions.Length.ToString()),
                    "restrictions");
                HanaTrace.Exception(argException);
                throw argException;
            }
        }



    }
}
