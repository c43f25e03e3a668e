/*
 * JsonElement values map to a character column with DbType.String. Clone rebuilds this same type
 * from the parameters, so changed facets keep the JSON mapping.
 */
using System.Data;
using System.Text.Json;
using Microsoft.EntityFrameworkCore.Storage;

namespace Sap.EntityFrameworkCore.Hana.Storage.Internal;

/// <summary>
///     The mapping of JSON documents, kept in character columns.
/// </summary>
public class HanaJsonTypeMapping : JsonTypeMapping
{
    public HanaJsonTypeMapping(string storeType)
        : base(storeType, typeof(JsonElement), System.Data.DbType.String)
    {
    }

    protected HanaJsonTypeMapping(RelationalTypeMappingParameters parameters)
        : base(parameters)
    {
    }

    protected override RelationalTypeMapping Clone(RelationalTypeMappingParameters parameters)
        => new HanaJsonTypeMapping(parameters);
}
