/*
 * Produces the method-call fragment that scaffolded DbContext code uses to select the HANA
 * provider. The UseHana overload is resolved once by reflection. GenerateUseProvider always passes
 * the connection string. When provider options exist, it wraps them in a lambda whose parameter is
 * "x", so they are emitted inside the options callback.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;
using Microsoft.EntityFrameworkCore.Scaffolding;
using System;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Sap.EntityFrameworkCore.Hana.Scaffolding.Internal
{
    /// <summary>
    /// Implements the provider-specific code generator support for the HANA provider.
    /// </summary>
    public class HanaCodeGenerator : ProviderCodeGenerator
    {
        /// <summary>
        /// Initializes a new instance of <see cref="HanaCodeGenerator" />.
        /// </summary>
        /// <param name="dependencies">The dependencies.</param>
        public HanaCodeGenerator(
        ProviderCodeGeneratorDependencies dependencies)
        : base(dependencies)
        {
        }

        /// <summary>
        /// The three parameter types select the UseHana overload that takes an options callback.
        /// GenerateUseProvider uses this one MethodInfo even when it emits only the connection
        /// string.
        /// </summary>
        private static readonly MethodInfo UseHanaMethodInfo = typeof(HanaDbContextOptionsBuilderExtensions).GetRuntimeMethod(
                nameof(HanaDbContextOptionsBuilderExtensions.UseHana),
                new[] { typeof(DbContextOptionsBuilder), typeof(string), typeof(Action<Sap.EntityFrameworkCore.Hana.Infrastructure.HanaDbContextOptionsBuilder>) }!)!;

        /// <inheritdoc />
        public override MethodCallCodeFragment GenerateUseProvider(
            string connectionString,
            MethodCallCodeFragment? providerOptions) =>
            new MethodCallCodeFragment(
                UseHanaMethodInfo,
                providerOptions == null
                    ? new object[] { connectionString }
                    : new object[] { connectionString, new NestedClosureCodeFragment("x", providerOptions) });
    }
}
