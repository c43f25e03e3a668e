/*
 * Answers for geometry CLR types, or, when no CLR type is given, for store types starting with
 * ST_. The result is a HanaGeometryTypeMapping closed over the requested geometry type.
 */
using Microsoft.EntityFrameworkCore.Storage;
using NetTopologySuite;
using NetTopologySuite.Geometries;

namespace Sap.EntityFrameworkCore.Hana.Storage.Internal;

/// <summary>
///     Maps the NetTopologySuite geometry types to ST_GEOMETRY columns.
/// </summary>
public class HanaNetTopologySuiteTypeMappingSourcePlugin(NtsGeometryServices geometryServices) : IRelationalTypeMappingSourcePlugin
{
    public virtual RelationalTypeMapping? FindMapping(in RelationalTypeMappingInfo mappingInfo)
    {
        var clrType = mappingInfo.ClrType;
        var storeTypeName = mappingInfo.StoreTypeName;
        if (clrType != null && !typeof(Geometry).IsAssignableFrom(clrType))
        {
            return null;
        }
        if (clrType == null && (storeTypeName == null || !storeTypeName.StartsWith("ST_", StringComparison.OrdinalIgnoreCase)))
        {
            return null;
        }

        // Example: with no CLR type and store type st_point, this gives
        // HanaGeometryTypeMapping<Geometry> over st_point; a Point with no store type gets
        // ST_GEOMETRY.
        return (RelationalTypeMapping)Activator.CreateInstance(
            typeof(HanaGeometryTypeMapping<>).MakeGenericType(clrType ?? typeof(Geometry)),
            geometryServices,
            storeTypeName ?? "ST_GEOMETRY")!;
    }
}
