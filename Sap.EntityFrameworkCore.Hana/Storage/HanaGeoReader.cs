using NetTopologySuite;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO;

namespace Sap.EntityFrameworkCore.Hana.Storage;

/// <summary>
///     Reads a geometry from the binary form in which the column keeps it: well-known binary with
///     its SRID (extended WKB).
/// </summary>
public class HanaGeoReader(NtsGeometryServices services)
{
    private readonly WKBReader _reader = new(services);

    public Geometry Read(byte[] bytes)
        => _reader.Read(bytes);
}
