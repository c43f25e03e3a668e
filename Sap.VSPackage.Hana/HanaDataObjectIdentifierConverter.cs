/*
 * Formats one part of an object identifier, optionally wrapping it in the connection's identifier
 * quote characters. The quotes are read from the connection's source information on each call, and
 * HanaDataSourceInformation sets both to a double quote.
 */
using Microsoft.VisualStudio.Data;
using Microsoft.VisualStudio.Data.AdoDotNet;

namespace Sap.VSPackage.Hana {
    class HanaDataObjectIdentifierConverter : AdoDotNetObjectIdentifierConverter {
        private DataConnection connection;

        public HanaDataObjectIdentifierConverter(DataConnection connection):base(connection) {
            this.connection = connection;
        }

        protected override string FormatPart(string typeName, object identifierPart, bool withQuotes) {
            if (identifierPart == null) {
                return string.Empty;
            }
            // id used to enclose names in quotes when using FQNs
            string openQuote = (string)connection.SourceInformation["IdentifierOpenQuote"];
            string closeQuote = (string)connection.SourceInformation["IdentifierCloseQuote"];

            // Non-string parts count as empty, so only strings produce output; whitespace is
            // trimmed before any quoting.
            string part = (identifierPart is string) ? ((string)identifierPart).Trim() : string.Empty;


            if (part.Equals(string.Empty)) {
                return string.Empty;
            }

            // enclose the part within quotes
            if (withQuotes && !this.IsQuoted(part)) {

                // Only the missing side is added: MYTAB becomes "MYTAB", while "MYTAB already
                // starts with a quote and gets only the closing one.
                if (!part.StartsWith(openQuote)) {
                    part = openQuote + part;
                }

                if (!part.EndsWith(closeQuote)) {
                    part += closeQuote;
                }
            }

            return part;
        }

        private bool IsQuoted(string value) {
            string openQuote = (string)connection.SourceInformation["IdentifierOpenQuote"];
            string closeQuote = (string)connection.SourceInformation["IdentifierCloseQuote"];
            return value.StartsWith(openQuote) && value.EndsWith(closeQuote);
        }
    }
}
