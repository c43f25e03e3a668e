/*
 * Static helpers for design-time data tooling. They classify column domain names by text matching,
 * and read or create registry keys under the IDE's registry root. They load icons and pictures
 * from resources embedded beside the owner type, and handle connection, command, parameter and
 * data-adapter objects through reflection by property name. CreateDataAdapter turns a design-time
 * adapter into a runtime HanaDataAdapter: CopyCommand clones its SelectCommand and
 * CopyTableMappings clones its mappings. The CreateAdapterCommand overloads share one piece of
 * state, the static CreateInvisibleCommand flag, which is raised only while the designer host
 * constructs a new command.
 */
using System;
using System.Data;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Reflection;
using System.Diagnostics;
using System.IO;
using System.Resources;
using System.ComponentModel;
using System.ComponentModel.Design;

using System.Windows.Forms;
using System.Drawing;
using Microsoft.Win32;
using EnvDTE;
using System.Runtime.InteropServices.ComTypes;

namespace Sap.VSPackage.Hana
{
    public class Utility
    {
        #region Determination of Data Types
        /// <summary>
        /// Spaces and case are ignored, so "Long Binary", "longbinary" and "LONGBINARY" all count
        /// as blob types.
        /// </summary>
        public static bool IsBlob(string domainName)
        {
            string[] blobDataTypes = { "LongBinary", "LongVarchar", "LongNVarchar", "Image", "Text", "NText", "Xml" };
            return IsDataType(domainName, blobDataTypes);
        }
        public static bool IsDecimal(string domainName)
        {
            string[] decimalTypes = { "Decimal", "Money", "Numeric", "SmallMoney" };
            return IsDataType(domainName, decimalTypes);
        }
        /// <summary>
        /// Every space is removed from domainName before a case-insensitive comparison with each
        /// list entry, so entries must be written without spaces. An empty list gives false, and a
        /// null domainName throws on Replace.
        /// </summary>
        public static bool IsDataType(string domainName, string[] dataTypes)
        {
            string name = domainName.Replace(" ", "");
            foreach (string t in dataTypes)
            {
                if (string.Compare(name, t, true) == 0)
                {
                    return true;
                }
            }
            return false;
        }
        #endregion
        #region Data Size Conversion
        /// <summary>
        /// Round-trips through the string overload. For example, ("uniqueidentifier", 36) gives 16
        /// and ("Integer", 4) gives 4 unchanged.
        /// </summary>
        public static int ReviseDataTypeSize(string domainName, int size)
        {
            return Convert.ToInt32(ReviseDataTypeSize(domainName, size.ToString()));
        }
        /// <summary>
        /// The match ignores case but, unlike IsDataType, keeps spaces, so "Unique Identifier"
        /// keeps the size it was given.
        /// </summary>
        public static string ReviseDataTypeSize(string domainName, string size)
        {
            if (string.Compare(domainName, "UniqueIdentifier", true) == 0)
            {
                return "16";
            }
            return size;
        }
        /// <summary>
        /// Doubles each occurrence of the quote character. For example, ('\'', "O'Brien") gives
        /// "O''Brien".
        /// </summary>
        public static string EscapeQuotationMarks(char quotationMark, string str)
        {
            return str.Replace(new string(quotationMark, 1), new string(quotationMark, 2));
        }
        /// <summary>
        /// Enum.GetNames and Enum.GetValues are both ordered by value, so index i refers to the
        /// same member in both. An unknown name falls back to the first value in that order, and an
        /// enum with no members throws on GetValue(0).
        /// </summary>
        public static object GetEnumValueFromName(Type type, string name)
        {
            string[] names = Enum.GetNames(type);
            Array values = Enum.GetValues(type);
            for (int i = 0; i < names.Length; i++)
            {
                if (string.Compare(name, names[i], true) == 0)
                {
                    return values.GetValue(i);
                }
            }
            return values.GetValue(0);
        }
        #endregion
        #region Registry Handling
        /// <summary>
        /// Relative path "&lt;RegistryRoot&gt;\Packages", opened under HKEY_CURRENT_USER by
        /// OpenConnectionsSubKey.
        /// </summary>
        public static string GetPackagesRegistryKey(DTE dte)
        {
            return string.Format("{0}\\Packages", dte.RegistryRoot);
        }
        /// <summary>
        /// Appends the package GUID in "B" form (with braces); OpenDataSourcesSubKey opens this
        /// path under HKEY_LOCAL_MACHINE.
        /// </summary>
        public static string GetPackageRegistryKey(DTE dte)
        {
            return string.Format("{0}\\Packages\\{1}", dte.RegistryRoot, GuidList.guidVSPackagePkg.ToString("B"));
        }
        /// <summary>
        /// Missing values and non-string kinds, such as DWORD, both come back as an empty string,
        /// never null; strings are trimmed.
        /// </summary>
        public static string GetRegistryKeyStringValue(RegistryKey regKey, string name)
        {
            object obj = regKey.GetValue(name);
            if (obj != null && obj is string)
            {
                return ((string)obj).Trim();
            }
            return string.Empty;
        }
        /// <summary>
        /// CreateSubKey at each level opens or creates Packages\{guid}\Connections under the
        /// current user with write access, so the path exists after the first call. The method
        /// returns null only if a CreateSubKey call returns null.
        /// </summary>
        public static RegistryKey OpenConnectionsSubKey(DTE dte)
        {
            string packagesKeyName = GetPackagesRegistryKey(dte);
            RegistryKey packagesKey = Registry.CurrentUser.CreateSubKey(packagesKeyName);
            if (packagesKey != null)
            {
                string packageKeyName = GuidList.guidVSPackagePkg.ToString("B");
                RegistryKey packageKey = packagesKey.CreateSubKey(packageKeyName);
                if (packageKey != null)
                {
                    RegistryKey connsKey = packageKey.CreateSubKey("Connections");
                    return connsKey;
                }
            }
            return null;
        }
        /// <summary>
        /// Returns a writable key for one named connection below Connections, creating it when it
        /// does not yet exist.
        /// </summary>
        public static RegistryKey OpenConnectionSubKey(DTE dte, string name)
        {
            RegistryKey connsKey = OpenConnectionsSubKey(dte);
            if (connsKey != null)
            {
                RegistryKey connKey = connsKey.OpenSubKey(name, true);
                if (connKey != null)
                {
                    return connKey;
                }
                return connsKey.CreateSubKey(name);
            }
            return null;
        }
        /// <summary>
        /// Opens read-only under the local machine and creates nothing. It returns null when either
        /// the package key or its DataSources subkey is absent.
        /// </summary>
        public static RegistryKey OpenDataSourcesSubKey(DTE dte)
        {
            string packageKeyName = GetPackageRegistryKey(dte);
            RegistryKey packageKey = Registry.LocalMachine.OpenSubKey(packageKeyName, false);
            if (packageKey != null)
            {
                return packageKey.OpenSubKey("DataSources", false);
            }
            return null;
        }
        /// <summary>
        /// The lookup ignores case, and the first match wins. The entry is then reopened by its
        /// stored spelling. The result is null when nothing matches or the matching entry is
        /// incomplete.
        /// </summary>
        public static DataSourceInfo FindDataSource(DTE dte, string dataSourceName)
        {
            RegistryKey dataSourcesKey = OpenDataSourcesSubKey(dte);
            if (dataSourcesKey != null)
            {
                string[] subKeyNames = dataSourcesKey.GetSubKeyNames();
                foreach (string name in subKeyNames)
                {
                    if (string.Compare(dataSourceName, name, true) == 0)
                    {
                        return FindDataSource(dataSourcesKey, name);
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Always returns a list, empty when the DataSources key is absent. Entries lacking
        /// CodeBase or DataObjectFactory are skipped without notice.
        /// </summary>
        public static ArrayList GetDataSources(DTE dte)
        {
            ArrayList dataSources = new ArrayList();
            RegistryKey dataSourcesKey = OpenDataSourcesSubKey(dte);
            if (dataSourcesKey != null)
            {
                string[] subKeyNames = dataSourcesKey.GetSubKeyNames();
                foreach (string name in subKeyNames)
                {
                    DataSourceInfo dsInfo = FindDataSource(dataSourcesKey, name);
                    if (dsInfo != null)
                    {
                        dataSources.Add(dsInfo);
                    }
                }
            }
            return dataSources;
        }
        /// <summary>
        /// An entry counts only if both CodeBase and DataObjectFactory are non-empty after
        /// trimming.
        /// </summary>
        private static DataSourceInfo FindDataSource(RegistryKey dataSourcesKey, string dataSourceName)
        {
            RegistryKey dataSourceKey = dataSourcesKey.OpenSubKey(dataSourceName);
            if (dataSourceKey != null)
            {
                string actualAssemFile = GetRegistryKeyStringValue(dataSourceKey, "CodeBase");
                string actualDofName = GetRegistryKeyStringValue(dataSourceKey, "DataObjectFactory");

                if (actualAssemFile.Length > 0 && actualDofName.Length > 0)
                {
                    return new DataSourceInfo(dataSourceName, actualAssemFile, actualDofName);
                }
            }
            return null;
        }
        #endregion
        #region Design-time services
        /// <summary>
        /// The resource name is the owner's runtime namespace plus resName. For example, an owner
        /// in Sap.VSPackage.Hana with "x.ico" looks for "Sap.VSPackage.Hana.x.ico" in that type's
        /// assembly. The result is null when the resource is not found.
        /// </summary>
        public static System.IO.Stream GetResourceStream(object owner, string resName)
        {
            System.Type type = owner.GetType();

            System.IO.Stream stream = type.Assembly.GetManifestResourceStream(type.Namespace + "." + resName);

            return stream;
        }
        /// <summary>
        /// Fire-and-forget: the Process object is not returned, so the caller cannot wait for it or
        /// read its exit code.
        /// </summary>
        public static void StartProcess(string fileName, string arguments)
        {
            System.Diagnostics.Process process = new System.Diagnostics.Process();
            process.StartInfo.FileName = fileName;
            process.StartInfo.Arguments = arguments;
            process.StartInfo.CreateNoWindow = true;
            process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            process.Start();
        }
        /// <summary>
        /// Decodes the whole embedded image and converts it to the COM IPictureDisp form through
        /// AxHost2.
        /// </summary>
        public static stdole.IPictureDisp GetPictureFromResource(object owner, string name)
        {
            System.IO.Stream stream = GetResourceStream(owner, name);
            Image img = Image.FromStream(stream);
            return AxHost2.GetIPictureDispFromPicture(img);
        }
        /// <summary>
        /// Goes through GetIconFromResource and converts the icon to a bitmap; the icon is used
        /// directly, so the resource must exist.
        /// </summary>
        public static stdole.IPictureDisp GetPictureFromResource(object owner, string name, bool smallIcon)
        {
            Icon icon = GetIconFromResource(owner, name, smallIcon);
            return AxHost2.GetIPictureDispFromPicture(icon.ToBitmap());
        }
        /// <summary>
        /// Requests a 16×16 or 32×32 image from the icon stream; returns null when the resource is
        /// missing.
        /// </summary>
        public static Icon GetIconFromResource(object owner, string name, bool small)
        {
            System.IO.Stream stream = GetResourceStream(owner, name);
            if (null != stream)
            {
                if (small)
                {
                    return new Icon(stream, 16, 16);
                }
                else
                {
                    return new Icon(stream, 32, 32);
                }
            }
            return null;
        }
        #endregion
        #region Misc
        private static string GetAssemblyVersion()
        {
            Version version = Assembly.GetExecutingAssembly().GetName().Version;
            return version.Major + "." + version.Minor;
        }
        #endregion
        #region DbProvider Functions
        #region Constants for Fully Qualified Type Names
        /// <summary>
        /// Computed once at type initialization. The Is* checks compare against these names exactly
        /// and with case, so a subclass of a provider type does not match.
        /// </summary>
        public static string ConnectionTypeFullName = typeof(Sap.Data.Hana.HanaConnection).FullName;
        public static string CommandTypeFullName = typeof(Sap.Data.Hana.HanaCommand).FullName;
        public static string DataAdapterTypeFullName = typeof(Sap.Data.Hana.HanaDataAdapter).FullName;
        public static string ParameterTypeFullName = typeof(Sap.Data.Hana.HanaParameter).FullName;
        public static string ParametersTypeFullName = typeof(Sap.Data.Hana.HanaParameterCollection).FullName;
        #endregion
        #region Connection
        public static bool IsConnection(object component)
        {
            return component.GetType().FullName.Equals(ConnectionTypeFullName);
        }
        /// <summary>
        /// context.Container must implement IDesignerHost. The connection is created as a designer
        /// component, so it is sited in the container, and its ConnectionString is then set through
        /// reflection.
        /// </summary>
        public static object CreateConnection(ITypeDescriptorContext context, string connStr)
        {
            IDesignerHost host = (IDesignerHost)context.Container;
            object conn = host.CreateComponent(context.PropertyDescriptor.PropertyType);
            SetConnectionString(conn, connStr);
            return conn;
        }

        #endregion
        #region Command
        public static bool IsCommand(object component)
        {
            return component.GetType().FullName.Equals(CommandTypeFullName);
        }
        #endregion
        #region DataAdapter
        public static bool IsDataAdapter(object component)
        {
            return component.GetType().FullName.Equals(DataAdapterTypeFullName);
        }

        /// <summary>
        /// Needs a public property with this name whose type is exactly HanaCommand. Otherwise pi
        /// is null and GetValue throws NullReferenceException.
        /// </summary>
        public static object GetAdapterCommand(object adapter, string propName)
        {
            PropertyInfo pi = GetPropertyInfo(adapter, propName, CommandTypeFullName);
            return pi.GetValue(adapter, null);
        }
        /// <summary>
        /// The new command copies the adapter's SelectCommand and is then bound to conn. With
        /// AddWithKey, Fill also loads primary-key information. With Passthrough, unmapped columns
        /// keep their source names. The adapter's table mappings are copied last.
        /// </summary>
        public static Sap.Data.Hana.HanaDataAdapter CreateDataAdapter(Sap.Data.Hana.HanaConnection conn, object adapter)
        {
            object selectCmd = GetAdapterCommand(adapter, "SelectCommand");
            Sap.Data.Hana.HanaCommand hConn = new Sap.Data.Hana.HanaCommand();
            CopyCommand(hConn, selectCmd);
            hConn.Connection = conn;
            Sap.Data.Hana.HanaDataAdapter dataAdapter = new Sap.Data.Hana.HanaDataAdapter(hConn);
            dataAdapter.MissingSchemaAction = MissingSchemaAction.AddWithKey;
            dataAdapter.MissingMappingAction = MissingMappingAction.Passthrough;
            CopyTableMappings(dataAdapter.TableMappings, GetTableMappings(adapter));
            return dataAdapter;
        }
        /// <summary>
        /// The do-while maps the current result before NextResult is called, so the reader must
        /// already be on its first result. Result i becomes source table "Table", "Table1",
        /// "Table2" and so on.
        /// </summary>
        public static DataTableMappingCollection GenerateTableMapping(Sap.Data.Hana.HanaDataReader reader)
        {
            int index = 0;
            DataTableMappingCollection mappings = new DataTableMappingCollection();
            do
            {
                DataTable schema = reader.GetSchemaTable();
                mappings.Add(GetSourceTableName(index), GetDatasetTableName(schema, index));
                AddColumnMappings(mappings[index].ColumnMappings, schema);
                index++;
            }
            while (reader.NextResult());
            return mappings;
        }
        /// <summary>
        /// Builds one mapping per table in DataSet order. Each DataTable serves as the schema, so
        /// each needs a BaseTableName column (read by GetDatasetTableName) and a string ColumnName
        /// column (read by AddColumnMappings).
        /// </summary>
        public static DataTableMappingCollection GenerateTableMapping(System.Data.DataSet schema)
        {
            DataTableMappingCollection mappings = new DataTableMappingCollection();
            for (int i = 0; i < schema.Tables.Count; i++)
            {
                mappings.Add(GetSourceTableName(i), GetDatasetTableName(schema.Tables[i], i));
                AddColumnMappings(mappings[i].ColumnMappings, schema.Tables[i]);
            }
            return mappings;
        }
        #endregion
        #region Command
        /// <summary>
        /// Copies text, type, timeout, updated-row source and parameters; the destination's
        /// connection is left untouched. The parameter copy replaces any parameters already on the
        /// destination.
        /// </summary>
        public static void CopyCommand(object cmdDest, object cmdSrc)
        {
            SetCommandText(cmdDest, GetCommandText(cmdSrc));
            SetCommandType(cmdDest, GetCommandType(cmdSrc));
            SetCommandTimeout(cmdDest, GetCommandTimeout(cmdSrc));
            SetUpdatedRowSource(cmdDest, GetUpdatedRowSource(cmdSrc));
            CopyParameters(GetParameters(cmdDest), GetParameters(cmdSrc));
        }
        #endregion
        #region Table Mapping And Related Stuff
        /// <summary>
        /// Source-table names such as 0 → "Table" and 2 → "Table2", the same numbering a data
        /// adapter gives its result sets.
        /// </summary>
        private static string GetSourceTableName(int index)
        {
            return (index == 0) ? "Table" : ("Table" + index);
        }
        /// <summary>
        /// Uses the first non-null BaseTableName among the schema rows. Without one, index 0 gives
        /// "Dataset Table" and index 1 gives "Dataset Table1".
        /// </summary>
        private static string GetDatasetTableName(DataTable schema, int index)
        {
            foreach (DataRow row in schema.Rows)
            {
                object obj = row["BaseTableName"];
                if (obj != null && !DBNull.Value.Equals(obj))
                {
                    return obj.ToString();
                }
            }
            return (index == 0) ? "Dataset Table" : ("Dataset Table" + index);
        }
        public static void SetConnectionString(object conn, string connStr)
        {
            PropertyInfo propInfo = conn.GetType().GetProperty("ConnectionString");
            propInfo.SetValue(conn, connStr, null);
        }
        public static PropertyInfo GetPropertyInfo(object obj, string propName, string propTypeFullName)
        {
            return GetPropertyInfo(obj.GetType(), propName, propTypeFullName);
        }
        /// <summary>
        /// Both name and exact property-type full name must match, with case. A same-named property
        /// of another type is skipped, and no match returns null.
        /// </summary>
        public static PropertyInfo GetPropertyInfo(Type type, string propName, string propTypeFullName)
        {
            PropertyInfo[] propInfos = type.GetProperties(BindingFlags.Public | BindingFlags.Instance);
            
            foreach (PropertyInfo propInfo in propInfos)
            {
                if (propInfo.Name.Equals(propName) &&
                    propInfo.PropertyType.FullName.Equals(propTypeFullName))
                {
                    return propInfo;
                }
            }
            return null;
        }
        /// <summary>
        /// The destination is cleared first, and each source parameter gets a fresh destination
        /// parameter from the collection's non-public parameterless AddParameter. Ten public
        /// properties are copied by name, then the provider type is applied through the non-public
        /// SetParameterType. parmsSrc must implement IList.
        /// </summary>
        public static void CopyParameters(object parmsDest, object parmsSrc)
        {
            Type parmsType = parmsDest.GetType();
            MethodInfo clearMi = parmsType.GetMethod("Clear");
            MethodInfo addMi = parmsType.GetMethod("AddParameter", BindingFlags.NonPublic | BindingFlags.Instance, null, Type.EmptyTypes, null);
            clearMi.Invoke(parmsDest, null);
            foreach (object parmSrc in (System.Collections.IList)parmsSrc)
            {
                object parmDest = addMi.Invoke(parmsDest, new object[] { });

                SetParameterProperty(parmDest, "DbType", GetParameterProperty(parmSrc, "DbType"));
                SetParameterProperty(parmDest, "Direction", GetParameterProperty(parmSrc, "Direction"));
                SetParameterProperty(parmDest, "Offset", GetParameterProperty(parmSrc, "Offset"));
                SetParameterProperty(parmDest, "ParameterName", GetParameterProperty(parmSrc, "ParameterName"));
                SetParameterProperty(parmDest, "Precision", GetParameterProperty(parmSrc, "Precision"));
                SetParameterProperty(parmDest, "Scale", GetParameterProperty(parmSrc, "Scale"));
                SetParameterProperty(parmDest, "Size", GetParameterProperty(parmSrc, "Size"));
                SetParameterProperty(parmDest, "SourceColumn", GetParameterProperty(parmSrc, "SourceColumn"));
                SetParameterProperty(parmDest, "SourceVersion", GetParameterProperty(parmSrc, "SourceVersion"));
                SetParameterProperty(parmDest, "Value", GetParameterProperty(parmSrc, "Value"));

                // HanaDbType is passed as its text form, so SetParameterType receives the member
                // name rather than the numeric value.
                string ptType = GetParameterProperty(parmSrc, "HanaDbType").ToString();

                MethodInfo setParmTypeMi = parmDest.GetType().GetMethod("SetParameterType", BindingFlags.NonPublic | BindingFlags.Instance);
                setParmTypeMi.Invoke(parmDest, new object[] { ptType });
            }
        }
        /// <summary>
        /// These accessors look properties up by name on the runtime type, so they work on any
        /// command class with these members. The casts throw if a property has another type.
        /// </summary>
        public static string GetCommandText(object cmd)
        {
            PropertyInfo pi = cmd.GetType().GetProperty("CommandText");
            return (string)pi.GetValue(cmd, null);
        }
        public static void SetCommandText(object cmd, object cmdText)
        {
            PropertyInfo propInfo = cmd.GetType().GetProperty("CommandText");
            propInfo.SetValue(cmd, cmdText, null);
        }
        public static CommandType GetCommandType(object cmd)
        {
            PropertyInfo pi = cmd.GetType().GetProperty("CommandType");
            return (CommandType)pi.GetValue(cmd, null);
        }
        public static void SetCommandType(object cmd, object cmdType)
        {
            PropertyInfo propInfo = cmd.GetType().GetProperty("CommandType");
            propInfo.SetValue(cmd, cmdType, null);
        }
        public static int GetCommandTimeout(object cmd)
        {
            PropertyInfo pi = cmd.GetType().GetProperty("CommandTimeout");
            return (int)pi.GetValue(cmd, null);
        }
        public static void SetCommandTimeout(object cmd, object timeout)
        {
            PropertyInfo propInfo = cmd.GetType().GetProperty("CommandTimeout");
            propInfo.SetValue(cmd, timeout, null);
        }
        /// <summary>
        /// Reads TableMappings by name and casts it to DataTableMappingCollection.
        /// </summary>
        public static DataTableMappingCollection GetTableMappings(object adapter)
        {
            PropertyInfo pi = adapter.GetType().GetProperty("TableMappings");
            object obj = pi.GetValue(adapter, null);

            return (DataTableMappingCollection)obj;
        }
        /// <summary>
        /// Clearing first makes the destination an exact copy. New mapping objects are added, so
        /// nothing is shared with the source collection.
        /// </summary>
        public static void CopyTableMappings(DataTableMappingCollection tableMappingsDest, DataTableMappingCollection tableMappingsSrc)
        {
            tableMappingsDest.Clear();
            foreach (DataTableMapping tableMappingSrc in tableMappingsSrc)
            {
                DataTableMapping tableMapping = tableMappingsDest.Add(tableMappingSrc.SourceTable, tableMappingSrc.DataSetTable);
                foreach (DataColumnMapping columnMappingSrc in tableMappingSrc.ColumnMappings)
                {
                    tableMapping.ColumnMappings.Add(columnMappingSrc.SourceColumn, columnMappingSrc.DataSetColumn);
                }
            }
        }
        /// <summary>
        /// Each schema row's ColumnName is used as both source and dataset column, so every column
        /// maps to itself.
        /// </summary>
        private static void AddColumnMappings(DataColumnMappingCollection columnMappings, DataTable schema)
        {
            foreach (DataRow row in schema.Rows)
            {
                columnMappings.Add((string)row["ColumnName"], (string)row["ColumnName"]);
            }
        }
        public static UpdateRowSource GetUpdatedRowSource(object cmd)
        {
            PropertyInfo pi = cmd.GetType().GetProperty("UpdatedRowSource");
            return (UpdateRowSource)pi.GetValue(cmd, null);
        }
        public static void SetUpdatedRowSource(object cmd, object updatedRowSource)
        {
            PropertyInfo propInfo = cmd.GetType().GetProperty("UpdatedRowSource");
            propInfo.SetValue(cmd, updatedRowSource, null);
        }
        /// <summary>
        /// The Parameters property must be exactly HanaParameterCollection; otherwise
        /// GetPropertyInfo returns null and this call throws.
        /// </summary>
        public static object GetParameters(object cmd)
        {
            PropertyInfo pi = GetPropertyInfo(cmd, "Parameters", ParametersTypeFullName);
            return pi.GetValue(cmd, null);
        }
        public static object GetParameterProperty(object parm, string propName)
        {
            PropertyInfo pi = parm.GetType().GetProperty(propName);
            return pi.GetValue(parm, null);
        }
        public static void SetParameterProperty(object parm, string propName, object prop)
        {
            PropertyInfo propInfo = parm.GetType().GetProperty(propName);
            propInfo.SetValue(parm, prop, null);
        }
        #endregion
        #region Create Adapter Command
        /// <summary>
        /// Counts up from 1 until no sited component has the candidate name. For example, with
        /// hanaSelectCommand1 and hanaSelectCommand2 present, the result for "SelectCommand" is
        /// hanaSelectCommand3; the comparison is case-sensitive.
        /// </summary>
        private static string GetNewAdapterCommandName(ComponentCollection components, string propName)
        {
            int value = 1;
            string propVal = null;
            while (true)
            {
                bool found = false;
                propVal = "hana" + propName + value;
                foreach (IComponent component in components)
                {
                    if (component.Site.Name.Equals(propVal))
                    {
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    break;
                }
                value++;
            }
            return propVal;
        }
        /// <summary>
        /// The flag is true only while the designer host constructs the command. The command is
        /// then hidden, given a unique site name and stored in the adapter property described by
        /// the context; for example, "SelectCommand" yields "hanaSelectCommand1".
        /// </summary>
        public static object CreateAdapterCommand(ITypeDescriptorContext context)
        {
            IDesignerHost host = (IDesignerHost)context.Container;
            CreateInvisibleCommand = true;
            object cmd = host.CreateComponent(context.PropertyDescriptor.PropertyType);
            CreateInvisibleCommand = false;
            SetDesignTimeVisible(cmd, false);
            ((IComponent)cmd).Site.Name = GetNewAdapterCommandName(context.Container.Components, context.PropertyDescriptor.Name);
            SetAdapterCommand(context.Instance, cmd, context.PropertyDescriptor.Name);
            return cmd;
        }
        /// <summary>
        /// Same sequence as the context overload, but the command type comes from the adapter's
        /// property, which must be exactly HanaCommand.
        /// </summary>
        public static object CreateAdapterCommand(IDesignerHost host, object adapter, string propName)
        {
            PropertyInfo pi = GetPropertyInfo(adapter, propName, CommandTypeFullName);
            CreateInvisibleCommand = true;
                object cmd = host.CreateComponent(pi.PropertyType);
            CreateInvisibleCommand = false;
            SetDesignTimeVisible(cmd, false);
            ((IComponent)cmd).Site.Name = GetNewAdapterCommandName(host.Container.Components, propName);
            SetAdapterCommand(adapter, cmd, propName);
            return cmd;
        }
        /// <summary>
        /// Process-wide static state, shared by every caller. It is raised and lowered only around
        /// CreateComponent in the two CreateAdapterCommand overloads.
        /// </summary>
        private static bool s_createInvisibleCommand = false;
        public static bool CreateInvisibleCommand
        {
            get
            {
                return s_createInvisibleCommand;
            }
            set
            {
                s_createInvisibleCommand = value;
            }
        }
        /// <summary>
        /// Sets the command's DesignTimeVisible property through reflection; CreateAdapterCommand
        /// passes false for each command it creates.
        /// </summary>
        public static void SetDesignTimeVisible(object cmd, bool visible)
        {
            PropertyInfo propInfo = cmd.GetType().GetProperty("DesignTimeVisible");
            propInfo.SetValue(cmd, visible, null);
        }
        /// <summary>
        /// Assigns the command to the adapter property of this name whose type is exactly
        /// HanaCommand.
        /// </summary>
        public static void SetAdapterCommand(object adapter, object cmd, string propName)
        {
            PropertyInfo propInfo = GetPropertyInfo(adapter, propName, CommandTypeFullName);
            propInfo.SetValue(adapter, cmd, null);
        }
        #endregion
        #endregion
    }
}
