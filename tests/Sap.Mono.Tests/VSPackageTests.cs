/*
 * Tests drive the Visual Studio data-designer package the way the designer does, over the HANA
 * provider, using the factory of services the package proffers. The static constructor runs the
 * package's Initialize by reflection, keeps the factory, and builds one schema of tables, a view,
 * a procedure and a function. Every test then works on that one database through the Support,
 * Names, Child and Key helpers. Two tests insert rows into it, so row checks pick their row by
 * value.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.VisualStudio.Data;
using Sap.Data.Hana;
using Sap.VSPackage.Hana;
using Xunit;

// The data-designer package as Visual Studio's data designer drives it (stubs/Microsoft.VisualStudio.Data),
// over the provider under Mono; the connection control needs a display (Xvfb).
public class VSPackageTests
{
    /// <summary>
    /// The database name carries a fresh GUID, so each run of the class gets a name no earlier run
    /// used.
    /// </summary>
    static readonly string ConnectionString = "Server=localhost:30015;Database=VS" + Guid.NewGuid().ToString("N") + ";UserName=SYSTEM;Password=manager";
    /// <summary>
    /// Set once by the static constructor and shared by every test.
    /// </summary>
    static readonly DataProviderObjectFactory Factory;

    /// <summary>
    /// Runs once before the first test; an exception here fails type initialization and with it
    /// every test.
    /// </summary>
    static VSPackageTests()
    {
        // The factory the package proffers once Initialize has run (SetSite runs it inside Visual Studio).
        var package = new HanaPackage();
        // Initialize is a non-public instance method taking no arguments, hence the binding flags
        // and the null argument list.
        typeof(HanaPackage).GetMethod("Initialize", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(package, null);
        // The service type is the type in the package assembly whose GUID matches; First throws if
        // there is none.
        Factory = (DataProviderObjectFactory)((IServiceProvider)package).GetService(
            typeof(HanaPackage).Assembly.GetTypes().First(t => t.GUID == new Guid("9A3F69D6-961A-48DA-A202-FF43F75BE4BC")));

        using (var connection = new HanaConnection(ConnectionString))
        {
            connection.Open();
            // DEPT must come before EMP, whose DEPT_ID references it, and both before the view and
            // procedure that read them.
            foreach (string sql in new[] {
                "CREATE TABLE DEPT (ID INTEGER PRIMARY KEY, NAME NVARCHAR(40) UNIQUE)",
                "CREATE TABLE EMP (ID INTEGER PRIMARY KEY, NAME NVARCHAR(40) NOT NULL, PAY DECIMAL(10,2), DEPT_ID INTEGER REFERENCES DEPT (ID))",
                "CREATE TABLE SHIFT (DAY INTEGER NOT NULL, HOUR INTEGER NOT NULL, UNIQUE (DAY, HOUR))",
                "CREATE VIEW STAFF AS SELECT E.NAME, D.NAME AS DEPARTMENT FROM EMP E JOIN DEPT D ON D.ID = E.DEPT_ID",
                "CREATE PROCEDURE HEADCOUNT (IN DEPT INTEGER, OUT N INTEGER) AS BEGIN SELECT COUNT(*) INTO N FROM EMP WHERE DEPT_ID = :DEPT; END",
                "CREATE FUNCTION DOUBLED (X INTEGER) RETURNS INTEGER AS BEGIN SELECT 2 * :X FROM DUMMY; END" })
            {
                new HanaCommand(sql, connection).ExecuteNonQuery();
            }
        }
    }

    /// <summary>
    /// Each call makes a new support object and a new DataConnection over the shared string;
    /// callers take services from the returned support.
    /// </summary>
    static DataConnectionSupport Support(out DataConnection connection)
    {
        var support = (DataConnectionSupport)Factory.CreateObject(typeof(DataConnectionSupport));
        connection = new DataConnection(support, ConnectionString);
        return support;
    }

    // The objects of a type, listed by the Enumerate action of the package's object support XML.
    static List<string> Names(string type, params object[] restrictions)
    {
        DataConnection connection;
        DataConnectionSupport support = Support(out connection);
        // Each row maps column names to values; the root type's rows have no Name, so its Server
        // value is read instead, e.g. Names("", null, null) gives "localhost".
        return ((DataObjectSupport)support.GetService(typeof(DataObjectSupport))).EnumerateObjects(connection, type, restrictions)
            .Select(row => (string)(row.ContainsKey("Name") ? row["Name"] : row["Server"])).ToList();
    }

    static DataViewNode Child(DataViewNode node, string name)
    {
        // Single throws unless exactly one child has that name, so a missing or duplicated node
        // fails right there.
        return node.Children.Single(c => c.DisplayName == name);
    }

    static string Key(string property)
    {
        // Maps a property name to the builder's keyword, so the assertions need not spell keywords
        // themselves.
        return new HanaConnectionStringBuilder().GetKeyword(property);
    }

    [Fact]
    public void ConnectionDialogShowsHostOrDsnAndLoginAndWritesWhatTheUserTypes()
    {
        var properties = (DataConnectionProperties)Factory.CreateObject(typeof(DataConnectionProperties));
        // With nothing parsed the properties are incomplete; server, user and password together
        // make them complete.
        Assert.False(properties.IsComplete);
        properties.Parse("Server=myhost:30015;Database=DB1;UserName=bob;Password=secret");
        Assert.True(properties.IsComplete);

        using (var form = new Form())
        {
            var control = (DataConnectionUIControl)Factory.CreateObject(typeof(DataConnectionUIControl));
            control.Initialize(properties);
            control.LoadProperties();
            form.Controls.Add(control);
            // The form is shown and events pumped so the control lays out and wires its handlers
            // before the checks.
            form.Show();
            Application.DoEvents();
            // Find searches nested controls; Single demands exactly one match per name.
            Func<string, Control> find = name => control.Controls.Find(name, true).Single();
            Assert.True(((RadioButton)find("radioButtonHost")).Checked);
            Assert.Equal("myhost:30015", find("textBoxHost").Text);
            Assert.True(find("textBoxDatabase").Enabled);
            Assert.False(find("comboBoxDSN").Enabled);
            Assert.True(((TextBox)find("textBoxPwd")).UseSystemPasswordChar);
            Assert.True(find("groupBoxLogin").Top > find("groupBoxDataSource").Bottom);

            // Typed text is trimmed before it is stored: "  alice " becomes "alice".
            find("textBoxUserID").Text = "  alice ";
            Assert.Equal("alice", properties[Key("UserName")]);
            ((RadioButton)find("radioButtonDSN")).Checked = true;
            find("comboBoxDSN").Text = "HANADSN";
            Assert.Null(properties[Key("Server")]);
            Assert.Equal("HANADSN", properties[Key("DataSourceName")]);
            Assert.False(find("textBoxDatabase").Enabled);

            ((RadioButton)find("radioButtonNone")).Checked = true;
            Assert.Null(properties[Key("DataSourceName")]);
            Assert.True(properties.IsComplete);
            find("textBoxPwd").Text = "";
            Assert.False(properties.IsComplete);
        }
    }

    [Fact]
    public void ConnectionDialogOfTheProviderGivesBackTheEditedStringOrNothing()
    {
        // As HanaConnection does on a wrong password: the factory by name, the method by reflection.
        object factory = typeof(HanaPackage).Assembly.CreateInstance("Sap.VSPackage.Hana.HanaDataObjectFactory");
        // CreateConnectionDialog2 is called by reflection on a factory made by type name.
        MethodInfo create = factory.GetType().GetMethod("CreateConnectionDialog2");
        // Runs twice, once pressing OK and once Cancel.
        foreach (string button in new[] { "okButton", "cancelButton" })
        {
            EventHandler user = null;
            // The dialog is modal, so Invoke blocks; this handler runs from the dialog's message
            // loop when it idles.
            user = (sender, e) =>
            {
                Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal);
                if (dialog != null)
                {
                    // Unhooks itself first so it acts on the dialog only once per pass.
                    Application.Idle -= user;
                    dialog.Controls.Find("textBoxPwd", true).Single().Text = "right";
                    ((Button)dialog.Controls.Find(button, true).Single()).PerformClick();
                }
            };
            Application.Idle += user;
            // Returns only after the button closes the dialog.
            object result = create.Invoke(factory, new object[] { null, "Server=myhost:30015;UserName=bob;Password=wrong" });
            if (button == "okButton")
            {
                // The result's ConnectionString is read by reflection: OK gives the typed password
                // with the server kept from the input string.
                var edited = new HanaConnectionStringBuilder((string)result.GetType().GetProperty("ConnectionString").GetValue(result));
                Assert.Equal("right", edited.Password);
                Assert.Equal("myhost:30015", edited.Server);
            }
            else
            {
                // Cancel gives no result at all.
                Assert.Null(result);
            }
        }
    }

    [Fact]
    public void ServerExplorerShowsTheTreeOfTheViewXmlWithMappedColumnTypes()
    {
        DataConnection connection;
        DataConnectionSupport support = Support(out connection);
        var objects = (DataObjectSupport)support.GetService(typeof(DataObjectSupport));
        DataViewNode root = ((DataViewSupport)support.GetService(typeof(DataViewSupport))).CreateConnectionNode(connection, objects);
        // The root node shows the host from the connection string, without its port.
        Assert.Equal("localhost", root.DisplayName);
        DataViewNode schema = Child(root, "SYSTEM");
        // The folders come in this order under the schema.
        Assert.Equal(new[] { "Tables", "Views", "Procedures", "Functions" }, schema.Children.Select(c => c.DisplayName));
        DataViewNode emp = Child(Child(schema, "Tables"), "EMP");
        // The node's identifier is expanded to three parts, with an empty catalog before schema
        // and table.
        Assert.Equal(new object[] { "", "SYSTEM", "EMP" }, emp.Identifier);
        // Columns come first, then the primary and foreign key constraints.
        Assert.Equal(new[] { "ID", "NAME", "PAY", "DEPT_ID", "PK_EMP", "FK_EMP_0" }, emp.Children.Select(c => c.DisplayName));
        Assert.Equal(new[] { "DEPT", "N" }, Child(Child(schema, "Procedures"), "HEADCOUNT").Children.Select(c => c.DisplayName));
        Assert.Equal(new[] { "NAME", "DEPARTMENT" }, Child(Child(schema, "Views"), "STAFF").Children.Select(c => c.DisplayName));

        // PAY is DECIMAL(10,2); each concept maps it to its decimal form. The provider type goes
        // through Convert.ToInt32, so a boxed enum or integer both compare.
        Dictionary<string, object> pay = Child(emp, "PAY").Row;
        Assert.Equal("DECIMAL", objects.GetConceptValue(connection, "TableColumn", pay, "NativeDataType"));
        Assert.Equal(typeof(decimal), objects.GetConceptValue(connection, "TableColumn", pay, "FrameworkDataType"));
        Assert.Equal(DbType.Decimal, objects.GetConceptValue(connection, "TableColumn", pay, "ProviderDbType"));
        Assert.Equal((int)HanaDbType.Decimal, Convert.ToInt32(objects.GetConceptValue(connection, "TableColumn", pay, "ProviderDataType")));
    }

    [Fact]
    public void EnumeratorListsEachObjectType()
    {
        Assert.Equal(new[] { "localhost" }, Names("", null, null));
        Assert.Equal(new[] { "SYSTEM" }, Names("Schema", null, null));
        // Restrictions run catalog, schema, object name; null leaves a level unfiltered.
        Assert.Equal(new[] { "DEPT", "EMP", "SHIFT" }, Names("Table", null, "SYSTEM", null));
        Assert.Equal(new[] { "ID", "NAME", "PAY", "DEPT_ID" }, Names("TableColumn", null, "SYSTEM", "EMP", null));
        Assert.Equal(new[] { "STAFF" }, Names("View", null, "SYSTEM", null));
        Assert.Equal(new[] { "NAME", "DEPARTMENT" }, Names("ViewColumn", null, "SYSTEM", "STAFF", null));
        // The procedure list holds the function DOUBLED as well as HEADCOUNT; the function list
        // holds only DOUBLED.
        Assert.Equal(new[] { "DOUBLED", "HEADCOUNT" }, Names("Procedure", null, "SYSTEM", null));
        Assert.Equal(new[] { "DOUBLED" }, Names("Function", null, "SYSTEM", null));
        Assert.Equal(new[] { "DEPT", "N" }, Names("ProcedureParameter", null, "SYSTEM", "HEADCOUNT", null));
        Assert.Equal(new[] { "DEPT", "N" }, Names("ProcedureColumn", null, "SYSTEM", "HEADCOUNT", null));
        // DEPT has a primary key and a UNIQUE on NAME; Take(1) checks only the first key listed.
        Assert.Equal(new[] { "PK_DEPT" }, Names("TableUniqueKey", null, "SYSTEM", "DEPT", null).Take(1));
        Assert.Equal(new[] { "ID" }, Names("TableUniqueKeyColumn", null, "SYSTEM", "EMP", null, null));
        // The composite UNIQUE of SHIFT yields its columns in declared order.
        Assert.Equal(new[] { "DAY", "HOUR" }, Names("TableUniqueKeyColumn", null, "SYSTEM", "SHIFT", null, null));
        Assert.Single(Names("TableForeignKey", null, "SYSTEM", "EMP", null));
        Assert.Equal(new[] { "DEPT_ID" }, Names("TableForeignKeyColumn", null, "SYSTEM", "EMP", null, null));
        // A table name that matches nothing gives an empty list, not an error.
        Assert.Empty(Names("Table", null, "SYSTEM", "NOPE"));
    }

    [Fact]
    public void IdentifiersAreExpandedContractedAndQuoted()
    {
        DataConnection connection;
        DataConnectionSupport support = Support(out connection);
        var resolver = (DataObjectIdentifierResolver)support.GetService(typeof(DataObjectIdentifierResolver));
        // Expanding prepends the empty catalog; contracting removes it again.
        Assert.Equal(new object[] { "", "SYSTEM", "EMP" }, resolver.ExpandIdentifier("Table", new object[] { "SYSTEM", "EMP" }));
        Assert.Equal(new object[] { "SYSTEM", "EMP", "ID" }, resolver.ContractIdentifier("TableColumn", new object[] { "", "SYSTEM", "EMP", "ID" }));
        // A one-part root identifier stays as it is.
        Assert.Equal(new object[] { "srv" }, resolver.ContractIdentifier("", new object[] { "srv" }));
        // Too many parts throws InvalidOperationException; an unknown type such as Domain throws
        // NotSupportedException.
        Assert.Throws<InvalidOperationException>(() => resolver.ExpandIdentifier("Table", new object[] { "a", "b", "c", "d" }));
        Assert.Throws<NotSupportedException>(() => resolver.ExpandIdentifier("Domain", null));

        var converter = (DataObjectIdentifierConverter)support.GetService(typeof(DataObjectIdentifierConverter));
        // A null catalog is dropped, spaces around " SYSTEM " are trimmed, and the embedded space
        // of "Staff list" is kept inside quotes.
        Assert.Equal("\"SYSTEM\".\"Staff list\"", converter.ConvertToString("Table", new object[] { null, " SYSTEM ", "Staff list" }));
        // Quotes already present are stripped before quoting again, even the unmatched one in
        // "\"EMP".
        Assert.Equal("\"SYSTEM\".\"EMP\"", converter.ConvertToString("Table", new object[] { "", "\"SYSTEM\"", "\"EMP" }));
    }

    [Fact]
    public void DataSourceInformationAndBrowseDataCommand()
    {
        DataConnection connection;
        DataConnectionSupport support = Support(out connection);
        Assert.Equal("\"", connection.SourceInformation["IdentifierOpenQuote"]);
        Assert.Equal(":", connection.SourceInformation["ParameterPrefix"]);
        Assert.Equal(false, connection.SourceInformation["CatalogSupported"]);
        Assert.Equal(DataParameterDirection.In | DataParameterDirection.Out | DataParameterDirection.ReturnValue,
            connection.SourceInformation["CommandParameterSupport"]);

        // Browse Data on a view's node, bound by the view support XML: a window with its rows.
        using (var data = new HanaConnection(ConnectionString))
        {
            data.Open();
            // Two statements in one command; the department and employee give the STAFF join a row
            // to show.
            new HanaCommand("INSERT INTO DEPT VALUES (2, 'Support'); INSERT INTO EMP VALUES (5, 'Eve', 10, 2)", data).ExecuteNonQuery();
        }
        var views = (DataViewSupport)support.GetService(typeof(DataViewSupport));
        DataViewNode root = views.CreateConnectionNode(connection, (DataObjectSupport)support.GetService(typeof(DataObjectSupport)));
        DataViewNode staff = Child(Child(Child(root, "SYSTEM"), "Views"), "STAFF");
        // Browse Data on a view node returns an enabled command and opens a window titled with the
        // quoted name.
        Assert.True(views.ExecuteCommand(connection, staff, "BrowseData").Enabled);
        Form window = Application.OpenForms.Cast<Form>().Single(f => f.Text == "\"SYSTEM\".\"STAFF\"");
        // The window's first control is a grid bound to a DataTable of the view's rows.
        var rows = (DataTable)((DataGridView)window.Controls[0]).DataSource;
        // Values follow the view's column order, NAME then DEPARTMENT; the row is picked by name
        // since other tests add rows.
        Assert.Equal(new object[] { "Eve", "Support" }, rows.Rows.Cast<DataRow>().Single(r => (string)r["NAME"] == "Eve").ItemArray);
        window.Close();
        // The Procedures folder has no Browse Data, so null comes back.
        Assert.Null(views.ExecuteCommand(connection, Child(Child(root, "SYSTEM"), "Procedures"), "BrowseData"));

        // Created through its non-public constructor, hence the true argument.
        var handler = (DataViewCommandHandler)Activator.CreateInstance(typeof(HanaPackage).Assembly.GetType("Sap.VSPackage.Hana.DDEXDataViewCommandHandler"), true);
        var browse = new OleCommand(new Guid("501822E1-B5AF-11d0-B4DC-00A0C91506EF"), 0x2FE0);
        // Only the browse command's group GUID is reused, with command id 1; that command is not
        // enabled.
        Assert.False(handler.GetCommandStatus(new[] { 7 }, new OleCommand(browse.GroupGuid, 1), OleCommandTextType.None, new OleCommandStatus()).Enabled);
    }

    [Fact]
    public void MappedObjectConverterRejectsParametersAndUnnamedMembers()
    {
        DataConnection connection;
        Support(out connection);
        var converter = (Microsoft.VisualStudio.Data.Framework.AdoDotNet.AdoDotNetMappedObjectConverter)Activator.CreateInstance(
            typeof(HanaPackage).Assembly.GetType("Sap.VSPackage.Hana.HanaMappedObjectConverter"));
        // The converter needs its site set to a connection before it converts.
        converter.Site = connection;
        var mapped = (IDataMappedObjectConverter)converter;
        // A non-empty parameter array is rejected with ArgumentException; a null member name with
        // ArgumentNullException.
        Assert.Throws<ArgumentException>(() => mapped.ConvertToMappedMember("TableColumn", "DbType", new object[] { "INTEGER" }, new object[0]));
        Assert.Throws<ArgumentNullException>(() => mapped.ConvertToMappedMember("TableColumn", null, new object[] { "INTEGER" }, null));
    }

    [Fact]
    public void DesignerHelpersCopyAnAdaptersCommandsAndParameters()
    {
        using (var connection = new HanaConnection(ConnectionString))
        {
            // The command has no connection; the timeout 17 and the parameter let the copy be
            // checked field by field.
            var select = new HanaCommand("SELECT ID, NAME FROM DEPT WHERE ID > ?") { CommandTimeout = 17 };
            select.Parameters.Add(new HanaParameter("MIN", HanaDbType.Integer) { Value = 0, SourceColumn = "ID" });
            var designed = new HanaDataAdapter(select);
            designed.TableMappings.Add("Table", "Departments").ColumnMappings.Add("NAME", "DeptName");

            Assert.True(Utility.IsDataAdapter(designed));
            // The copy is a new command on the given connection, with timeout, parameters and
            // table mappings carried over, made before the connection opens.
            HanaDataAdapter adapter = Utility.CreateDataAdapter(connection, designed);
            Assert.NotSame(select, adapter.SelectCommand);
            Assert.Same(connection, adapter.SelectCommand.Connection);
            Assert.Equal(17, adapter.SelectCommand.CommandTimeout);
            HanaParameter copy = adapter.SelectCommand.Parameters[0];
            Assert.Equal(new object[] { "MIN", HanaDbType.Integer, 0, "ID" }, new object[] { copy.ParameterName, copy.HanaDbType, copy.Value, copy.SourceColumn });
            Assert.Equal("DeptName", adapter.TableMappings["Table"].ColumnMappings["NAME"].DataSetColumn);

            connection.Open();
            new HanaCommand("INSERT INTO DEPT VALUES (1, 'Sales')", connection).ExecuteNonQuery();
            var data = new DataSet();
            // With MIN = 0 the query selects IDs above 0; the mapping renames the table to
            // Departments and NAME to DeptName.
            adapter.Fill(data);
            Assert.Equal("Sales", data.Tables["Departments"].Rows[0]["DeptName"]);

            using (HanaDataReader reader = new HanaCommand("SELECT ID FROM DEPT; SELECT NAME FROM EMP", connection).ExecuteReader())
            {
                // Two result sets give mappings Table and Table1, each named for the table its
                // query reads.
                DataTableMappingCollection mappings = Utility.GenerateTableMapping(reader);
                Assert.Equal(new[] { "Table/DEPT", "Table1/EMP" }, mappings.Cast<DataTableMapping>().Select(m => m.SourceTable + "/" + m.DataSetTable));
            }
        }
    }
}
