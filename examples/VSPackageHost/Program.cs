// What Visual Studio's data designer does with the package, on the DDEX stand-in: it finds the
// package's provider object factory, shows the connection control, opens a connection and lists
// its objects through the enumerator, identifier services, mapped-object converter and command
// handler that the package's DDEX XML names.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using Microsoft.VisualStudio.Data;
using Sap.Data.Hana;

namespace VSPackageHost
{
    public static class Program
    {
        // The GUID under which the package proffers HanaProviderObjectFactory (GuidList.guidStringObjectFactory).
        static readonly Guid ObjectFactoryGuid = new Guid("9A3F69D6-961A-48DA-A202-FF43F75BE4BC");

        [STAThread]
        public static int Main(string[] args)
        {
            string connectionString = args.Length > 0 ? args[0]
                : "Server=localhost:30015;Database=VSPACKAGE;UserName=SYSTEM;Password=manager";
            CreateObjects(connectionString);

            // Visual Studio loads the package and, once sited, runs its Initialize, which proffers
            // the factory; siting needs the Shell's WPF thread, so Initialize is called as SetSite would.
            Assembly package = typeof(Sap.VSPackage.Hana.HanaPackage).Assembly;
            var hanaPackage = new Sap.VSPackage.Hana.HanaPackage();
            typeof(Sap.VSPackage.Hana.HanaPackage).GetMethod("Initialize", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(hanaPackage, null);
            var factory = (DataProviderObjectFactory)((IServiceProvider)hanaPackage).GetService(package.GetTypes().First(t => t.GUID == ObjectFactoryGuid));

            // The Add Connection dialog.
            var properties = (DataConnectionProperties)factory.CreateObject(typeof(DataConnectionProperties));
            properties.Parse(connectionString);
            using (var form = new Form { Text = "Add Connection", ClientSize = new System.Drawing.Size(330, 270) })
            {
                var control = (DataConnectionUIControl)factory.CreateObject(typeof(DataConnectionUIControl));
                control.Initialize(properties);
                control.LoadProperties();
                form.Controls.Add(control);
                form.Show();
                Application.DoEvents();
                Console.WriteLine("Connection dialog: {0} (complete: {1})", properties.ToFullString(), properties.IsComplete);
            }

            var support = (DataConnectionSupport)factory.CreateObject(typeof(DataConnectionSupport));
            var connection = new DataConnection(support, properties.ToFullString());

            // The objects, with the enumerator that the object support XML names for each type.
            XmlDocument objects = ((DataObjectSupport)support.GetService(typeof(DataObjectSupport))).Document;
            var ns = new XmlNamespaceManager(objects.NameTable);
            ns.AddNamespace("d", objects.DocumentElement.NamespaceURI);
            var enumerator = (DataObjectEnumerator)Activator.CreateInstance(package.GetType(
                objects.SelectSingleNode("//d:RootType/d:Services/d:Service/@implementationType", ns).Value));
            enumerator.Site = connection;
            List(enumerator, "", null);
            string schema = List(enumerator, "Schema", new object[] { null, null });
            foreach (XmlElement type in objects.SelectNodes("//d:Type", ns))
            {
                string name = type.GetAttribute("name");
                string parent = name.StartsWith("Table") ? "EMPLOYEES" : name.StartsWith("View") ? "STAFF" : name.StartsWith("Procedure") ? "HEADCOUNT" : null;
                if (name != "Schema")
                {
                    List(enumerator, name, name.EndsWith("Column") || name.EndsWith("Key") || name.EndsWith("Parameter")
                        ? new object[] { null, schema, parent, null } : new object[] { null, schema, null });
                }
            }

            // Identifiers: completed, shortened and written as text.
            var resolver = (DataObjectIdentifierResolver)support.GetService(typeof(DataObjectIdentifierResolver));
            object[] full = resolver.ExpandIdentifier("Table", new object[] { "EMPLOYEES" });
            Console.WriteLine("Table identifier: [{0}], contracted [{1}], as text {2}", string.Join(", ", full),
                string.Join(", ", resolver.ContractIdentifier("Table", full)),
                ((DataObjectIdentifierConverter)support.GetService(typeof(DataObjectIdentifierConverter))).ConvertToString("Table", new object[] { null, schema, "Staff list" }));
            Console.WriteLine("Data source: quotes {0}{1}, parameter prefix {2}", connection.SourceInformation["IdentifierOpenQuote"],
                connection.SourceInformation["IdentifierCloseQuote"], connection.SourceInformation["ParameterPrefix"]);

            // A column's mapped members.
            var converter = (IDataMappedObjectConverter)Activator.CreateInstance(package.GetType(
                objects.SelectSingleNode("//d:MappedType/d:Services/d:Service/@implementationType", ns).Value));
            converter.GetType().GetProperty("Site").SetValue(converter, connection);
            foreach (string member in new[] { "FrameworkType", "DbType", "ProviderType" })
            {
                Console.WriteLine("NVARCHAR {0}: {1}", member, converter.ConvertToMappedMember("TableColumn", member, new object[] { "NVARCHAR" }, null));
            }

            // The browse-data command on the EMPLOYEES node, with the handler the view support XML names.
            XmlDocument views = ((DataViewSupport)support.GetService(typeof(DataViewSupport))).Document;
            var binding = (XmlElement)views.SelectSingleNode("//*[local-name()='CommandBinding']");
            var handler = (DataViewCommandHandler)Activator.CreateInstance(package.GetType(binding.GetAttribute("handler"), true), true);
            handler.Initialize(new DataViewHierarchyAccessor(connection, new Dictionary<int, object[]> { { 1, full } }, new[] { 1 }));
            var command = new OleCommand(new Guid(binding.GetAttribute("guid")), Convert.ToInt32(binding.GetAttribute("cmdid"), 16));
            OleCommandStatus status = handler.GetCommandStatus(new[] { 1 }, command, OleCommandTextType.None, new OleCommandStatus());
            handler.ExecuteCommand(1, command, OleCommandExecutionOption.DoDefault, null);
            Console.WriteLine("Browse data: supported {0}, visible {1}, enabled {2}", status.Supported, status.Visible, status.Enabled);
            return 0;
        }

        // Prints the objects of a type; returns the last one's name.
        static string List(DataObjectEnumerator enumerator, string type, object[] restrictions)
        {
            DataReader reader = enumerator.EnumerateObjects(type, null, restrictions, null, null);
            var rows = new List<string>();
            string name = null;
            while (reader.Read())
            {
                name = Enumerable.Range(0, reader.ItemCount).Where(i => reader.GetName(i) == "Name").Select(i => reader.GetItem(i) as string).FirstOrDefault();
                rows.Add("(" + string.Join(", ", Enumerable.Range(0, reader.ItemCount).Select(i => reader.GetName(i) + "=" + reader.GetItem(i))) + ")");
            }
            reader.Close();
            Console.WriteLine("{0}: {1}", type.Length == 0 ? "Root" : type, string.Join(" ", rows));
            return name;
        }

        // The user's database objects that Server Explorer shows.
        static void CreateObjects(string connectionString)
        {
            using (var connection = new HanaConnection(connectionString))
            {
                connection.Open();
                foreach (string drop in new[] { "DROP VIEW STAFF", "DROP TABLE EMPLOYEES", "DROP TABLE DEPARTMENTS" })
                {
                    try { new HanaCommand(drop, connection).ExecuteNonQuery(); } catch (HanaException) { }
                }
                foreach (string sql in new[] {
                    "CREATE TABLE DEPARTMENTS (ID INTEGER PRIMARY KEY, NAME NVARCHAR(40) UNIQUE)",
                    "CREATE TABLE EMPLOYEES (ID INTEGER PRIMARY KEY, NAME NVARCHAR(40) NOT NULL, SALARY DECIMAL(10,2), DEPT_ID INTEGER REFERENCES DEPARTMENTS (ID))",
                    "CREATE VIEW STAFF AS SELECT E.NAME, D.NAME AS DEPARTMENT FROM EMPLOYEES E JOIN DEPARTMENTS D ON D.ID = E.DEPT_ID",
                    "CREATE PROCEDURE HEADCOUNT (IN DEPT INTEGER, OUT N INTEGER) AS BEGIN SELECT COUNT(*) INTO N FROM EMPLOYEES WHERE DEPT_ID = :DEPT; END",
                    "CREATE FUNCTION DOUBLED (X INTEGER) RETURNS INTEGER AS BEGIN SELECT 2 * :X FROM DUMMY; END" })
                {
                    new HanaCommand(sql, connection).ExecuteNonQuery();
                }
            }
        }
    }
}
