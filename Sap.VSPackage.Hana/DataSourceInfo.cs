using System.Reflection;

namespace Sap.VSPackage.Hana {
    /// <summary>
    /// Class to store information about the DataSource
    /// </summary>
    public class DataSourceInfo {
        /// <summary>
        /// Identifies the data source, the assembly holding it, and the full type name of its
        /// object factory.
        /// </summary>
        public string Name;
        public string CodeBase;
        public string DataObjectFactory;

        public DataSourceInfo(string name, string codeBase, string dataObjectFactory) {
            this.Name = name;
            this.CodeBase = codeBase;
            this.DataObjectFactory = dataObjectFactory;
        }


        /// <summary>
        /// Class to create an object with information about the Hana DataSource
        /// </summary>
        public static DataSourceInfo GetHanaDataSourceInfo() {
            // The code base is the assembly's full display name, not a file path.
            return new DataSourceInfo("Hana",
            Assembly.GetExecutingAssembly().FullName,
            "Sap.VSPackage.Hana.HanaDataObjectFactory");
        }
    }
}
