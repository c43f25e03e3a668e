// Stand-in for Visual Studio's data designer (DDEX): the base types a data provider's package
// derives from and the host objects Visual Studio hands it. Visual Studio is not on these
// machines; these are the types and members Sap.VSPackage.Hana uses, plus the few entry points
// through which the host reaches them, and the host's reading of the package's object and view
// support XML (DataObjectSupport, DataViewSupport, DataViewNode). The AdoDotNet types do their work
// through the ADO.NET provider that their invariant name names, found with DbProviderFactories.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;

namespace Microsoft.VisualStudio.Data
{
    /// <summary> The rows a data object enumerator lists. </summary>
    public abstract class DataReader
    {
        public abstract bool Read();
        public abstract int ItemCount { get; }
        public abstract string GetName(int index);
        public abstract object GetItem(int index);
        public abstract void Close();
    }

    /// <summary> A connection of the data designer, over the provider's connection. </summary>
    public class DataConnection
    {
        private readonly DataConnectionSupport _support;
        private DataSourceInformation _sourceInformation;

        public DataConnection(DataConnectionSupport support, string connectionString)
        {
            _support = support;
            _support.Initialize(connectionString);
            _support.Site = this;
        }

        /// <summary> The provider's connection, for the caller's use until UnlockProviderObject. </summary>
        public object GetLockedProviderObject()
        {
            return _support.ProviderObject;
        }

        public void UnlockProviderObject()
        {
        }

        public DataSourceInformation SourceInformation
        {
            get { return _sourceInformation ?? (_sourceInformation = _support.GetService(typeof(DataSourceInformation)) as DataSourceInformation); }
        }
    }

    /// <summary> Facts about the data source, by name. </summary>
    public class DataSourceInformation
    {
        private readonly Dictionary<string, object> _properties = new Dictionary<string, object>();

        public object this[string propertyName]
        {
            get
            {
                object value;
                return _properties.TryGetValue(propertyName, out value) ? value : null;
            }
        }

        /// <summary> A property whose value is read from the data source. </summary>
        protected void AddProperty(string propertyName)
        {
            _properties[propertyName] = RetrieveValue(propertyName);
        }

        protected void AddProperty(string propertyName, object value)
        {
            _properties[propertyName] = value;
        }

        protected virtual object RetrieveValue(string propertyName)
        {
            return null;
        }
    }

    /// <summary> Completes and shortens the identifiers of data objects. </summary>
    public class DataObjectIdentifierResolver
    {
        public object[] ExpandIdentifier(string typeName, object[] partialIdentifier)
        {
            return QuickExpandIdentifier(typeName, partialIdentifier);
        }

        public object[] ContractIdentifier(string typeName, object[] fullIdentifier)
        {
            return QuickContractIdentifier(typeName, fullIdentifier);
        }

        protected virtual object[] QuickExpandIdentifier(string typeName, object[] partialIdentifier)
        {
            return partialIdentifier;
        }

        protected virtual object[] QuickContractIdentifier(string typeName, object[] fullIdentifier)
        {
            return fullIdentifier;
        }
    }

    /// <summary> Writes an identifier as text, part by part. </summary>
    public class DataObjectIdentifierConverter
    {
        public string ConvertToString(string typeName, object[] identifier)
        {
            var parts = new List<string>();
            foreach (object part in identifier)
            {
                string text = FormatPart(typeName, part, true);
                if (text.Length > 0)
                {
                    parts.Add(text);
                }
            }
            return string.Join(".", parts);
        }

        protected virtual string FormatPart(string typeName, object identifierPart, bool withQuotes)
        {
            return Convert.ToString(identifierPart);
        }
    }

    /// <summary>
    /// The XML, embedded in the provider's package, that describes its data objects
    /// (VSDataObjectSupport). The host reads it as Visual Studio does: the objects of a type come
    /// from the handler of the type's Enumerate action, a concept's value from the property that
    /// carries it, through the mapper its Conversion names.
    /// </summary>
    public class DataObjectSupport
    {
        // The members a mapper gives for the concepts of a column's generic types.
        private static readonly Dictionary<string, string> s_mappedMembers = new Dictionary<string, string>
        {
            { "FrameworkDataType", "FrameworkType" }, { "ProviderDbType", "DbType" }, { "ProviderDataType", "ProviderType" },
        };

        private readonly Assembly _assembly;
        private readonly XmlNamespaceManager _ns;

        public DataObjectSupport(string resourceName, Assembly assembly)
        {
            Document = SupportXml.Load(resourceName, assembly, out _ns);
            _assembly = assembly;
        }

        public XmlDocument Document { get; }

        /// <summary> The element of a type; the empty name is the root type. </summary>
        public XmlElement FindType(string typeName)
        {
            return (XmlElement)Document.SelectSingleNode(typeName.Length == 0 ? "//d:RootType" : "//d:Type[@name='" + typeName + "']", _ns);
        }

        /// <summary> The objects of a type, each its values by column, from the handler of its Enumerate action. </summary>
        public List<Dictionary<string, object>> EnumerateObjects(DataConnection connection, string typeName, object[] restrictions)
        {
            var action = (XmlElement)FindType(typeName).SelectSingleNode("d:Actions/d:Action[@name='Enumerate']", _ns);
            var enumerator = (DataObjectEnumerator)Activator.CreateInstance(_assembly.GetType(action.GetAttribute("handler"), true));
            enumerator.Site = connection;
            var parameters = new List<object>();
            foreach (XmlElement parameter in action.SelectNodes("d:Parameter", _ns))
            {
                parameters.Add(parameter.GetAttribute("value"));
            }
            DataReader reader = enumerator.EnumerateObjects(typeName, null, restrictions, null, parameters.Count > 0 ? parameters.ToArray() : null);
            var rows = new List<Dictionary<string, object>>();
            while (reader.Read())
            {
                var row = new Dictionary<string, object>();
                for (int i = 0; i < reader.ItemCount; i++)
                {
                    row[reader.GetName(i)] = reader.GetItem(i);
                }
                rows.Add(row);
            }
            reader.Close();
            return rows;
        }

        /// <summary> The column that an identifier part or property of a type is read from. </summary>
        public string GetItemName(string typeName, string name)
        {
            var element = (XmlElement)FindType(typeName).SelectSingleNode(
                "d:Identifier/d:Part[@name='" + name + "']|d:Properties/d:Property[@name='" + name + "']", _ns);
            return element != null && element.HasAttribute("itemName") ? element.GetAttribute("itemName") : name;
        }

        /// <summary> The identifier of an object of the type: its parts in order. </summary>
        public object[] GetIdentifier(string typeName, Dictionary<string, object> row)
        {
            var identifier = new List<object>();
            foreach (XmlElement part in FindType(typeName).SelectNodes("d:Identifier/d:Part", _ns))
            {
                identifier.Add(row[GetItemName(typeName, part.GetAttribute("name"))]);
            }
            return identifier.ToArray();
        }

        /// <summary> The value of a concept for an object of the type; null when no property carries it. </summary>
        public object GetConceptValue(DataConnection connection, string typeName, Dictionary<string, object> row, string conceptName)
        {
            var concept = (XmlElement)FindType(typeName).SelectSingleNode("d:Properties/d:Property/d:Concepts/d:Concept[@name='" + conceptName + "']", _ns);
            if (concept == null)
            {
                return null;
            }
            object value = row[GetItemName(typeName, ((XmlElement)concept.ParentNode.ParentNode).GetAttribute("name"))];
            var conversion = (XmlElement)concept.SelectSingleNode("d:Conversion", _ns);
            if (conversion == null)
            {
                return value;
            }
            object mapper = Activator.CreateInstance(_assembly.GetType(conversion.GetAttribute("mapper"), true));
            mapper.GetType().GetProperty("Site").SetValue(mapper, connection);
            return ((IDataMappedObjectConverter)mapper).ConvertToMappedMember(typeName, s_mappedMembers[conceptName], new[] { value }, null);
        }
    }

    /// <summary> A node of Server Explorer: a folder, or a data object of a type with its identifier. </summary>
    public class DataViewNode
    {
        internal DataViewNode(DataViewNode parent, string typeName, Dictionary<string, object> row, XmlElement element)
        {
            Parent = parent;
            TypeName = typeName;
            Row = row;
            Element = element;
            parent?.Children.Add(this);
        }

        public DataViewNode Parent { get; }

        /// <summary> The type of the node's object; "" for the connection, null for a folder. </summary>
        public string TypeName { get; }

        public Dictionary<string, object> Row { get; }

        public object[] Identifier { get; internal set; }

        public string DisplayName { get; internal set; }

        public List<DataViewNode> Children { get; } = new List<DataViewNode>();

        internal XmlElement Element { get; }
    }

    /// <summary>
    /// The XML, embedded in the provider's package, that lays out its nodes in Server Explorer
    /// (VSDataViewSupport). The host builds the tree from it as Visual Studio does, and runs the
    /// commands bound to a node through the handler the binding names.
    /// </summary>
    public class DataViewSupport
    {
        private readonly Assembly _assembly;
        private readonly XmlNamespaceManager _ns;

        public DataViewSupport(string resourceName, Assembly assembly)
        {
            Document = SupportXml.Load(resourceName, assembly, out _ns);
            _assembly = assembly;
        }

        public XmlDocument Document { get; }

        /// <summary>
        /// The connection's node and those below it: a StaticNode is a folder; a Selection lists the
        /// objects of its type, restricted by values of the nodes above, each shown by its SelectionNode.
        /// </summary>
        public DataViewNode CreateConnectionNode(DataConnection connection, DataObjectSupport objects)
        {
            var element = (XmlElement)Document.SelectSingleNode("//d:StaticConnectionNode", _ns);
            var root = new DataViewNode(null, "", objects.EnumerateObjects(connection, "", null)[0], element);
            root.DisplayName = Substitute(objects, element.SelectSingleNode("d:InitialDisplayName", _ns).InnerText, root);
            AddChildren(connection, objects, root);
            return root;
        }

        private void AddChildren(DataConnection connection, DataObjectSupport objects, DataViewNode parent)
        {
            foreach (XmlElement child in parent.Element.SelectNodes("d:Children/*", _ns))
            {
                if (child.LocalName == "StaticNode")
                {
                    var folder = new DataViewNode(parent, null, null, child) { DisplayName = child.SelectSingleNode("d:DisplayName", _ns).InnerText };
                    AddChildren(connection, objects, folder);
                    continue;
                }
                string type = child.GetAttribute("type");
                object[] restrictions = Array.ConvertAll(child.GetAttribute("restrictions").Split(','),
                    r => r.Trim() == "null" ? null : (object)Substitute(objects, r.Trim(), parent));
                var selectionNode = (XmlElement)child.SelectSingleNode("d:SelectionNode", _ns);
                foreach (Dictionary<string, object> row in objects.EnumerateObjects(connection, type, restrictions))
                {
                    var node = new DataViewNode(parent, type, row, selectionNode) { Identifier = objects.GetIdentifier(type, row) };
                    node.DisplayName = Substitute(objects, selectionNode.SelectSingleNode("d:DisplayName", _ns).InnerText, node);
                    AddChildren(connection, objects, node);
                }
            }
        }

        // Each {Type.Part} replaced by that part or property of the nearest node of the type, Root the connection.
        private static string Substitute(DataObjectSupport objects, string text, DataViewNode node)
        {
            return System.Text.RegularExpressions.Regex.Replace(text, @"\{(\w+)\.(\w+)\}", match =>
            {
                string type = match.Groups[1].Value == "Root" ? "" : match.Groups[1].Value;
                DataViewNode owner = node;
                while (owner.TypeName != type)
                {
                    owner = owner.Parent;
                }
                return Convert.ToString(owner.Row[objects.GetItemName(type, match.Groups[2].Value)]);
            });
        }

        /// <summary>
        /// Runs a command bound to a node as Visual Studio does when the user picks it on the node:
        /// the binding's handler gets the node as the selection, and runs the command if its status
        /// enables it. Gives back that status; null when the command is not bound to the node.
        /// </summary>
        public OleCommandStatus ExecuteCommand(DataConnection connection, DataViewNode node, string commandName)
        {
            var binding = (XmlElement)node.Element.SelectSingleNode("d:CommandBindings/d:CommandBinding[@name='" + commandName + "']", _ns);
            if (binding == null)
            {
                return null;
            }
            var handler = (DataViewCommandHandler)Activator.CreateInstance(_assembly.GetType(binding.GetAttribute("handler"), true), true);
            handler.Initialize(new DataViewHierarchyAccessor(connection, new Dictionary<int, object[]> { { 1, node.Identifier } }, new[] { 1 }));
            var command = new OleCommand(new Guid(binding.GetAttribute("guid")), int.Parse(binding.GetAttribute("cmdid")));
            OleCommandStatus status = handler.GetCommandStatus(new[] { 1 }, command, OleCommandTextType.None, new OleCommandStatus());
            if (status.Enabled)
            {
                handler.ExecuteCommand(1, command, OleCommandExecutionOption.DoDefault, null);
            }
            return status;
        }
    }

    internal static class SupportXml
    {
        internal static XmlDocument Load(string resourceName, Assembly assembly, out XmlNamespaceManager ns)
        {
            Stream stream = assembly.GetManifestResourceStream(resourceName + ".xml") ?? assembly.GetManifestResourceStream(resourceName);
            if (stream == null)
            {
                throw new ArgumentException("No embedded resource " + resourceName + " in " + assembly.GetName().Name, "resourceName");
            }
            var document = new XmlDocument();
            using (stream)
            {
                document.Load(stream);
            }
            ns = new XmlNamespaceManager(document.NameTable);
            ns.AddNamespace("d", document.DocumentElement.NamespaceURI);
            return document;
        }
    }

    /// <summary> What a provider offers a connection: its source information, identifier services and the rest. </summary>
    public abstract class DataConnectionSupport : IServiceProvider
    {
        public object Site { get; set; }

        internal abstract void Initialize(string connectionString);

        internal abstract object ProviderObject { get; }

        public object GetService(Type serviceType)
        {
            return GetServiceImpl(serviceType);
        }

        protected virtual DataSourceInformation CreateDataSourceInformation()
        {
            return new DataSourceInformation();
        }

        protected virtual DataObjectIdentifierConverter CreateObjectIdentifierConverter()
        {
            return new DataObjectIdentifierConverter();
        }

        protected virtual object GetServiceImpl(Type serviceType)
        {
            if (serviceType == typeof(DataSourceInformation))
            {
                return CreateDataSourceInformation();
            }
            if (serviceType == typeof(DataObjectIdentifierConverter))
            {
                return CreateObjectIdentifierConverter();
            }
            return null;
        }
    }

    /// <summary> The properties of a connection being made. </summary>
    public abstract class DataConnectionProperties
    {
        public abstract object this[string propertyName] { get; set; }

        public abstract void Reset(string propertyName);

        public abstract bool IsComplete { get; }

        /// <summary> Takes the properties from a connection string. </summary>
        public abstract void Parse(string s);

        /// <summary> The connection string of the properties. </summary>
        public abstract string ToFullString();
    }

    /// <summary> The part of the Add Connection dialog a provider supplies. </summary>
    public class DataConnectionUIControl : UserControl
    {
        protected DataConnectionProperties ConnectionProperties { get; private set; }

        public void Initialize(DataConnectionProperties connectionProperties)
        {
            ConnectionProperties = connectionProperties;
        }

        public virtual void LoadProperties()
        {
        }
    }

    [Flags]
    public enum DataParameterDirection
    {
        In = 1,
        Out = 2,
        ReturnValue = 4
    }

    /// <summary> Creates the provider's objects the data designer asks for by type. </summary>
    public class DataProviderObjectFactory
    {
        public virtual object CreateObject(Type objType)
        {
            return null;
        }
    }

    /// <summary> Lists the data objects of a type. </summary>
    public class DataObjectEnumerator
    {
        /// <summary> Set by the host: the DataConnection to enumerate. </summary>
        public object Site { get; set; }

        protected DataConnection Connection
        {
            get { return Site as DataConnection; }
        }

        public virtual DataReader EnumerateObjects(string typeName, object[] items, object[] restrictions, string sort, object[] parameters)
        {
            return null;
        }
    }

    public class OleCommand
    {
        public OleCommand(Guid groupGuid, int commandId)
        {
            GroupGuid = groupGuid;
            CommandId = commandId;
        }

        public Guid GroupGuid { get; }
        public int CommandId { get; }
    }

    public class OleCommandStatus
    {
        public bool Supported { get; set; }
        public bool Visible { get; set; }
        public bool Enabled { get; set; }
    }

    public enum OleCommandTextType
    {
        None,
        Name,
        Status
    }

    public enum OleCommandExecutionOption
    {
        DoDefault,
        PromptUser,
        DoNotPromptUser,
        ShowHelp
    }

    /// <summary> The selection in Server Explorer and the connection behind it. </summary>
    public class DataViewHierarchyAccessor
    {
        private readonly Dictionary<int, object[]> _identifiers;
        private readonly int[] _selected;

        public DataViewHierarchyAccessor(DataConnection connection, Dictionary<int, object[]> identifiers, int[] selected)
        {
            Connection = connection;
            _identifiers = identifiers;
            _selected = selected;
        }

        public DataConnection Connection { get; }

        public int[] GetSelectedItems()
        {
            return _selected;
        }

        public object[] GetObjectIdentifier(int itemId)
        {
            return _identifiers[itemId];
        }
    }

    /// <summary> Handles the provider's own commands on Server Explorer nodes. </summary>
    public class DataViewCommandHandler
    {
        protected DataViewHierarchyAccessor DataViewHierarchyAccessor { get; private set; }

        public void Initialize(DataViewHierarchyAccessor accessor)
        {
            DataViewHierarchyAccessor = accessor;
        }

        public virtual OleCommandStatus GetCommandStatus(int[] itemIds, OleCommand command, OleCommandTextType textType, OleCommandStatus status)
        {
            return status;
        }

        public virtual object ExecuteCommand(int itemId, OleCommand command, OleCommandExecutionOption executionOption, object arguments)
        {
            return null;
        }
    }
}

namespace Microsoft.VisualStudio.Data.AdoDotNet
{
    using Microsoft.VisualStudio.Data;

    /// <summary> Connection properties kept in the provider's connection string builder. </summary>
    public class AdoDotNetConnectionProperties : DataConnectionProperties
    {
        private readonly DbConnectionStringBuilder _builder;

        public AdoDotNetConnectionProperties(string providerInvariantName)
        {
            _builder = DbProviderFactories.GetFactory(providerInvariantName).CreateConnectionStringBuilder();
        }

        public AdoDotNetConnectionProperties(string providerInvariantName, string connectionString)
            : this(providerInvariantName)
        {
            _builder.ConnectionString = connectionString;
        }

        public override object this[string propertyName]
        {
            get
            {
                object value;
                return _builder.TryGetValue(propertyName, out value) ? value : null;
            }
            set { _builder[propertyName] = value; }
        }

        public override void Reset(string propertyName)
        {
            _builder.Remove(propertyName);
        }

        public override bool IsComplete
        {
            get { return _builder.Count > 0; }
        }

        public override void Parse(string s)
        {
            _builder.ConnectionString = s;
        }

        public override string ToFullString()
        {
            return _builder.ConnectionString;
        }
    }

    /// <summary> A connection made with the provider the invariant name names. </summary>
    public class AdoDotNetConnectionSupport : DataConnectionSupport
    {
        private readonly DbProviderFactory _factory;
        private DbConnection _connection;

        public AdoDotNetConnectionSupport(string providerInvariantName)
        {
            _factory = DbProviderFactories.GetFactory(providerInvariantName);
        }

        internal override void Initialize(string connectionString)
        {
            _connection = _factory.CreateConnection();
            _connection.ConnectionString = connectionString;
        }

        internal override object ProviderObject
        {
            get { return _connection; }
        }

        protected override DataSourceInformation CreateDataSourceInformation()
        {
            return new AdoDotNetDataSourceInformation(Site as DataConnection);
        }

        protected override DataObjectIdentifierConverter CreateObjectIdentifierConverter()
        {
            return new AdoDotNetObjectIdentifierConverter(Site as DataConnection);
        }
    }

    /// <summary> Facts about the data source; those added without a value come from its DataSourceInformation collection. </summary>
    public class AdoDotNetDataSourceInformation : DataSourceInformation
    {
        private readonly DataConnection _connection;

        public AdoDotNetDataSourceInformation(DataConnection connection)
        {
            _connection = connection;
        }

        protected override object RetrieveValue(string propertyName)
        {
            var connection = _connection?.GetLockedProviderObject() as DbConnection;
            if (connection == null || connection.State != ConnectionState.Open)
            {
                return null;
            }
            DataTable information = connection.GetSchema(DbMetaDataCollectionNames.DataSourceInformation);
            return information.Columns.Contains(propertyName) ? information.Rows[0][propertyName] : null;
        }
    }

    public class AdoDotNetObjectIdentifierConverter : DataObjectIdentifierConverter
    {
        public AdoDotNetObjectIdentifierConverter(DataConnection connection)
        {
        }
    }

    /// <summary> The rows of a DataTable. </summary>
    public class AdoDotNetDataTableReader : DataReader
    {
        private readonly DataTable _table;
        private int _row = -1;

        public AdoDotNetDataTableReader(DataTable dataTable)
        {
            _table = dataTable;
        }

        public override bool Read()
        {
            return ++_row < _table.Rows.Count;
        }

        public override int ItemCount
        {
            get { return _table.Columns.Count; }
        }

        public override string GetName(int index)
        {
            return _table.Columns[index].ColumnName;
        }

        public override object GetItem(int index)
        {
            return _table.Rows[_row][index];
        }

        public override void Close()
        {
            _row = _table.Rows.Count;
        }
    }

    /// <summary> Lists data objects through the provider's GetSchema collection of the same name. </summary>
    public class AdoDotNetObjectEnumerator : DataObjectEnumerator
    {
        public override DataReader EnumerateObjects(string typeName, object[] items, object[] restrictions, string sort, object[] parameters)
        {
            var connection = (DbConnection)Connection.GetLockedProviderObject();
            try
            {
                string[] values = restrictions == null ? null : Array.ConvertAll(restrictions, r => r == null ? null : r.ToString());
                return new AdoDotNetDataTableReader(connection.GetSchema(typeName, values));
            }
            finally
            {
                Connection.UnlockProviderObject();
            }
        }
    }

    public class AdoDotNetProviderObjectFactory : DataProviderObjectFactory
    {
    }
}

namespace Microsoft.VisualStudio.Data.Framework.AdoDotNet
{
    using Microsoft.VisualStudio.Data;

    /// <summary>
    /// Maps a data object's native type to the members the data designer shows: the .NET type
    /// (FrameworkType), the DbType and the provider's type number (ProviderType), from the
    /// provider's DataTypes collection. The host calls it through IDataMappedObjectConverter.
    /// </summary>
    public class AdoDotNetMappedObjectConverter : IDataMappedObjectConverter
    {
        /// <summary> Set by the host: the DataConnection whose DataTypes are used. </summary>
        public object Site { get; set; }

        object IDataMappedObjectConverter.ConvertToMappedMember(string typeName, string mappedMemberName, object[] underlyingValues, object[] parameters)
        {
            return ConvertToMappedMember(typeName, mappedMemberName, underlyingValues, parameters);
        }

        protected virtual object ConvertToMappedMember(string typeName, string mappedMemberName, object[] underlyingValues, object[] parameters)
        {
            var connection = (DbConnection)((DataConnection)Site).GetLockedProviderObject();
            try
            {
                foreach (DataRow type in connection.GetSchema(DbMetaDataCollectionNames.DataTypes).Rows)
                {
                    if (!string.Equals(type[DbMetaDataColumnNames.TypeName] as string, underlyingValues[0] as string, StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }
                    Type frameworkType = Type.GetType((string)type[DbMetaDataColumnNames.DataType]);
                    switch (mappedMemberName)
                    {
                        case "FrameworkType":
                            return frameworkType;
                        case "ProviderType":
                            return type[DbMetaDataColumnNames.ProviderDbType];
                        case "DbType":
                            return frameworkType == typeof(string) ? DbType.String
                                : frameworkType == typeof(byte[]) ? DbType.Binary
                                : frameworkType == typeof(TimeSpan) ? DbType.Time
                                : (DbType)Enum.Parse(typeof(DbType), frameworkType.Name);
                    }
                }
                return null;
            }
            finally
            {
                ((DataConnection)Site).UnlockProviderObject();
            }
        }
    }
}

namespace Microsoft.VisualStudio.Data
{
    /// <summary> How the host asks a mapped object converter for a member. </summary>
    public interface IDataMappedObjectConverter
    {
        object ConvertToMappedMember(string typeName, string mappedMemberName, object[] underlyingValues, object[] parameters);
    }
}
