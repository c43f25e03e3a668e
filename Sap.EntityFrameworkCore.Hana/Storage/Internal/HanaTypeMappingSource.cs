/*
 * A lookup tries the store type name first, then strings, then the CLR type table, and otherwise
 * falls back to the base source. The two static tables share mapping instances, so a column name
 * and its CLR type resolve to the same object.
 */
using System.Data;
using System.Text.Json;
using Microsoft.EntityFrameworkCore.Storage;

namespace Sap.EntityFrameworkCore.Hana.Storage.Internal;

/// <summary>
///     Maps .NET types to the server's column types and back.
/// </summary>
public class HanaTypeMappingSource(
    TypeMappingSourceDependencies dependencies,
    RelationalTypeMappingSourceDependencies relationalDependencies)
    : RelationalTypeMappingSource(dependencies, relationalDependencies)
{
    /// <summary>
    /// These are the defaults when only a CLR type is known: decimal gets precision 18 and scale 2,
    /// and byte arrays get VARBINARY(5000).
    /// </summary>
    private static readonly Dictionary<Type, RelationalTypeMapping> s_clrTypeMappings = new()
    {
        { typeof(int), new IntTypeMapping("INTEGER") },
        { typeof(long), new LongTypeMapping("BIGINT") },
        { typeof(short), new ShortTypeMapping("SMALLINT") },
        { typeof(byte), new ByteTypeMapping("TINYINT") },
        { typeof(bool), new BoolTypeMapping("BOOLEAN") },
        { typeof(decimal), new DecimalTypeMapping("DECIMAL(18,2)", DbType.Decimal, 18, 2) },
        { typeof(double), new DoubleTypeMapping("DOUBLE") },
        { typeof(float), new FloatTypeMapping("REAL") },
        { typeof(DateTime), new DateTimeTypeMapping("TIMESTAMP") },
        { typeof(DateOnly), new DateOnlyTypeMapping("DATE") },
        { typeof(TimeSpan), new TimeSpanTypeMapping("TIME") },
        { typeof(byte[]), new ByteArrayTypeMapping("VARBINARY(5000)") },
        { typeof(JsonElement), new HanaJsonTypeMapping("NCLOB") },
    };

    /// <summary>
    /// Keys match case-insensitively, so INT and integer both resolve to the INTEGER mapping.
    /// Entries such as DECIMAL or VARBINARY carry no facets; the lookup adds the full name and
    /// size.
    /// </summary>
    private static readonly Dictionary<string, RelationalTypeMapping> s_storeTypeMappings = new(StringComparer.OrdinalIgnoreCase)
    {
        { "INTEGER", s_clrTypeMappings[typeof(int)] },
        { "INT", s_clrTypeMappings[typeof(int)] },
        { "BIGINT", s_clrTypeMappings[typeof(long)] },
        { "SMALLINT", s_clrTypeMappings[typeof(short)] },
        { "TINYINT", s_clrTypeMappings[typeof(byte)] },
        { "BOOLEAN", s_clrTypeMappings[typeof(bool)] },
        { "DECIMAL", new DecimalTypeMapping("DECIMAL") },
        { "SMALLDECIMAL", new DecimalTypeMapping("SMALLDECIMAL") },
        { "DOUBLE", s_clrTypeMappings[typeof(double)] },
        { "REAL", s_clrTypeMappings[typeof(float)] },
        { "TIMESTAMP", s_clrTypeMappings[typeof(DateTime)] },
        { "SECONDDATE", new DateTimeTypeMapping("SECONDDATE") },
        { "DATE", s_clrTypeMappings[typeof(DateOnly)] },
        { "TIME", s_clrTypeMappings[typeof(TimeSpan)] },
        { "VARBINARY", new ByteArrayTypeMapping("VARBINARY") },
        { "BLOB", new ByteArrayTypeMapping("BLOB") },
        { "NVARCHAR", new StringTypeMapping("NVARCHAR", DbType.String, unicode: true) },
        { "VARCHAR", new StringTypeMapping("VARCHAR", DbType.AnsiString) },
        { "ALPHANUM", new StringTypeMapping("ALPHANUM", DbType.AnsiString) },
        { "SHORTTEXT", new StringTypeMapping("SHORTTEXT", DbType.String, unicode: true) },
        { "NCLOB", new StringTypeMapping("NCLOB", DbType.String, unicode: true) },
        { "CLOB", new StringTypeMapping("CLOB", DbType.AnsiString) },
        { "TEXT", new StringTypeMapping("TEXT", DbType.String, unicode: true) },
    };

    protected override RelationalTypeMapping? FindMapping(in RelationalTypeMappingInfo mappingInfo)
    {
        var clrType = mappingInfo.ClrType;
        // A store name wins only when the CLR type is absent or matches. A string property on an
        // INTEGER column skips this branch and becomes NVARCHAR below.
        if (mappingInfo.StoreTypeNameBase != null
            && s_storeTypeMappings.TryGetValue(mappingInfo.StoreTypeNameBase, out var byName)
            && (clrType == null || byName.ClrType == clrType))
        {
            // Example: NVARCHAR(100) has base NVARCHAR, so the stored mapping is copied with the
            // full name and the requested size. Plain INTEGER equals the stored name and is
            // returned as is.
            return mappingInfo.StoreTypeName == byName.StoreType
                ? byName
                : byName.WithStoreTypeAndSize(mappingInfo.StoreTypeName!, mappingInfo.Size);
        }

        if (clrType == typeof(string))
        {
            // With no size, a string becomes NVARCHAR(5000); a size of 200 gives NVARCHAR(200).
            var size = mappingInfo.Size ?? 5000;
            return new StringTypeMapping($"NVARCHAR({size})", DbType.String, unicode: true, size);
        }

        // Types found in neither table, such as Guid, go to the base lookup.
        return clrType != null && s_clrTypeMappings.TryGetValue(clrType, out var byType)
            ? byType
            : base.FindMapping(mappingInfo);
    }
}
