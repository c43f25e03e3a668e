using System;
using System.Data;
using System.Runtime.InteropServices;

namespace Sap.Data.Hana
{
/// <summary>
/// Static converter between ADO.NET DbType, HanaDbType, the native C types carried in HanaDataItem,
/// and .NET values. All lookup tables are built once in the static constructor and only read
/// afterwards.
/// </summary>
class HanaDataConvert
{
  /// <summary>
  /// One row of the DbType to HanaDbType table. Lookups scan the rows in order, so the first row
  /// with a matching key wins.
  /// </summary>
  private struct MapDbTypeToHanaDbType
  {
    public DbType _dbType;
    public HanaDbType _hanaDbType;

    public MapDbTypeToHanaDbType(DbType dbType, HanaDbType hanaDbType)
    {
      _dbType = dbType;
      _hanaDbType = hanaDbType;
    }
  }

  /// <summary>
  /// One row of the HanaDbType to DbType table. Several native types share a DbType; for example
  /// Clob, AlphaNum and VarChar all map to AnsiString.
  /// </summary>
  private struct MapHanaDbTypeToDbType
  {
    public HanaDbType _hanaDbType;
    public DbType _dbType;

    public MapHanaDbTypeToDbType(HanaDbType hanaDbType, DbType dbType)
    {
      _hanaDbType = hanaDbType;
      _dbType = dbType;
    }
  }

  /// <summary>
  /// One row keyed by the short Type.Name of a .NET type. The key is the short name, not the full
  /// name, so "Byte[]" is what a byte array reports.
  /// </summary>
  private struct MapDotNetTypeToHanaType
  {
    public string _dotNetTypeName;
    public HanaDbType _hanaDbType;

    public MapDotNetTypeToHanaType(string dotNetTypeName, HanaDbType hanaDbType)
    {
      _dotNetTypeName = dotNetTypeName;
      _hanaDbType = hanaDbType;
    }
  }

  /// <summary>
  /// One row of the HanaDbType to DotNetType table, used to choose the .NET type a column is read
  /// back as.
  /// </summary>
  private struct MapHanaDbTypeToDotNetType
  {
    public HanaDbType _hanaDbType;
    public DotNetType _dotNetType;

    public MapHanaDbTypeToDotNetType(HanaDbType hanaDbType, DotNetType dotNetType)
    {
      _hanaDbType = hanaDbType;
      _dotNetType = dotNetType;
    }
  }

  private static MapDbTypeToHanaDbType[] s_mapDbTypeToHanaDbType;
  private static MapHanaDbTypeToDbType[] s_mapHanaDbTypeToDbType;
  private static MapDotNetTypeToHanaType[] s_mapDotNetTypeToHanaType;
  private static MapHanaDbTypeToDotNetType[] s_mapHanaDbTypeToDotNetType;
  /// <summary>
  /// Capacity of every mapping array. Slots past the last filled row stay default, with a null name
  /// or zero-valued enums, so each table must keep fewer rows than this.
  /// </summary>
  private const int MAX_MAPS = 50; // Maximum number of type mappings (1.0.40)
  public const int SIZE_UNSPECIFIED = -1;
  public const int OFFSET_UNSPECIFIED = 0;
  private static HanaDbType[] s_hanaDbTypes;
  private static string[] s_hanaDbTypeNames;

  static HanaDataConvert()
  {
    s_mapDbTypeToHanaDbType = null;
    s_mapHanaDbTypeToDbType = null;
    s_mapDotNetTypeToHanaType = null;
    s_mapHanaDbTypeToDotNetType = null;

    // Index-aligned with s_hanaDbTypeNames. Entry i of one array must describe the same type as
    // entry i of the other, so insert and remove in both together.
    s_hanaDbTypes = new HanaDbType[] {
                                      HanaDbType.AlphaNum,HanaDbType.BigInt,HanaDbType.Blob,HanaDbType.Boolean,
                                      HanaDbType.Clob,HanaDbType.Date,HanaDbType.Decimal,HanaDbType.Double,HanaDbType.Integer,
                                      HanaDbType.NClob,HanaDbType.NVarChar,HanaDbType.Real,HanaDbType.RealVector,HanaDbType.SecondDate,HanaDbType.ShortText,
                                      HanaDbType.SmallDecimal,HanaDbType.SmallInt,HanaDbType.Text,HanaDbType.Time,HanaDbType.TimeStamp,
                                      HanaDbType.TinyInt,HanaDbType.VarBinary,HanaDbType.VarChar};
    // Lower-case SQL type names matched by GetHanaDbType and GetHanaDataTypeName. Their order must
    // mirror s_hanaDbTypes exactly.
    s_hanaDbTypeNames = new string[] {
                                      "alphanum","bigint","blob","boolean",
                                      "clob","date","decimal","double","integer",
                                      "nclob","nvarchar","real","real_vector","seconddate","shorttext",
                                      "smalldecimal","smallint","text","time",
                                      "timestamp","tinyint","varbinary","varchar"};
    // The lookup methods index these arrays without null checks, so all four tables must be filled
    // before the class is used.
    GetMapDbTypeToHanaDbType();
    GetMapHanaDbTypeToDbType();
    GetMapDotNetTypeToHanaType();
    GetMapHanaDbTypeToDotNetType();
  }

  /// <summary>
  /// The null guard makes the builder idempotent, so a second call keeps the existing table.
  /// Several DbTypes collapse onto one native type; for example both fixed and variable ANSI
  /// strings become VarChar.
  /// </summary>
  static void GetMapDbTypeToHanaDbType()
  {
    if (s_mapDbTypeToHanaDbType == null)
    {
      int i = 0;
      s_mapDbTypeToHanaDbType = new MapDbTypeToHanaDbType[MAX_MAPS];
      // Mapping DbType to HanaDbType (1.0.57)
      s_mapDbTypeToHanaDbType[i++] = new MapDbTypeToHanaDbType(DbType.AnsiString, HanaDbType.VarChar);
      s_mapDbTypeToHanaDbType[i++] = new MapDbTypeToHanaDbType(DbType.AnsiStringFixedLength, HanaDbType.VarChar);
      s_mapDbTypeToHanaDbType[i++] = new MapDbTypeToHanaDbType(DbType.String, HanaDbType.NVarChar);
      s_mapDbTypeToHanaDbType[i++] = new MapDbTypeToHanaDbType(DbType.StringFixedLength, HanaDbType.NVarChar);
      s_mapDbTypeToHanaDbType[i++] = new MapDbTypeToHanaDbType(DbType.Binary, HanaDbType.VarBinary);
      s_mapDbTypeToHanaDbType[i++] = new MapDbTypeToHanaDbType(DbType.Boolean, HanaDbType.Boolean);
      s_mapDbTypeToHanaDbType[i++] = new MapDbTypeToHanaDbType(DbType.Byte, HanaDbType.TinyInt);
      s_mapDbTypeToHanaDbType[i++] = new MapDbTypeToHanaDbType(DbType.Currency, HanaDbType.Decimal);
      s_mapDbTypeToHanaDbType[i++] = new MapDbTypeToHanaDbType(DbType.Date, HanaDbType.Date);
      s_mapDbTypeToHanaDbType[i++] = new MapDbTypeToHanaDbType(DbType.DateTime, HanaDbType.TimeStamp);
      s_mapDbTypeToHanaDbType[i++] = new MapDbTypeToHanaDbType(DbType.DateTime2, HanaDbType.TimeStamp);
      // DateTimeOffset and Guid have no native counterpart and travel as NVarChar text.
      s_mapDbTypeToHanaDbType[i++] = new MapDbTypeToHanaDbType(DbType.DateTimeOffset, HanaDbType.NVarChar);
      s_mapDbTypeToHanaDbType[i++] = new MapDbTypeToHanaDbType(DbType.Decimal, HanaDbType.Decimal);
      s_mapDbTypeToHanaDbType[i++] = new MapDbTypeToHanaDbType(DbType.Double, HanaDbType.Double);
      s_mapDbTypeToHanaDbType[i++] = new MapDbTypeToHanaDbType(DbType.Guid, HanaDbType.NVarChar);
      s_mapDbTypeToHanaDbType[i++] = new MapDbTypeToHanaDbType(DbType.Int16, HanaDbType.SmallInt);
      s_mapDbTypeToHanaDbType[i++] = new MapDbTypeToHanaDbType(DbType.Int32, HanaDbType.Integer);
      s_mapDbTypeToHanaDbType[i++] = new MapDbTypeToHanaDbType(DbType.Int64, HanaDbType.BigInt);
      s_mapDbTypeToHanaDbType[i++] = new MapDbTypeToHanaDbType(DbType.Single, HanaDbType.Real);
      s_mapDbTypeToHanaDbType[i++] = new MapDbTypeToHanaDbType(DbType.Time, HanaDbType.Time);
      s_mapDbTypeToHanaDbType[i++] = new MapDbTypeToHanaDbType(DbType.VarNumeric, HanaDbType.Decimal);
      s_mapDbTypeToHanaDbType[i++] = new MapDbTypeToHanaDbType(DbType.Xml, HanaDbType.NClob);
    }
  }

  /// <summary>
  /// Reverse table, used to report a DbType for a native column type. It is not the inverse of the
  /// table above: DbType.Currency maps to Decimal there, but Decimal maps back to DbType.Decimal
  /// here.
  /// </summary>
  static void GetMapHanaDbTypeToDbType()
  {
    if (s_mapHanaDbTypeToDbType == null)
    {
      int i = 0;
      s_mapHanaDbTypeToDbType = new MapHanaDbTypeToDbType[MAX_MAPS];
      // Mapping HanaDbType to DbType (1.0.57)
      s_mapHanaDbTypeToDbType[i++] = new MapHanaDbTypeToDbType(HanaDbType.AlphaNum, DbType.AnsiString);
      s_mapHanaDbTypeToDbType[i++] = new MapHanaDbTypeToDbType(HanaDbType.BigInt, DbType.Int64);
      s_mapHanaDbTypeToDbType[i++] = new MapHanaDbTypeToDbType(HanaDbType.Blob, DbType.Binary);
      s_mapHanaDbTypeToDbType[i++] = new MapHanaDbTypeToDbType(HanaDbType.Boolean, DbType.Boolean);
      s_mapHanaDbTypeToDbType[i++] = new MapHanaDbTypeToDbType(HanaDbType.Clob, DbType.AnsiString);
      s_mapHanaDbTypeToDbType[i++] = new MapHanaDbTypeToDbType(HanaDbType.Date, DbType.Date);
      s_mapHanaDbTypeToDbType[i++] = new MapHanaDbTypeToDbType(HanaDbType.Decimal, DbType.Decimal);
      s_mapHanaDbTypeToDbType[i++] = new MapHanaDbTypeToDbType(HanaDbType.Double, DbType.Double);
      s_mapHanaDbTypeToDbType[i++] = new MapHanaDbTypeToDbType(HanaDbType.Integer, DbType.Int32);
      s_mapHanaDbTypeToDbType[i++] = new MapHanaDbTypeToDbType(HanaDbType.NClob, DbType.String);
      s_mapHanaDbTypeToDbType[i++] = new MapHanaDbTypeToDbType(HanaDbType.NVarChar, DbType.String);
      s_mapHanaDbTypeToDbType[i++] = new MapHanaDbTypeToDbType(HanaDbType.Real, DbType.Single);
      s_mapHanaDbTypeToDbType[i++] = new MapHanaDbTypeToDbType(HanaDbType.RealVector, DbType.Binary);
      s_mapHanaDbTypeToDbType[i++] = new MapHanaDbTypeToDbType(HanaDbType.SecondDate, DbType.DateTime);
      s_mapHanaDbTypeToDbType[i++] = new MapHanaDbTypeToDbType(HanaDbType.ShortText, DbType.String);
      s_mapHanaDbTypeToDbType[i++] = new MapHanaDbTypeToDbType(HanaDbType.SmallDecimal, DbType.Decimal);
      s_mapHanaDbTypeToDbType[i++] = new MapHanaDbTypeToDbType(HanaDbType.SmallInt, DbType.Int16);
      s_mapHanaDbTypeToDbType[i++] = new MapHanaDbTypeToDbType(HanaDbType.Text, DbType.String);
      s_mapHanaDbTypeToDbType[i++] = new MapHanaDbTypeToDbType(HanaDbType.Time, DbType.Time);
      s_mapHanaDbTypeToDbType[i++] = new MapHanaDbTypeToDbType(HanaDbType.TimeStamp, DbType.DateTime);
      s_mapHanaDbTypeToDbType[i++] = new MapHanaDbTypeToDbType(HanaDbType.TinyInt, DbType.Byte);
      s_mapHanaDbTypeToDbType[i++] = new MapHanaDbTypeToDbType(HanaDbType.VarBinary, DbType.Binary);
      s_mapHanaDbTypeToDbType[i++] = new MapHanaDbTypeToDbType(HanaDbType.VarChar, DbType.AnsiString);
    }
  }

  /// <summary>
  /// Keys are Type.Name values compared exactly and case-sensitively. A type whose name is absent,
  /// such as UInt32, makes GetHanaDbTypeFromValue throw.
  /// </summary>
  static void GetMapDotNetTypeToHanaType()
  {
    if (s_mapDotNetTypeToHanaType == null)
    {
      int i = 0;
      s_mapDotNetTypeToHanaType = new MapDotNetTypeToHanaType[MAX_MAPS];
      // Mapping DotNetType to HanaDbType (1.0.57)
      s_mapDotNetTypeToHanaType[i++] = new MapDotNetTypeToHanaType("Boolean", HanaDbType.Boolean);
      s_mapDotNetTypeToHanaType[i++] = new MapDotNetTypeToHanaType("Byte", HanaDbType.TinyInt);
      s_mapDotNetTypeToHanaType[i++] = new MapDotNetTypeToHanaType("DateTime", HanaDbType.TimeStamp); //  2.0.62 change mapping to TimeStamp
      s_mapDotNetTypeToHanaType[i++] = new MapDotNetTypeToHanaType("DateTimeOffset", HanaDbType.NVarChar);
      s_mapDotNetTypeToHanaType[i++] = new MapDotNetTypeToHanaType("Decimal", HanaDbType.Decimal);
      s_mapDotNetTypeToHanaType[i++] = new MapDotNetTypeToHanaType("Double", HanaDbType.Double);
      s_mapDotNetTypeToHanaType[i++] = new MapDotNetTypeToHanaType("Guid", HanaDbType.NVarChar);
      s_mapDotNetTypeToHanaType[i++] = new MapDotNetTypeToHanaType("Int16", HanaDbType.SmallInt);
      s_mapDotNetTypeToHanaType[i++] = new MapDotNetTypeToHanaType("Int32", HanaDbType.Integer);
      s_mapDotNetTypeToHanaType[i++] = new MapDotNetTypeToHanaType("Int64", HanaDbType.BigInt);
      s_mapDotNetTypeToHanaType[i++] = new MapDotNetTypeToHanaType("Single", HanaDbType.Real);
      s_mapDotNetTypeToHanaType[i++] = new MapDotNetTypeToHanaType("String", HanaDbType.NVarChar);
      s_mapDotNetTypeToHanaType[i++] = new MapDotNetTypeToHanaType("TimeSpan", HanaDbType.Time);
      s_mapDotNetTypeToHanaType[i++] = new MapDotNetTypeToHanaType("Byte[]", HanaDbType.VarBinary);
      s_mapDotNetTypeToHanaType[i++] = new MapDotNetTypeToHanaType("Char[]", HanaDbType.NVarChar);
      s_mapDotNetTypeToHanaType[i++] = new MapDotNetTypeToHanaType("DateOnly", HanaDbType.Date);
      s_mapDotNetTypeToHanaType[i++] = new MapDotNetTypeToHanaType("TimeOnly", HanaDbType.Time);
    }
  }

  /// <summary>
  /// Decides the .NET type of each native column. Date and SecondDate read back as DateTime, and
  /// Time reads back as TimeSpan.
  /// </summary>
  static void GetMapHanaDbTypeToDotNetType()
  {
    if (s_mapHanaDbTypeToDotNetType == null)
    {
      int i = 0;
      s_mapHanaDbTypeToDotNetType = new MapHanaDbTypeToDotNetType[MAX_MAPS];
      // Mapping HanaDbType to DotNetType (1.0.57)
      s_mapHanaDbTypeToDotNetType[i++] = new MapHanaDbTypeToDotNetType(HanaDbType.AlphaNum, DotNetType.String);
      s_mapHanaDbTypeToDotNetType[i++] = new MapHanaDbTypeToDotNetType(HanaDbType.BigInt, DotNetType.Int64);
      s_mapHanaDbTypeToDotNetType[i++] = new MapHanaDbTypeToDotNetType(HanaDbType.Blob, DotNetType.Bytes);
      s_mapHanaDbTypeToDotNetType[i++] = new MapHanaDbTypeToDotNetType(HanaDbType.Boolean, DotNetType.Boolean);
      s_mapHanaDbTypeToDotNetType[i++] = new MapHanaDbTypeToDotNetType(HanaDbType.Clob, DotNetType.String);
      s_mapHanaDbTypeToDotNetType[i++] = new MapHanaDbTypeToDotNetType(HanaDbType.Date, DotNetType.DateTime);
      s_mapHanaDbTypeToDotNetType[i++] = new MapHanaDbTypeToDotNetType(HanaDbType.Decimal, DotNetType.Decimal);
      s_mapHanaDbTypeToDotNetType[i++] = new MapHanaDbTypeToDotNetType(HanaDbType.Double, DotNetType.Double);
      s_mapHanaDbTypeToDotNetType[i++] = new MapHanaDbTypeToDotNetType(HanaDbType.Integer, DotNetType.Int32);
      s_mapHanaDbTypeToDotNetType[i++] = new MapHanaDbTypeToDotNetType(HanaDbType.NClob, DotNetType.String);
      s_mapHanaDbTypeToDotNetType[i++] = new MapHanaDbTypeToDotNetType(HanaDbType.NVarChar, DotNetType.String);
      s_mapHanaDbTypeToDotNetType[i++] = new MapHanaDbTypeToDotNetType(HanaDbType.Real, DotNetType.Single);
      s_mapHanaDbTypeToDotNetType[i++] = new MapHanaDbTypeToDotNetType(HanaDbType.RealVector, DotNetType.Bytes);
      s_mapHanaDbTypeToDotNetType[i++] = new MapHanaDbTypeToDotNetType(HanaDbType.SecondDate, DotNetType.DateTime);
      s_mapHanaDbTypeToDotNetType[i++] = new MapHanaDbTypeToDotNetType(HanaDbType.ShortText, DotNetType.String);
      s_mapHanaDbTypeToDotNetType[i++] = new MapHanaDbTypeToDotNetType(HanaDbType.SmallDecimal, DotNetType.Decimal);
      s_mapHanaDbTypeToDotNetType[i++] = new MapHanaDbTypeToDotNetType(HanaDbType.SmallInt, DotNetType.Int16);
      s_mapHanaDbTypeToDotNetType[i++] = new MapHanaDbTypeToDotNetType(HanaDbType.Text, DotNetType.String);
      s_mapHanaDbTypeToDotNetType[i++] = new MapHanaDbTypeToDotNetType(HanaDbType.Time, DotNetType.TimeSpan);
      s_mapHanaDbTypeToDotNetType[i++] = new MapHanaDbTypeToDotNetType(HanaDbType.TimeStamp, DotNetType.DateTime);
      s_mapHanaDbTypeToDotNetType[i++] = new MapHanaDbTypeToDotNetType(HanaDbType.TinyInt, DotNetType.Byte);
      s_mapHanaDbTypeToDotNetType[i++] = new MapHanaDbTypeToDotNetType(HanaDbType.VarBinary, DotNetType.Bytes);
      s_mapHanaDbTypeToDotNetType[i++] = new MapHanaDbTypeToDotNetType(HanaDbType.VarChar, DotNetType.String);
    }
  }

  /// <summary>
  /// Linear scan over all MAX_MAPS slots, returning the first match. A DbType with no row throws
  /// InvalidOperationException and is traced before it is thrown.
  /// </summary>
  public static HanaDbType MapToHanaDbType(DbType dbType)
  {
    int i = 0;

    while (i < s_mapDbTypeToHanaDbType.Length)
    {
      if (s_mapDbTypeToHanaDbType[i]._dbType == dbType)
        return s_mapDbTypeToHanaDbType[i]._hanaDbType;
      ++i;
    }

    Exception e = new InvalidOperationException(HanaRes.GetString(10990));
    HanaTrace.Exception(e);
    throw e;
  }

  /// <summary>
  /// A HanaDbType with no row throws. Unused slots still hold default values, so the real rows must
  /// stay ahead of them.
  /// </summary>
  public static DbType MapToDbType(HanaDbType hanaDbType)
  {
    int i = 0;

    while (i < s_mapHanaDbTypeToDbType.Length)
    {
      if (s_mapHanaDbTypeToDbType[i]._hanaDbType == hanaDbType)
        return s_mapHanaDbTypeToDbType[i]._dbType;
      ++i;
    }

    Exception e = new InvalidOperationException(HanaRes.GetString(10989));
    HanaTrace.Exception(e);
    throw e;
  }

  /// <summary>
  /// val must be non-null, because its runtime type is read. Enums are sized by their underlying
  /// integer type; every other value is matched by its short type name.
  /// </summary>
  public static HanaDbType GetHanaDbTypeFromValue(object val)
  {
    if (val is Enum)
    {
      return GetHanaDbTypeFromEnumValue(val);
    }
    else
    {
      string propName = val.GetType().Name;
      int i = 0;

      // The scan stops at the first slot with a null name, which marks the end of the filled rows.
      while (i < s_mapDotNetTypeToHanaType.Length && s_mapDotNetTypeToHanaType[i]._dotNetTypeName != null)
      {
        if (s_mapDotNetTypeToHanaType[i]._dotNetTypeName.Equals(propName))
          return s_mapDotNetTypeToHanaType[i]._hanaDbType;
        ++i;
      }

      Exception e = new InvalidOperationException(HanaRes.GetString(10989));
      HanaTrace.Exception(e);
      throw e;
    }
  }
  /// <summary>
  /// Chooses the smallest native integer that holds the enum's underlying type. sbyte goes to
  /// Integer rather than TinyInt, because TinyInt holds only a byte. Unsigned 16, 32 and 64-bit
  /// underlying types fall into the final branch and map to Integer.
  /// </summary>
  private static HanaDbType GetHanaDbTypeFromEnumValue(object value)
  {
    Type underlyingType = Enum.GetUnderlyingType(value.GetType());

    if (underlyingType.Equals(typeof(byte)))
    {
      return HanaDbType.TinyInt;
    }
    else if (underlyingType.Equals(typeof(sbyte)))
    {
      return HanaDbType.Integer;
    }
    else if (underlyingType.Equals(typeof(short)))
    {
      return HanaDbType.SmallInt;
    }
    else if (underlyingType.Equals(typeof(int)))
    {
      return HanaDbType.Integer;
    }
    else if (underlyingType.Equals(typeof(long)))
    {
      return HanaDbType.BigInt;
    }
    else
      return HanaDbType.Integer;
  }
  /// <summary>
  /// Two-step lookup: value to HanaDbType, then HanaDbType to DbType. It throws if either step has
  /// no row.
  /// </summary>
  public static DbType GetDbTypeFromValue(object val)
  {
    return MapToDbType(GetHanaDbTypeFromValue(val));
  }

  public static DotNetType MapToDotNetType(HanaDbType hanaDbType)
  {
    int i = 0;

    while (i < s_mapHanaDbTypeToDotNetType.Length)
    {
      if (s_mapHanaDbTypeToDotNetType[i]._hanaDbType == hanaDbType)
        return s_mapHanaDbTypeToDotNetType[i]._dotNetType;
      ++i;
    }

    Exception e = new InvalidOperationException(HanaRes.GetString(10989));
    HanaTrace.Exception(e);
    throw e;
  }

  /// <summary>
  /// Returns null for a DotNetType that has no case here; it never throws for that. It throws only
  /// through MapToDotNetType.
  /// </summary>
  public static Type GetDotNetType(HanaDbType hanaDbType)
  {
    DotNetType dotNetType = MapToDotNetType(hanaDbType);

    switch (dotNetType)
    {
      case DotNetType.Boolean:
        return typeof(bool);
      case DotNetType.Byte:
        return typeof(byte);
      case DotNetType.Bytes:
        return typeof(byte[]);
      case DotNetType.Char:
        return typeof(char);
      case DotNetType.Chars:
        return typeof(string);
      case DotNetType.DateTime:
        return typeof(DateTime);
      case DotNetType.DateTimeOffset:
        return typeof(DateTimeOffset);
      case DotNetType.Decimal:
        return typeof(decimal);
      case DotNetType.Double:
        return typeof(double);
      case DotNetType.Single:
        return typeof(float);
      case DotNetType.Guid:
        return typeof(Guid);
      case DotNetType.Int16:
        return typeof(Int16);
      case DotNetType.Int32:
        return typeof(Int32);
      case DotNetType.Int64:
        return typeof(Int64);
      case DotNetType.String:
        return typeof(string);
      case DotNetType.TimeSpan:
        return typeof(TimeSpan);
      default:
        return null;
    }
  }

  /// <summary>
  /// Returns null when the type is not listed in s_hanaDbTypes.
  /// </summary>
  public static string GetHanaDataTypeName(HanaDbType HanaDbType)
  {
    for (int i = 0; i < s_hanaDbTypes.GetLength(0); i++)
    {
      if (s_hanaDbTypes[i] == HanaDbType)
      {
        return s_hanaDbTypeNames[i];
      }
    }
    return null;
  }

  /// <summary>
  /// Compares Type.Name against every slot. Slots with a null name never match, because
  /// string.Equals(null) is false. An unlisted type throws.
  /// </summary>
  public static HanaDbType GetHanaDataTypeFromNetType(Type type)
  {
    for (int i = 0; i < s_mapDotNetTypeToHanaType.GetLength(0); i++)
    {
      if (type.Name.Equals(s_mapDotNetTypeToHanaType[i]._dotNetTypeName))
      {
        return s_mapDotNetTypeToHanaType[i]._hanaDbType;
      }
    }
    throw new InvalidOperationException(HanaRes.GetString(10991));
  }
  /// <summary>
  /// Tries each candidate name in argument order and returns the first match. Matching ignores case
  /// and spaces, so "N VarChar" finds nvarchar. st_geometry is reported as NClob. Empty names are
  /// skipped; if no name matches, it throws.
  /// </summary>
  public static HanaDbType GetHanaDbType(params string[] typeNames)
  {
    foreach (string typeName in typeNames)
    {
      if (String.Compare("st_geometry", typeName, StringComparison.OrdinalIgnoreCase) == 0)
      {
        return HanaDbType.NClob;
      }

      String originalName = typeName.Replace(" ", "");
      // Empty type name is OK, e.g. Table value function does not have a type name (2.0.63)
      if (originalName.Length > 0)
      {
        for (int i = 0; i < s_hanaDbTypeNames.GetLength(0); i++)
        {
          if (String.Compare(s_hanaDbTypeNames[i].Replace(" ", ""), originalName, StringComparison.OrdinalIgnoreCase) == 0)
          {
            return s_hanaDbTypes[i];
          }
        }
      }
    }
    throw new InvalidOperationException(HanaRes.GetString(10989));
  }

  /// <summary>
  /// Sub-second part in microseconds. A tick is 100 ns, so dividing by 10 drops the seventh
  /// fractional digit. Example: a fraction of .1234567 s is 1,234,567 ticks, which gives 123456
  /// microseconds.
  /// </summary>
  private static uint CaculateMicrosecond(DateTime dt)
  {
    DateTime temp = new DateTime(dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, dt.Second);
    return (uint)((dt.Ticks - temp.Ticks) / 10);
  }

  /// <summary>
  /// Same calculation for a TimeSpan. Days are kept in temp, so only the fraction below one second
  /// remains.
  /// </summary>
  private static uint CaculateMicrosecond(TimeSpan ts)
  {
    TimeSpan temp = new TimeSpan(ts.Days, ts.Hours, ts.Minutes, ts.Seconds);

    return (uint)((ts.Ticks - temp.Ticks) / 10);
  }

  /// <summary>
  /// Inverse of CaculateMicrosecond: each microsecond is 10 ticks. Values under one million keep
  /// microsecond * 10 well inside uint range.
  /// </summary>
  private static DateTime CaculateDateTime(DateTime dt, uint microsecond)
  {
    return new DateTime(dt.Ticks + microsecond * 10);
  }

  private static TimeSpan CaculateTimeSpan(TimeSpan ts, uint microsecond)
  {
    return new TimeSpan(ts.Ticks + microsecond * 10);
  }

  private static uint CaculateMicrosecond(DateTimeOffset dto)
  {
    DateTimeOffset temp = new DateTimeOffset(dto.Year, dto.Month, dto.Day, dto.Hour, dto.Minute, dto.Second, dto.Offset);
    return (uint)((dto.Ticks - temp.Ticks) / 10);
  }

  /* Conver the string to DateTimeOffset.
     the day light saving is not supported for this date time
     The format of dtoStr should be "yyyy-MM-dd HH:mm:ss.ffffff-hh:mm" 
  */
  private static DateTimeOffset GetDateTimeOffset(string dtoStr)
  {
    // must use "ffffff" for "ffffff000", otherwise, lose precision
    string strFormat = "yyyy-MM-dd HH:mm:ss.ffffffzzzz";
    // Removes the last colon, the one inside the trailing offset, so "+05:30" becomes "+0530"
    // before the exact parse. The input must contain a colon, or Remove throws.
    int idx = dtoStr.LastIndexOf(':');
    string strToParse = dtoStr.Remove(idx, 1);
    DateTimeOffset dto2 = DateTimeOffset.ParseExact(strToParse, strFormat, null);
    return dto2;
  }

  /// <summary>
  /// Builds "yyyy-MM-dd HH:mm:ss.ffffff+hh:mm". The sign comes from Hours unless Hours is zero, in
  /// which case the sign of Minutes decides. Example: an offset of -00:30 gives "-00", and the
  /// minute field is written as its absolute value, "30".
  /// </summary>
  private static string GetDateTimeOffsetString(DateTimeOffset dto)
  {
    TimeSpan localOffset = dto.Offset;
    string offsetSign = string.Empty;
    if (localOffset.Hours > 0)
    {
      offsetSign = "+" + GetDTOString(2, localOffset.Hours);
    }
    else if (localOffset.Hours == 0)
    {
      offsetSign = localOffset.Minutes >= 0 ? "+00" : "-00";
    }
    else
    {
      offsetSign = "-" + GetDTOString(2, 0 - localOffset.Hours);
    }
    return String.Format(
        "{0}-{1}-{2} {3}:{4}:{5}.{6}{7}:{8}",
        GetDTOString(4, dto.Year),
        GetDTOString(2, dto.Month),
        GetDTOString(2, dto.Day),
        GetDTOString(2, dto.Hour),
        GetDTOString(2, dto.Minute),
        GetDTOString(2, dto.Second),
        GetDTOString(6, (int)CaculateMicrosecond(dto)),
        offsetSign,
        localOffset.Minutes > 0 ? GetDTOString(2, localOffset.Minutes) : GetDTOString(2, 0 - localOffset.Minutes));
  }
  /// <summary>
  /// Left-pads with zeros, so (6, 1234) gives "001234". The number must not have more digits than
  /// length, or the negative count makes the string constructor throw.
  /// </summary>
  private static string GetDTOString(int length, int number)
  {
    string temp = number.ToString();

    return new string('0', length - temp.Length) + temp;
  }

  /// <summary>
  /// Always records len as the data length, but reallocates only when the current buffer is smaller
  /// than bufLen. A buffer therefore only grows and is reused across executions.
  /// </summary>
  unsafe private static IntPtr CheckBufferLength(HanaParameter parm, int len, int bufLen)
  {
    parm.SetHanaDataItemLength(len);
    if (parm.GetHanaDataItemBufferLength() < bufLen)
    {
      parm.SetHanaDataItemValue(HanaUnmanagedMemory.Alloc(bufLen));
      parm.SetHanaDataItemBufferLength(bufLen);
    }
    return parm.GetHanaDataItemValue();
  }

  // Converts from a .NET type to a Hana type
  // The parm and arrayBindIndex are only used when the value of parm is a string, byte[] or char[]          
  unsafe public static HanaDataItem DotNetToHana(HanaParameter parm)
  {
    // A cached item is returned unchanged, skipping all conversion below.
    if (parm.UseCachedHanaDataItem()) return parm.GetHanaDataItem();
    int len, startIndex;
    int size = parm.Size;
    int offset = parm.Offset;
    object value = parm.Value;
    HanaDbType hanaDbType = parm.HanaDbType;

    // The declared type is stored first. The HanaDecimal branch may overwrite it with VarChar.
    parm.SetHanaDataItemDataType((int)hanaDbType);

    IntPtr ptrHDI;
    //The inline data does not appear in packets on the client side, so no need to memset the inline data
    //If it is out parameter, then after execution, the data should be copied to the space.
    int bufferLen = parm.GetHanaDataItemBufferLength();
    // The existing buffer is cleared before reuse, so leftover bytes from a longer earlier value
    // do not trail a shorter one.
    if (bufferLen > 0)
    {
      HanaUnmanagedMemory.ZeroMemory(parm.GetHanaDataItemValue(), bufferLen);
    }
    switch (hanaDbType)
    {
      case HanaDbType.Integer:
        Int32 iVal;
        if (value is Int32)
        {
          iVal = (Int32)value;
        }
        else
        {
          // Convert.ToInt32 throws for values that cannot be converted or are out of range. The
          // other numeric cases behave the same way with their own Convert methods.
          iVal = Convert.ToInt32(value);
        }
        len = Marshal.SizeOf(typeof(Int32));
        ptrHDI = CheckBufferLength(parm, len, len);
        *((Int32*)ptrHDI) = iVal;
        break;
      case HanaDbType.AlphaNum:
      case HanaDbType.NVarChar:
      case HanaDbType.ShortText:
      case HanaDbType.Clob:
      case HanaDbType.NClob:
      case HanaDbType.Text:
      case HanaDbType.VarChar:
        String strVal;
        // The full type name is taken because the spatial types are recognised by name through
        // reflection, not by a compile-time reference.
        string strValTypeName = (null == value) ? null : value.GetType().FullName;
        if (value is String)
        {
          strVal = (String)value;
        }
        else if (value is DateTimeOffset)
        {
          strVal = GetDateTimeOffsetString((DateTimeOffset)value);
        }
        else if (value is char[])
        {
          strVal = new String((char[])value);
        }
        // for the spatial data (2.0.35)
        else if (null != strValTypeName &&
          (strValTypeName.Equals("System.Data.Entity.Spatial.DbGeography") ||
          strValTypeName.Equals("System.Data.Entity.Spatial.DbGeometry")))
        {
          // insert the value into the parameter for executing it later.
          Type spatialTypeObj = value.GetType();
          // Uses the spatial value's text form. A POINT that carries elevation or measure has its
          // first five characters replaced, so "POINT (1 2)" with both becomes "POINT ZM (1 2)".
          strVal = spatialTypeObj.GetMethod("AsText").Invoke(value, null) as string;
          if (strVal.StartsWith("POINT", StringComparison.OrdinalIgnoreCase))
          {
            object valElevation = spatialTypeObj.GetProperty("Elevation").GetValue(value, null);
            object valMeasure = spatialTypeObj.GetProperty("Measure").GetValue(value, null);
            if (valElevation != null && valMeasure != null)
            {
              strVal = "POINT ZM" + strVal.Substring(5);
            }
            else if (valElevation != null)
            {
              strVal = "POINT Z" + strVal.Substring(5);
            }
            else if (valMeasure != null)
            {
              strVal = "POINT M" + strVal.Substring(5);
            }
          }
        }
        else
        {
          strVal = Convert.ToString(value); // For the other Data type without binding methods (1.0.102) Date Time, etc
        }

        // Size and Offset count characters, not bytes. After UTF-8 encoding the byte length can
        // exceed Size; for example 3 characters can take up to 9 bytes.
        GetStartIndexAndLength(size, offset, strVal.Length, out startIndex, out len);

        if (len > 0)
        {
          char[] myVal = new char[len];
          strVal.CopyTo(startIndex, myVal, 0, len);
          byte[] vals = System.Text.Encoding.UTF8.GetBytes(myVal);
          // One extra byte beyond the data is reserved. The recorded length excludes it.
          ptrHDI = CheckBufferLength(parm, vals.Length, vals.Length + 1);
          System.Runtime.InteropServices.Marshal.Copy(vals, 0, ptrHDI, vals.Length);
        }
        else
        {
          parm.SetHanaDataItemLength(0);
          // No need to check for the length at all, since 0 is empty string for DB
        }
        break;

      case HanaDbType.Decimal:
      case HanaDbType.SmallDecimal:

        // Decoding the value to string for HanaDecimal (1.0.57)
        if (value is HanaDecimal)
        {
          // A HanaDecimal is sent as text, with the item's type switched to VarChar, so its string
          // form is what the server receives.
          parm.SetHanaDataItemDataType((int)HanaDbType.VarChar);
          string strDecimalVal = ((HanaDecimal)value).ToString();

          GetStartIndexAndLength(size, offset, strDecimalVal.Length, out startIndex, out len);

          if (len > 0)
          {
            char[] myVal = new char[len];
            strDecimalVal.CopyTo(startIndex, myVal, 0, len);
            byte[] vals = System.Text.Encoding.UTF8.GetBytes(myVal);
            ptrHDI = CheckBufferLength(parm, vals.Length, vals.Length + 1);
            System.Runtime.InteropServices.Marshal.Copy(vals, 0, ptrHDI, vals.Length);
          }
          else
          {
            parm.SetHanaDataItemLength(0);
          }
          break;
        }

        Decimal decVal;
        if (value is Decimal)
        {
          decVal = (Decimal)value;
        }
        else
        {
          decVal = Convert.ToDecimal(value);
        }

        len = Marshal.SizeOf(typeof(HanaInternalDecimal));
        ptrHDI = CheckBufferLength(parm, len, len);
        // Decimal.GetBits returns the 96-bit magnitude as lo, mid and hi words; bits 16 to 23 of
        // the fourth word hold the scale and bit 31 holds the sign. Example: 1.5m gives Lo 15 and
        // Scale 1; -1.5m also sets Sign to 1.
        int[] bits = Decimal.GetBits(decVal);
        HanaInternalDecimal* p = (HanaInternalDecimal*)ptrHDI;
        (*p).Lo = (uint)bits[0];
        (*p).Mid = (uint)bits[1];
        (*p).Hi = (uint)bits[2];
        (*p).Scale = (byte)((bits[3] & 0xFF0000) >> 16);
        (*p).Sign = (byte)((bits[3] & 0x80000000) >> 31);
        break;

      case HanaDbType.SecondDate:
      case HanaDbType.TimeStamp:
        DateTime time;
        if (value is DateTime)
        {
          time = (DateTime)value;
        }
        else if (value is DateTimeOffset)
        {
          // A DateTimeOffset is stored as its UTC instant, so the original offset is not sent.
          time = ((DateTimeOffset)value).UtcDateTime;
        }
        else
        {
          time = Convert.ToDateTime(value);
        }
        len = Marshal.SizeOf(typeof(HanaDateTime));
        ptrHDI = CheckBufferLength(parm, len, len);
        HanaDateTime* v = (HanaDateTime*)ptrHDI;
        (*v).Year = (Int16)time.Year;
        (*v).Month = (UInt16)time.Month;
        (*v).Day = (UInt16)time.Day;
        (*v).Hour = (UInt16)time.Hour;
        (*v).Minute = (UInt16)time.Minute;
        (*v).Second = (UInt16)time.Second;
        (*v).Microsecond = CaculateMicrosecond(time);
        break;

      case HanaDbType.Date:
        DateTime dt;
        if (value is DateTime)
        {
          dt = (DateTime)value;
        }
        else if (value is DateTimeOffset)
        {
          dt = ((DateTimeOffset)value).UtcDateTime;
        }
#if NETCOREAPP
        else if (value is DateOnly)
        {
          // A DateOnly becomes midnight of that day; only the year, month and day are written.
          dt = ((DateOnly)value).ToDateTime(TimeOnly.MinValue);
        }
#endif
        else
        {
          dt = Convert.ToDateTime(value);
        }
        len = Marshal.SizeOf(typeof(HanaDate));
        ptrHDI = CheckBufferLength(parm, len, len);
        HanaDate* date = (HanaDate*)ptrHDI;
        (*date).Year = (Int16)dt.Year;
        (*date).Month = (UInt16)dt.Month;
        (*date).Day = (UInt16)dt.Day;
        break;

      case HanaDbType.Time:
        len = Marshal.SizeOf(typeof(HanaTime));
        ptrHDI = CheckBufferLength(parm, len, len);
        HanaTime* t = (HanaTime*)ptrHDI;
        if (value is TimeSpan)
        {
          // Only the Hours, Minutes and Seconds components are written, so a TimeSpan of 1 day 2
          // hours is stored as hour 2.
          TimeSpan ts = (TimeSpan)value;
          (*t).Hour = (UInt16)ts.Hours;
          (*t).Minute = (UInt16)ts.Minutes;
          (*t).Second = (UInt16)ts.Seconds;
          (*t).Microsecond = CaculateMicrosecond(ts);
        }
#if NETCOREAPP
        else if (value is TimeOnly)
        {
          TimeOnly time2 = (TimeOnly)value;
          (*t).Hour = (UInt16)time2.Hour;
          (*t).Minute = (UInt16)time2.Minute;
          (*t).Second = (UInt16)time2.Second;
          (*t).Microsecond = CaculateMicrosecond(new System.TimeSpan(time2.Ticks));
        }
#endif
        else
        {
          DateTime time2;
          if (value is DateTime)
          {
            time2 = (DateTime)value;
          }
          else if (value is DateTimeOffset)
          {
            // For a DateTimeOffset, the time-of-day is taken in UTC.
            time2 = ((DateTimeOffset)value).UtcDateTime;
          }
          else
          {
            time2 = Convert.ToDateTime(value);
          }
          (*t).Hour = (UInt16)time2.Hour;
          (*t).Minute = (UInt16)time2.Minute;
          (*t).Second = (UInt16)time2.Second;
          (*t).Microsecond = CaculateMicrosecond(time2);
        }
        break;

      case HanaDbType.Double:
        double dVal;
        if (value is double)
        {
          dVal = (double)value;
        }
        else
        {
          dVal = Convert.ToDouble(value);
        }
        len = Marshal.SizeOf(typeof(double));
        ptrHDI = CheckBufferLength(parm, len, len);
        *((double*)ptrHDI) = dVal;
        break;

      case HanaDbType.Real:
        float fVal;
        if (value is float)
        {
          fVal = (float)value;
        }
        else
        {
          fVal = Convert.ToSingle(value);
        }
        len = Marshal.SizeOf(typeof(float));
        ptrHDI = CheckBufferLength(parm, len, len);
        *((float*)ptrHDI) = fVal;
        break;

      case HanaDbType.Boolean:
        bool bVal;
        if (value is bool)
        {
          bVal = (bool)value;
        }
        else
        {
          bVal = Convert.ToBoolean(value);
        }
        // Marshal.SizeOf(bool) is 4, the marshalled size. Only the first byte is written directly
        // here; the rest of the buffer was zeroed earlier or is freshly allocated.
        len = Marshal.SizeOf(typeof(bool));
        ptrHDI = CheckBufferLength(parm, len, len);
        *((bool*)ptrHDI) = bVal;
        break;

      case HanaDbType.TinyInt:
        byte tinyVal;
        if (value is byte)
        {
          tinyVal = (byte)value;
        }
        else
        {
          tinyVal = Convert.ToByte(value);
        }
        len = Marshal.SizeOf(typeof(byte));
        ptrHDI = CheckBufferLength(parm, len, len);
        *((byte*)ptrHDI) = tinyVal;
        break;
      case HanaDbType.SmallInt:
        Int16 smallVal;
        if (value is Int16)
        {
          smallVal = (Int16)value;
        }
        else
        {
          smallVal = Convert.ToInt16(value);
        }
        len = Marshal.SizeOf(typeof(Int16));
        ptrHDI = CheckBufferLength(parm, len, len);
        *((Int16*)ptrHDI) = smallVal;
        break;
      case HanaDbType.BigInt:
        Int64 lVal;
        if (value is Int64)
        {
          lVal = (Int64)value;
        }
        else
        {
          lVal = Convert.ToInt64(value);
        }
        len = Marshal.SizeOf(typeof(Int64));
        ptrHDI = CheckBufferLength(parm, len, len);
        *((Int64*)ptrHDI) = lVal;
        break;
      case HanaDbType.Blob:
      case HanaDbType.RealVector:
      case HanaDbType.VarBinary:
        // Converting float[] type to byte[] which is required for the RealVector type (4.0.98)
        if ((parm.HanaDbType == HanaDbType.RealVector) && (parm.Value is Single[]))
        {
          Single[] copyVal = (parm.Value as Single[]);
          // Vector layout: a 4-byte element count followed by 4 bytes per float, both in
          // BitConverter's machine byte order. Example: 3 floats give 4 + 12 = 16 bytes.
          byte[] byteVal = new byte[(copyVal.Length * 4) + 4];
          byte[] temp = BitConverter.GetBytes(copyVal.Length);
          temp.CopyTo(byteVal, 0);
          for (int n = 0; n < copyVal.Length; n++)
          {
            temp = BitConverter.GetBytes(copyVal[n]);
            temp.CopyTo(byteVal, (n + 1) * 4);
          }
          value = byteVal;
        }

        // Binary columns accept only byte[], or float[] for RealVector. Anything else throws.
        if (!(value is byte[]))
        {
          Exception binaryEx = new InvalidOperationException(HanaRes.GetString(10989));
          HanaTrace.Exception(binaryEx);
          throw binaryEx;
        }
        byte[] vals2 = (byte[])value;

        // Size and Offset here count bytes.
        GetStartIndexAndLength(size, offset, vals2.Length, out startIndex, out len);

        if (len > 0)
        {
          ptrHDI = CheckBufferLength(parm, len, len);
          System.Runtime.InteropServices.Marshal.Copy(vals2, startIndex, ptrHDI, len);
        }
        else
        {
          parm.SetHanaDataItemLength(0);
        }
        break;

      default:
        Exception e = new InvalidOperationException(HanaRes.GetString(10989));
        HanaTrace.Exception(e);
        throw e;
    }
    // The converted item is cached, so the next call returns it directly at the top of this
    // method.
    parm.CacheHanaDataItem();
    return parm.GetHanaDataItem();
  }
  /*
   * Convert from point of a value to .Net Type; the storage of value,
   * which isn't from database, should be memory.
   */
  unsafe public static object HanaToDotNet(HanaDataItem valIn, DotNetType dotNetType)
  {
    // IsNull == 1 means SQL NULL and yields DBNull regardless of the requested type.
    if (valIn.IsNull == 1)
    {
      return System.DBNull.Value;
    }

    // Each case converts only when the native C type matches. A mismatch breaks out of the switch
    // to the InvalidCastException at the end.
    switch (dotNetType)
    {
      case DotNetType.Int32:
        if ((int)HANA_C_TYPE.HANAT_INT32 == valIn.HanaDataType)
        {
          return *((int*)valIn.Value);
        }
        break;

      case DotNetType.String:
        if (IsString(valIn.HanaDataType))
        {
          return HanaUtility.GetStringFromUtf8(valIn);
        }
        break;

      case DotNetType.Decimal:
        #region DECIMAL Type output.
        if (IsDecimal(valIn.HanaDataType))
        {
          HanaInternalDecimal* v = (HanaInternalDecimal*)valIn.Value;
          Boolean sign = (((*v).Sign == (byte)1) ? true : false);
          decimal iVal = new decimal((int)((*v).Lo), (int)((*v).Mid), (int)((*v).Hi), sign, (*v).Scale);
          HanaDecimal hVal = new HanaDecimal(iVal);
          return hVal;
        }
        else if (valIn.HanaDataType == (int)HANA_C_TYPE.HANAT_STRING ||
            valIn.HanaDataType == (int)HANA_C_TYPE.HANAT_BINARY) // Output C_TYPE: varchar, nvarchar for decimal
        {
          string hStr = HanaUtility.GetStringFromUtf8(valIn);
          HanaDecimal hVal = new HanaDecimal(hStr);
          return hVal;
        }
        #endregion // DECIMAL Type
        break;

      case DotNetType.DateTime:
        #region DateTime Type
        if ((int)HANA_C_TYPE.HANAT_DATE == valIn.HanaDataType)
        {
          HanaDate* d = (HanaDate*)valIn.Value;
          return new DateTime((int)((*d).Year), (int)((*d).Month), (int)((*d).Day));
        }
        else if ((int)HANA_C_TYPE.HANAT_TIME == valIn.HanaDataType)
        {
          HanaTime* t = (HanaTime*)valIn.Value;
          // A TIME value has no date, so today's local date is attached; the same row read on
          // different days gives different DateTime values.
          DateTime temp = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, (int)((*t).Hour),
            (int)((*t).Minute), (int)((*t).Second));
          return CaculateDateTime(temp, (*t).Microsecond);
        }
        else if (IsTimeStamp(valIn.HanaDataType))
        {
          HanaDateTime* tS = (HanaDateTime*)valIn.Value;
          DateTime temp = new DateTime((int)((*tS).Year), (int)((*tS).Month), (int)((*tS).Day),
            (int)((*tS).Hour), (int)((*tS).Minute), (int)((*tS).Second));
          return CaculateDateTime(temp, (*tS).Microsecond);
        }
        #endregion  // DateTime Type
        break;

      case DotNetType.DateTimeOffset:
        #region DateTime Type
        if (IsString(valIn.HanaDataType))
        {
          // The buffer is read as a null-terminated UTF-16 string and must follow the format
          // GetDateTimeOffset expects.
          return GetDateTimeOffset(new string((char*)valIn.Value));
        }
        #endregion  // DateTime Type
        break;
      case DotNetType.Double:
        #region DOUBLE Type
        if ((int)HANA_C_TYPE.HANAT_DOUBLE == valIn.HanaDataType)
        {
          Double lfVal = *((Double*)valIn.Value);
          return lfVal;
        }
        #endregion // DOUBLE Type
        break;

      case DotNetType.Single:
        #region Float Type
        if ((int)HANA_C_TYPE.HANAT_FLOAT == valIn.HanaDataType)
        {
          float fVal = *((float*)valIn.Value);
          return fVal;
        }
        #endregion // Float Type
        break;

      case DotNetType.TimeSpan:
        #region TimeSpan Type
        if ((int)HANA_C_TYPE.HANAT_TIME == valIn.HanaDataType)
        {
          HanaTime* t = (HanaTime*)valIn.Value;
          // Only hours, minutes and seconds are used; for a timestamp the date part is dropped.
          TimeSpan temp = new TimeSpan(0, (int)((*t).Hour), (int)((*t).Minute), (int)((*t).Second));
          return CaculateTimeSpan(temp, (*t).Microsecond);
        }
        else if (IsTimeStamp(valIn.HanaDataType))
        {
          HanaDateTime* tS = (HanaDateTime*)valIn.Value;
          TimeSpan temp = new TimeSpan(0, (int)((*tS).Hour), (int)((*tS).Minute), (int)((*tS).Second));
          return CaculateTimeSpan(temp, (*tS).Microsecond);
        }
        #endregion  // TimeSpan Type
        break;

      case DotNetType.Boolean:
        #region BOOL Type
        if ((int)HANA_C_TYPE.HANAT_BOOLEAN == valIn.HanaDataType)
        {
          // Any non-zero byte reads as true.
          return ((*((byte*)valIn.Value)) != 0 ? true : false);
        }
        #endregion // BOOL Type
        break;

      case DotNetType.Byte:
        #region byte Type
        if ((int)HANA_C_TYPE.HANAT_TINYINT == valIn.HanaDataType)
        {
          return (*((byte*)valIn.Value));
        }
        #endregion // byte Type
        break;
      case DotNetType.Int16:
        #region Int16 Type
        if ((int)HANA_C_TYPE.HANAT_INT16 == valIn.HanaDataType)
        {
          return (*((Int16*)valIn.Value));
        }
        #endregion // Int16 Type
        break;

      case DotNetType.Int64:
        #region Int64 Type
        if ((int)HANA_C_TYPE.HANAT_INT64 == valIn.HanaDataType)
        {
          return (*((Int64*)valIn.Value));
        }
        #endregion // Int64 Type
        break;

      case DotNetType.Bytes:
        #region VARBINARY output
        if (IsBinary(valIn.HanaDataType))
        {
          byte[] result = new byte[valIn.Length];
          if (valIn.Length > 0)
          {
            System.Runtime.InteropServices.Marshal.Copy(valIn.Value, result, 0, valIn.Length);
          }
          return result;
        }
        #endregion  // VARBINARY output
        break;

      case DotNetType.Char:
        #region Char output
        if (IsString(valIn.HanaDataType))
        {
          if (valIn.Length > 0)
          {
            // Returns the first UTF-16 unit in the buffer. An empty value falls through to the
            // cast error.
            return (Char)(*((UInt16*)valIn.Value));
          }
        }
        #endregion  // Char output
        break;

      case DotNetType.Chars:
        #region Chars output
        if (IsString(valIn.HanaDataType))
        {
          String sVal = new String((char*)valIn.Value);
          return sVal.ToCharArray();
        }
        #endregion  // Chars output
        break;

      case DotNetType.Guid:
        #region Guid output
        if (IsString(valIn.HanaDataType))
        {
          String sVal = new String((char*)valIn.Value);
          return new Guid(sVal);
        }
        #endregion  // GUID output
        break;
    }

    Exception e = new InvalidCastException(HanaRes.GetString(11002));
    HanaTrace.Exception(e);
    throw e;
  }

  /// <summary>
  /// This overload applies Size and Offset slicing to strings, character arrays and byte arrays.
  /// All other types are passed to the overload above.
  /// </summary>
  unsafe public static object HanaToDotNet(HanaDataItem valIn, DotNetType dotNetType,
    int size, int offset)
  {
    if (valIn.IsNull == 1)
    {
      return System.DBNull.Value;
    }

    if (dotNetType == DotNetType.String)
    {
      return HanaToString(valIn, dotNetType, size, offset);
    }
    else if (dotNetType == DotNetType.Chars)
    {
      string temp = HanaToString(valIn, dotNetType, size, offset);
      return (temp == null) ? null : temp.ToCharArray();
    }
    else if (dotNetType == DotNetType.Bytes)
    {
      if (IsBinary(valIn.HanaDataType))
      {
        byte[] result = new byte[valIn.Length];
        if (valIn.Length == 0)
        {
          return result;
        }
        else
        {
          System.Runtime.InteropServices.Marshal.Copy(valIn.Value, result, 0, valIn.Length);

          // The full copy is sliced only when a positive offset or a Size smaller than the data
          // asks for part of it.
          if (offset > 0 || (size > 0 && size < valIn.Length))
          {
            int startIndex, subLength;

            GetStartIndexAndLength(size, offset, valIn.Length, out startIndex, out subLength);

            byte[] hValArray = new byte[subLength];
            System.Array.Copy(result, startIndex, hValArray, 0, subLength);
            return hValArray;
          }
          else
          {
            return result;
          }
        }
      }
    }
    else
    {
      return HanaToDotNet(valIn, dotNetType);
    }

    Exception e = new InvalidCastException(HanaRes.GetString(11002));
    HanaTrace.Exception(e);
    throw e;
  }

  /// <summary>
  /// Size and Offset are counted in characters of the decoded string. A null decoded string is
  /// returned as null.
  /// </summary>
  private static String HanaToString(HanaDataItem valIn, DotNetType dotNetType, int size, int offset)
  {
    if (IsString(valIn.HanaDataType))
    {
      int startIndex, subLength;
      String stringValue = HanaUtility.GetStringFromUtf8(valIn);

      if (stringValue == null)
      {
        return null;
      }
      else if (offset > 0 || (size > 0 && size < stringValue.Length))
      {
        GetStartIndexAndLength(size, offset, stringValue.Length, out startIndex, out subLength);

        return stringValue.Substring(startIndex, subLength);
      }
      else
      {
        return stringValue;
      }
    }

    Exception e = new InvalidCastException(HanaRes.GetString(11002));
    HanaTrace.Exception(e);
    throw e;
  }

  /// <summary>
  /// Clamps a window to the data. Examples with arrayLength 10: offset 3 and size 5 give (3, 5);
  /// offset 3 and size 20 give (3, 7); size 0 or less takes the rest, (3, 7); offset 12 gives
  /// length 0. A negative offset counts as 0.
  /// </summary>
  private static void GetStartIndexAndLength(int size, int offset, int arrayLength, out int startIndex, out int length)
  {
    startIndex = (offset <= 0) ? 0 : offset;

    if (startIndex > (arrayLength - 1))
    {
      length = 0;
    }
    else
    {
      if (size <= 0)
      {
        length = arrayLength - startIndex;
      }
      else
      {
        length = ((startIndex + size) <= arrayLength) ? size : (arrayLength - startIndex);
      }
    }
  }

  /// <summary>
  /// These checks compare native C type codes, not HanaDbType values. VarChar and Text are not
  /// listed here.
  /// </summary>
  public static bool IsString(int hanaType)
  {
    if (hanaType == (int)HANA_C_TYPE.HANAT_ALPHANUM ||
        hanaType == (int)HANA_C_TYPE.HANAT_CLOB ||
        hanaType == (int)HANA_C_TYPE.HANAT_NCLOB ||
        hanaType == (int)HANA_C_TYPE.HANAT_NVARCHAR ||
        hanaType == (int)HANA_C_TYPE.HANAT_SHORTTEXT ||
        hanaType == (int)HANA_C_TYPE.HANAT_STRING ||
        hanaType == (int)HANA_C_TYPE.HANAT_STRING_UTF8)
    {
      return true;
    }
    else
    {
      return false;
    }
  }

  /// <summary>
  /// The name overloads throw through GetHanaDbType when the name is unknown. They cast a
  /// HanaDbType to int and compare it with C type codes, so they depend on those numbering schemes
  /// matching.
  /// </summary>
  public static bool IsString(string dataType)
  {
    return IsString((int)GetHanaDbType(dataType));
  }

  public static bool IsDecimal(int hanaType)
  {
    if (hanaType == (int)HANA_C_TYPE.HANAT_DECIMAL ||
        hanaType == (int)HANA_C_TYPE.HANAT_SMALLDECIMAL)
    {
      return true;
    }
    else
    {
      return false;
    }
  }

  public static bool IsDecimal(string dataType)
  {
    return IsDecimal((int)GetHanaDbType(dataType));
  }

  public static bool IsNumber(int hanaType)
  {
    if (hanaType == (int)(HANA_C_TYPE.HANAT_DECIMAL) ||
        hanaType == (int)(HANA_C_TYPE.HANAT_SMALLDECIMAL) ||
        hanaType == (int)(HANA_C_TYPE.HANAT_INT64) ||
        hanaType == (int)(HANA_C_TYPE.HANAT_INT32) ||
        hanaType == (int)(HANA_C_TYPE.HANAT_INT16) ||
        hanaType == (int)(HANA_C_TYPE.HANAT_TINYINT) ||
        hanaType == (int)(HANA_C_TYPE.HANAT_DOUBLE) ||
        hanaType == (int)(HANA_C_TYPE.HANAT_FLOAT))
    {
      return true;
    }
    else
    {
      return false;
    }
  }

  public static bool IsNumber(string dataType)
  {
    return IsNumber((int)GetHanaDbType(dataType));
  }

  public static bool IsTimeStamp(int hanaType)
  {
    if (hanaType == (int)HANA_C_TYPE.HANAT_SECONDDATE ||
      hanaType == (int)HANA_C_TYPE.HANAT_TIMESTAMP)
    {
      return true;
    }
    else
    {
      return false;
    }
  }

  public static bool IsTimeStamp(string dataType)
  {
    return IsTimeStamp((int)GetHanaDbType(dataType));
  }

  /// <summary>
  /// Matches the names directly after lower-casing, without the type tables, and does not strip
  /// spaces.
  /// </summary>
  public static bool IsDateOrTime(string dataType)
  {
    dataType = dataType.ToLower();
    if (dataType.Equals("date")
      || dataType.Equals("time")
      || dataType.Equals("seconddate")
      || dataType.Equals("timestamp"))
    {
      return true;
    }
    else
      return false;
  }

  public static bool IsBinary(int hanaType)
  {
    if (hanaType == (int)HANA_C_TYPE.HANAT_REALVECTOR ||
      hanaType == (int)HANA_C_TYPE.HANAT_BLOB ||
      hanaType == (int)HANA_C_TYPE.HANAT_VARBINARY)
    {
      return true;
    }
    else
    {
      return false;
    }
  }

  public static bool IsBinary(string dataType)
  {
    return IsBinary((int)GetHanaDbType(dataType));
  }

  /// <summary>
  /// Large-object check. Text is compared through its HanaDbType value, unlike the C type codes
  /// beside it.
  /// </summary>
  public static bool IsLong(int hanaType)
  {
    if (hanaType == (int)HANA_C_TYPE.HANAT_BLOB ||
        hanaType == (int)HANA_C_TYPE.HANAT_CLOB ||
        hanaType == (int)HANA_C_TYPE.HANAT_NCLOB ||
        hanaType == (int)HanaDbType.Text)
    {
      return true;
    }
    else
    {
      return false;
    }
  }

  public static bool IsLong(HanaDbType hanaType)
  {
    return IsLong((int)hanaType);
  }

  public static bool IsLong(string dataType)
  {
    return IsLong((int)GetHanaDbType(dataType));
  }

  /// <summary>
  /// Reverses the first 4-byte group and each of the next two 2-byte groups in place, switching
  /// between Guid.ToByteArray's little-endian field order and big-endian order. The array needs at
  /// least 8 bytes.
  /// </summary>
  private static void UuidSwapBytes(byte[] bytes)
  {
    byte by;

    by = bytes[0]; bytes[0] = bytes[3]; bytes[3] = by;
    by = bytes[1]; bytes[1] = bytes[2]; bytes[2] = by;

    by = bytes[4]; bytes[4] = bytes[5]; bytes[5] = by;
    by = bytes[6]; bytes[6] = bytes[7]; bytes[7] = by;
  }
}
}
