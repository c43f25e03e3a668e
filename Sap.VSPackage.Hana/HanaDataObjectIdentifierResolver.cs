/*
 * Converts between full and partial identifiers for Hana data objects. A full identifier has a
 * fixed length per object type, taken from GetIdentifierLength. Contracting drops the first
 * element for every type except Root. Expanding right-aligns a partial identifier in a full-length
 * array padded with empty strings at the front. The conversions are public static methods,
 * callable without a resolver instance.
 */
using System;
using Microsoft.VisualStudio.Data;
using Sap.Data.Hana;

namespace Sap.VSPackage.Hana {
    class HanaDataObjectIdentifierResolver : DataObjectIdentifierResolver {
        private DataConnection connection;

        public HanaDataObjectIdentifierResolver(DataConnection connection) {
            this.connection = connection;
        }
        protected override object[] QuickContractIdentifier(string typeName, object[] fullIdentifier) {
            return HanaDataObjectIdentifierResolver.ContractIdentifier(typeName, fullIdentifier);
        }

        public static object[] ContractIdentifier(string typeName, object[] fullIdentifier) {
            // get rid of the server prefix        
            if (typeName == null) {
                throw new ArgumentNullException("typeName");
            }

            // Root's type name is the empty string, so a typeName of "" returns the identifier
            // unchanged.
            if (typeName.Equals(HanaDataObjectTypes.Root, StringComparison.InvariantCultureIgnoreCase)) {
                return fullIdentifier;
            }

            // For example {"srv","SYS","T1"} becomes {"SYS","T1"}; an empty fullIdentifier gives a
            // size of -1, which throws.
            object[] result = new object[fullIdentifier.Length - 1];

            for (int index = 1; index < fullIdentifier.Length; index++) {
                result[index - 1] = fullIdentifier[index];
            }

            return result;
        }

        protected override object[] QuickExpandIdentifier(string typeName, object[] partialIdentifier) {
            return HanaDataObjectIdentifierResolver.ExpandIdentifier(typeName, partialIdentifier);
        }

        public static object[] ExpandIdentifier(string typeName, object[] partialIdentifier) {
            if (typeName == null) {
                throw new ArgumentNullException("typeName");
            }

            int length = GetIdentifierLength(typeName);
            object[] result = new object[length];

            for (int i = 0; i < result.Length; i++) {
                // Padding with "" rather than null means the leading parts the caller left out
                // come back as empty strings.
                result[i] = "";
            }

            if (partialIdentifier != null) {
                if (partialIdentifier.Length > length) {
                    throw new InvalidOperationException();
                }

                // Copying to the end aligns parts to the right: for Table (length 3), {"SYS","T1"}
                // gives {"","SYS","T1"}. A null partial identifier gives all empty strings.
                partialIdentifier.CopyTo(result, length - partialIdentifier.Length);
            }

            return result;
        }

        public static int GetIdentifierLength(string typeName) {
            // The switch is case-sensitive. Catalog shares Root's length of 1. Domain is a known
            // type in HanaDataObjectTypes but has no case here, so it throws NotSupportedException
            // like any unknown name.
            switch (typeName) {
                case HanaDataObjectTypes.Root:
                case HanaDataObjectTypes.Catalog:
                    return 1;
                case HanaDataObjectTypes.Schema:
                    return 2;
                case HanaDataObjectTypes.Table:
                case HanaDataObjectTypes.View:
                case HanaDataObjectTypes.Procedure:
                case HanaDataObjectTypes.Function:
                    return 3;
                case HanaDataObjectTypes.TableColumn:
                case HanaDataObjectTypes.ViewColumn:
                    return 4;
                case HanaDataObjectTypes.ProcedureParameter:
                case HanaDataObjectTypes.ProcedureColumn:
                    return 4;
                default:
                    throw new NotSupportedException();
            }
        }
    }
}
