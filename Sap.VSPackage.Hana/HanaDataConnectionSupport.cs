/*
 * Connection support for the Sap.Data.Hana provider that supplies the Hana-specific services
 * Visual Studio's data tools ask for. The source information, identifier converter and identifier
 * resolver are built over the site cast to DataConnection. That lets the Hana classes read quote
 * characters and other properties from the live connection.
 */
using System;
using Microsoft.VisualStudio.Data.AdoDotNet;

namespace Sap.VSPackage.Hana {
    class HanaDataConnectionSupport : AdoDotNetConnectionSupport {
        public HanaDataConnectionSupport() : base("Sap.Data.Hana") { }
        protected override Microsoft.VisualStudio.Data.DataSourceInformation CreateDataSourceInformation() {
            return new HanaDataSourceInformation(base.Site as Microsoft.VisualStudio.Data.DataConnection);
        }

        protected override Microsoft.VisualStudio.Data.DataObjectIdentifierConverter CreateObjectIdentifierConverter() {
            return new HanaDataObjectIdentifierConverter(base.Site as Microsoft.VisualStudio.Data.DataConnection);
        }

        /// <summary>
        /// Each request creates a new object, so two requests for the same service return distinct
        /// instances; any other service type goes to the base implementation.
        /// </summary>
        protected override object GetServiceImpl(Type serviceType) {
            if (serviceType == typeof(Microsoft.VisualStudio.Data.DataViewSupport)) {
                return new HanaDataViewSupport();
            } else if (serviceType == typeof(Microsoft.VisualStudio.Data.DataObjectSupport)) {
                return new HanaDataObjectSupport();
            } else if (serviceType == typeof(Microsoft.VisualStudio.Data.DataObjectIdentifierResolver)) {
                return new HanaDataObjectIdentifierResolver(base.Site as Microsoft.VisualStudio.Data.DataConnection);
            } else if (serviceType == typeof(Microsoft.VisualStudio.Data.DataObjectIdentifierConverter)) {
                return new HanaDataObjectIdentifierConverter(base.Site as Microsoft.VisualStudio.Data.DataConnection);
            }
            return base.GetServiceImpl(serviceType);
        }
    }
}
