using Microsoft.EntityFrameworkCore.Infrastructure;
using Sap.EntityFrameworkCore.Hana.Infrastructure.Internal;

namespace Sap.EntityFrameworkCore.Hana.Infrastructure;

/// <summary>
///     Configures the SAP HANA provider in UseHana.
/// </summary>
public class HanaDbContextOptionsBuilder(DbContextOptionsBuilder optionsBuilder)
    : RelationalDbContextOptionsBuilder<HanaDbContextOptionsBuilder, HanaOptionsExtension>(optionsBuilder);
