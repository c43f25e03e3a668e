/*
 * Names the data object types the Hana provider knows, which the identifier resolver uses as type
 * names, and tests whether a given name is one of them.
 */
using System;


namespace Sap.VSPackage.Hana {
    static class HanaDataObjectTypes {
        // NOTE: the type id's do not need to be capitalized - we do it here for readability
        public const string Root = "";
        public const string Catalog = "Catalog";
        public const string Domain = "Domain";
        public const string Table = "Table";
        public const string View = "View";
        public const string TableColumn = "TableColumn";
        public const string ViewColumn = "ViewColumn";
        public const string Procedure = "Procedure";
        public const string Function = "Function";
        public const string ProcedureParameter = "ProcedureParameter";
        public const string ProcedureColumn = "ProcedureColumn";
        public const string Schema = "Schema";

        /// <summary>
        /// Compares case-insensitively against each constant, so "table" matches Table. The empty
        /// string passes as Root, and null matches nothing and returns false. GetIdentifierLength
        /// uses a case-sensitive switch, so a name can pass here and still be rejected there;
        /// Domain passes here but has no identifier length.
        /// </summary>
        public static bool Contains(string type) {
            return "".Equals(type, StringComparison.InvariantCultureIgnoreCase) ||
                Catalog.Equals(type, StringComparison.InvariantCultureIgnoreCase) ||
                Domain.Equals(type, StringComparison.InvariantCultureIgnoreCase) ||
                Table.Equals(type, StringComparison.InvariantCultureIgnoreCase) ||
                View.Equals(type, StringComparison.InvariantCultureIgnoreCase) ||
                TableColumn.Equals(type, StringComparison.InvariantCultureIgnoreCase) ||
                Procedure.Equals(type, StringComparison.InvariantCultureIgnoreCase) ||
                Function.Equals(type, StringComparison.InvariantCultureIgnoreCase) ||
                ProcedureParameter.Equals(type, StringComparison.InvariantCultureIgnoreCase) ||
                ProcedureColumn.Equals(type, StringComparison.InvariantCultureIgnoreCase) ||
                ViewColumn.Equals(type, StringComparison.InvariantCultureIgnoreCase) ||
                Schema.Equals(type, StringComparison.InvariantCultureIgnoreCase);
        }
    }
}
