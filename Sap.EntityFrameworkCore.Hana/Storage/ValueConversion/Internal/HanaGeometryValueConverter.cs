/*
 * Converts NetTopologySuite geometries to byte arrays with the given writer and back with the
 * given reader. Values read back are cast to TGeometry, which throws when the stored shape is
 * another geometry type.
 */
#nullable disable

using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO;

namespace Sap.EntityFrameworkCore.Hana.Storage.ValueConversion.Internal;

public class HanaGeometryValueConverter<TGeometry> : ValueConverter<TGeometry, byte[]>
    where TGeometry : Geometry
{
    public HanaGeometryValueConverter(HanaGeoReader reader, HanaGeoWriter writer)
        : base(
            g => writer.Write(g),
            b => (TGeometry)reader.Read(b))
    {
    }
}
