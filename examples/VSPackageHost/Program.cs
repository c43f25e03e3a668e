// What Visual Studio's data designer does with the package, on the DDEX stand-in: it finds the
// package's provider object factory, shows the connection control and the provider's connection
// dialog, opens a connection and shows Server Explorer's tree of its objects as the package's DDEX
// XML lays it out, a column's mapped types, its identifier services and the browse-data command.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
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

            // A wrong password inside Visual Studio: the provider loads the package's
            // HanaDataObjectFactory by name and shows its connection dialog. The example plays the
            // user, who types the password again and presses OK.
            EventHandler user = null;
            user = (sender, e) =>
            {
                Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal);
                if (dialog != null)
                {
                    Application.Idle -= user;
                    dialog.Controls.Find("textBoxPwd", true)[0].Text = "manager";
                    ((Button)dialog.AcceptButton).PerformClick();
                }
            };
            Application.Idle += user;
            object objectFactory = package.CreateInstance("Sap.VSPackage.Hana.HanaDataObjectFactory");
            object connectDialog = objectFactory.GetType().GetMethod("CreateConnectionDialog2").Invoke(objectFactory,
                new object[] { null, connectionString.Replace("Password=manager", "Password=wrong") });
            Console.WriteLine("Connection dialog gave back: {0}", connectDialog.GetType().GetProperty("ConnectionString").GetValue(connectDialog));

            var support = (DataConnectionSupport)factory.CreateObject(typeof(DataConnectionSupport));
            var connection = new DataConnection(support, properties.ToFullString());

            // Server Explorer's tree, as the view support XML lays it out, with the objects the
            // object support XML's Enumerate actions list.
            var objects = (DataObjectSupport)support.GetService(typeof(DataObjectSupport));
            var views = (DataViewSupport)support.GetService(typeof(DataViewSupport));
            DataViewNode root = views.CreateConnectionNode(connection, objects);
            Print(root, "");

            // The columns of a table with their generic types, mapped from their native type.
            DataViewNode employees = Find(root, "EMPLOYEES");
            foreach (DataViewNode column in employees.Children.Where(n => n.TypeName == "TableColumn"))
            {
                Console.WriteLine("Column {0}: {1}", column.DisplayName, string.Join(", ",
                    new[] { "NativeDataType", "FrameworkDataType", "ProviderDbType", "ProviderDataType", "Nullable" }
                        .Select(c => c + "=" + objects.GetConceptValue(connection, "TableColumn", column.Row, c))));
            }

            // Identifiers: completed, shortened and written as text.
            var resolver = (DataObjectIdentifierResolver)support.GetService(typeof(DataObjectIdentifierResolver));
            object[] full = resolver.ExpandIdentifier("Table", new object[] { "EMPLOYEES" });
            Console.WriteLine("Table identifier: [{0}], contracted [{1}], as text {2}", string.Join(", ", full),
                string.Join(", ", resolver.ContractIdentifier("Table", full)),
                ((DataObjectIdentifierConverter)support.GetService(typeof(DataObjectIdentifierConverter))).ConvertToString("Table", employees.Identifier));
            Console.WriteLine("Data source: quotes {0}{1}, parameter prefix {2}", connection.SourceInformation["IdentifierOpenQuote"],
                connection.SourceInformation["IdentifierCloseQuote"], connection.SourceInformation["ParameterPrefix"]);

            // Browse Data on the EMPLOYEES node: the window with its rows.
            OleCommandStatus status = views.ExecuteCommand(connection, employees, "BrowseData");
            Application.DoEvents();
            Form browse = Application.OpenForms.Cast<Form>().Last();
            var grid = (DataGridView)browse.Controls[0];
            Console.WriteLine("Browse data (enabled {0}): window {1}", status.Enabled, browse.Text);
            foreach (DataRow row in ((DataTable)grid.DataSource).Rows)
            {
                Console.WriteLine("  " + string.Join(" | ", row.ItemArray));
            }
            return 0;
        }

        static void Print(DataViewNode node, string indent)
        {
            Console.WriteLine(indent + node.DisplayName);
            foreach (DataViewNode child in node.Children)
            {
                Print(child, indent + "  ");
            }
        }

        static DataViewNode Find(DataViewNode node, string name)
        {
            return node.DisplayName == name ? node : node.Children.Select(c => Find(c, name)).FirstOrDefault(n => n != null);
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
                    "INSERT INTO DEPARTMENTS VALUES (1, 'Sales')",
                    "INSERT INTO EMPLOYEES VALUES (1, 'Ann', 5000, 1), (2, 'Bob', 4200.50, 1)",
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
