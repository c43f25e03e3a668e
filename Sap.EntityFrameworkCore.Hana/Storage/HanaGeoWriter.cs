using NetTopologySuite.Geometries;
using NetTopologySuite.IO;

namespace Sap.EntityFrameworkCore.Hana.Storage;

/// <summary>
///     Writes a geometry in the binary form in which the column keeps it: well-known binary with
///     its SRID (extended WKB).
/// </summary>
public class HanaGeoWriter
{
    private readonly WKBWriter _writer = new(ByteOrder.LittleEndian, handleSRID: true);

    public byte[] Write(Geometry geometry)
        => _writer.Write(geometry);
}
