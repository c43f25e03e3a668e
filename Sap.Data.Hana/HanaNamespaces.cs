// Namespaces that HanaDataAdapter imports; the provider keeps no types in them.
namespace Sap.Data.Hana.Resources { }
namespace Sap.Data.Hana.Support.Diagnostics { }
