/*
 * Geometry values go to and from extended WKB bytes through a converter built from HanaGeoReader
 * and HanaGeoWriter. They are read from the data reader as byte arrays and written into SQL
 * literals as ST_GeomFromText calls over their WKT and SRID.
 */
using System.Data.Common;
using System.Reflection;
using Microsoft.EntityFrameworkCore.Storage;
using NetTopologySuite;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO;
using Sap.EntityFrameworkCore.Hana.Storage.ValueConversion.Internal;

namespace Sap.EntityFrameworkCore.Hana.Storage.Internal;

/// <summary>
///     Maps a geometry type to a spatial column, whose values travel as binary.
/// </summary>
public class HanaGeometryTypeMapping<TGeometry> : RelationalGeometryTypeMapping<TGeometry, byte[]>
    where TGeometry : Geometry
{
    /// <summary>
    /// GetFieldValue&lt;byte[]&gt; is closed once and returned for every column, so the converter
    /// always receives raw bytes.
    /// </summary>
    private static readonly MethodInfo s_getBytes = typeof(DbDataReader).GetMethod(nameof(DbDataReader.GetFieldValue))!
        .MakeGenericMethod(typeof(byte[]));

    public HanaGeometryTypeMapping(NtsGeometryServices geometryServices, string storeType)
        : base(new HanaGeometryValueConverter<TGeometry>(new HanaGeoReader(geometryServices), new HanaGeoWriter()), storeType)
    {
    }

    protected HanaGeometryTypeMapping(RelationalTypeMappingParameters parameters)
        : base(parameters, null)
    {
    }

    protected override RelationalTypeMapping Clone(RelationalTypeMappingParameters parameters)
        => new HanaGeometryTypeMapping<TGeometry>(parameters);

    public override MethodInfo GetDataReaderMethod()
        => s_getBytes;

    /// <summary>
    /// Example: a point at (1 2) with SRID 4326 becomes ST_GeomFromText('POINT (1 2)', 4326).
    /// </summary>
    protected override string GenerateNonNullSqlLiteral(object value)
        => $"ST_GeomFromText('{((Geometry)value).AsText()}', {((Geometry)value).SRID})";

    protected override Type WktReaderType
        => typeof(WKTReader);

    protected override string AsText(object value)
        => ((Geometry)value).AsText();

    protected override int GetSrid(object value)
        => ((Geometry)value).SRID;
}
