/*
 * Loads data object support from the resource named Sap.VSPackage.Hana.DDEXDataObjectSupport in
 * this assembly.
 */
using Microsoft.VisualStudio.Data;

namespace Sap.VSPackage.Hana {
    class HanaDataObjectSupport : DataObjectSupport {
        public HanaDataObjectSupport()
            : base("Sap.VSPackage.Hana.DDEXDataObjectSupport", typeof(HanaDataObjectSupport).Assembly) {
        }
    }
}
