/*
 * Holds shared fixed values: key names, the provider's name "Sap.Data.Hana", and int.MaxValue as
 * the size given to blob columns.
 */
namespace Sap.VSPackage.Hana
{
	internal class Constants
	{
		public const string ConnStrKey = "ConnectionString";
		public const string DataSourceKey = "DataSource";
		public const string ConnectionsKey = "Connections";
		public const string DataSourcesKey = "DataSources";
		public const string OwnersKey = "Owners";
		public const string DisplayNameKey = "DisplayName";
		public const string ProviderName = "Sap.Data.Hana";
		public const int BlobColumnSize = int.MaxValue;
	}
}
