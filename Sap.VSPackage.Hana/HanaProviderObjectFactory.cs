/*
 * Provider object factory, identified by GuidList's object factory GUID, that gives Visual Studio
 * the Hana connection support, connection UI control and connection properties. Only exact type
 * matches get Hana objects; every other requested type falls through to the base factory.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio.Data;
using Microsoft.VisualStudio.Data.AdoDotNet;

namespace Sap.VSPackage.Hana
{
    [Guid(GuidList.guidStringObjectFactory)]
    class HanaProviderObjectFactory : AdoDotNetProviderObjectFactory
    {
        public HanaProviderObjectFactory() { }

        #region Overrides of AdoDotNetProviderObjectFactory

        public override object CreateObject(Type objectType) {
            if (objectType == typeof(DataConnectionSupport)) {
                return new HanaDataConnectionSupport();
            }
            else if (objectType == typeof(DataConnectionUIControl)) {
                return new HanaDataConnectionUIControl();
            }
            else if (objectType == typeof(DataConnectionProperties)) {
                return new HanaDataConnectionProperties();
            }

            return base.CreateObject(objectType);
        }

        #endregion
    }
}
