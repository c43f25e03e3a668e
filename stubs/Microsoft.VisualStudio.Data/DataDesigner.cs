// Stand-in for Visual Studio's data designer (DDEX): the base types a data provider's package
// derives from and the host objects Visual Studio hands it. Visual Studio is not on these
// machines; these are the types and members 012_SapVSPackageHana uses, plus the few entry points
// through which the host reaches them. The AdoDotNet types do their work through the ADO.NET
// provider that their invariant name names, found with DbProviderFactories.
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

    /// <summary> The XML, embedded in the provider's package, that describes its data objects. </summary>
    public class DataObjectSupport
    {
        public DataObjectSupport(string resourceName, Assembly assembly)
        {
            Document = SupportXml.Load(resourceName, assembly);
        }

        public XmlDocument Document { get; }
    }

    /// <summary> The XML, embedded in the provider's package, that lays out its nodes in Server Explorer. </summary>
    public class DataViewSupport
    {
        public DataViewSupport(string resourceName, Assembly assembly)
        {
            Document = SupportXml.Load(resourceName, assembly);
        }

        public XmlDocument Document { get; }
    }

    internal static class SupportXml
    {
        internal static XmlDocument Load(string resourceName, Assembly assembly)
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
