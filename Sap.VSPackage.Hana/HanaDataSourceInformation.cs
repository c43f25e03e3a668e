/*
 * Describes the Hana data source to Visual Studio's data tools by registering property values when
 * it is constructed: double-quote identifier quotes, dot separators, schemas supported but
 * catalogs not, and colon-prefixed parameters. HanaDataObjectIdentifierConverter reads
 * IdentifierOpenQuote and IdentifierCloseQuote from here to quote identifier parts.
 */
using Microsoft.VisualStudio.Data;
using Microsoft.VisualStudio.Data.AdoDotNet;

namespace Sap.VSPackage.Hana {
    class HanaDataSourceInformation : AdoDotNetDataSourceInformation {
        internal const string Catalog = "";
        internal const string OpenQuote = "\"";
        internal const string CloseQuote = "\"";

        public HanaDataSourceInformation(DataConnection connection) : base(connection) {
            this.AddProperty("DefaultSchema");
            this.AddProperty("DefaultCatalog", Catalog);
            this.AddProperty("DefaultSchema", null);
            this.AddProperty("SupportsAnsi92Sql", true);
            this.AddProperty("SupportsQuotedIdentifierParts", true);
            this.AddProperty("IdentifierOpenQuote", OpenQuote);
            this.AddProperty("IdentifierCloseQuote", CloseQuote);
            this.AddProperty("ServerSeparator", ".");
            this.AddProperty("CatalogSupported", false);
            this.AddProperty("CatalogSupportedInDml", false);
            this.AddProperty("SchemaSupported", true);
            this.AddProperty("SchemaSupportedInDml", true);
            this.AddProperty("SchemaSeparator", ".");
            this.AddProperty("ParameterPrefix", ":");
            // The colon prefix is part of the parameter name itself, as in :id.
            this.AddProperty("ParameterPrefixInName", true);
            this.AddProperty("SupportsCommandTimeout", false);
            this.AddProperty("CommandDeriveParametersSupport", 7);
            this.AddProperty("CommandDeriveSchemaSupport", 7);
            this.AddProperty("CommandExecuteSupport", 7);
            // Input, output and return-value parameters are all supported, combined as flags.
            this.AddProperty("CommandParameterSupport", DataParameterDirection.In | DataParameterDirection.Out | DataParameterDirection.ReturnValue);
        }
    }

}
