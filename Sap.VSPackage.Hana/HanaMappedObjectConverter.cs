/*
 * Mapped object converter that checks its arguments before passing the conversion of underlying
 * values to the ADO.NET base class.
 */
using System;
using Microsoft.VisualStudio.Data.Framework.AdoDotNet;

namespace Sap.VSPackage.Hana
{
    class HanaMappedObjectConverter : AdoDotNetMappedObjectConverter
    {
        public HanaMappedObjectConverter() { }

        #region Overrides of AdoDotNetMappedObjectConverter

        protected override object ConvertToMappedMember(string typeName, string mappedMemberName, object[] underlyingValues, object[] parameters)
        {
            // does not handle parameters

            if (typeName == null) {
                throw new ArgumentNullException("typeName");
            }

            if (mappedMemberName == null) {
                throw new ArgumentNullException("mappedMemberName");
            }

            // Any non-null parameters array, even an empty one, is rejected; only null passes.
            if (parameters != null) {
                throw new ArgumentException("This mapped object converter does not accept parameters.", "parameters");
            }

            return base.ConvertToMappedMember(typeName, mappedMemberName, underlyingValues, parameters);
        }

        #endregion
    }
}
