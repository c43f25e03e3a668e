using Microsoft.EntityFrameworkCore.Update;

namespace Sap.EntityFrameworkCore.Hana.Update.Internal;

/// <summary>
///     One statement a batch: the generated values of each are read back through its own markers.
/// </summary>
public class HanaModificationCommandBatchFactory(ModificationCommandBatchFactoryDependencies dependencies)
    : IModificationCommandBatchFactory
{
    public virtual ModificationCommandBatch Create()
        => new SingularModificationCommandBatch(dependencies);
}
