using Microsoft.EntityFrameworkCore.Diagnostics;

namespace Sap.EntityFrameworkCore.Hana.Diagnostics.Internal;

/// <summary>
///     The provider's logging definitions; it adds none to the relational ones.
/// </summary>
public class HanaLoggingDefinitions : RelationalLoggingDefinitions;
