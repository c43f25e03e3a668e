using System.Data.Common;
using Microsoft.EntityFrameworkCore.Storage;
using Sap.Data.Hana;

namespace Sap.EntityFrameworkCore.Hana.Storage.Internal;

/// <summary>
///     The context's connection, a HanaConnection of the ADO.NET provider.
/// </summary>
public class HanaRelationalConnection(RelationalConnectionDependencies dependencies) : RelationalConnection(dependencies)
{
    protected override DbConnection CreateDbConnection()
        => new HanaConnection(GetValidatedConnectionString());
}
