using Microsoft.VisualStudio.Data;

namespace Sap.VSPackage.Hana {
    /// <summary>
    /// View support is loaded from the embedded resource of this name in this assembly.
    /// </summary>
    class HanaDataViewSupport : DataViewSupport {
        public HanaDataViewSupport()
            : base("Sap.VSPackage.Hana.DDEXDataViewSupport", typeof(HanaDataViewSupport).Assembly) {
        }
    }
}
