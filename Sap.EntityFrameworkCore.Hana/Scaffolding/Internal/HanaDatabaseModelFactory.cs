/*
 * Builds EF Core's scaffolding model of a database from the connection's GetSchema collections.
 * Tables that pass the table and schema filters get their columns with store types, then a primary
 * key, unique constraints and indexes grouped from the IndexColumns rows. Foreign keys are read in
 * a second pass over the finished table list, so a key that refers to a table read later still
 * finds it. Columns are looked up by name with Single, so a name that matches no read column, or
 * several, throws.
 */
using System.Data;
using System.Data.Common;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Scaffolding;
using Microsoft.EntityFrameworkCore.Scaffolding.Metadata;
using Sap.Data.Hana;

namespace Sap.EntityFrameworkCore.Hana.Scaffolding.Internal;

/// <summary>
///     Reads the tables of a database, their columns with store type and nullability, their
///     primary keys, unique constraints, indexes and foreign keys, through the metadata
///     collections of HanaConnection.GetSchema.
/// </summary>
public class HanaDatabaseModelFactory : DatabaseModelFactory
{
    /// <summary>
    /// Types whose declared length is kept in the store type; other types get no length even when
    /// the metadata gives one.
    /// </summary>
    private static readonly HashSet<string> s_sizedTypes = new(StringComparer.OrdinalIgnoreCase)
        { "NVARCHAR", "VARCHAR", "VARBINARY", "ALPHANUM", "SHORTTEXT" };

    /// <summary>
    /// The connection is disposed once the model is built or reading fails.
    /// </summary>
    public override DatabaseModel Create(string connectionString, DatabaseModelFactoryOptions options)
    {
        using var connection = new HanaConnection(connectionString);
        return Create(connection, options);
    }

    public override DatabaseModel Create(DbConnection connection, DatabaseModelFactoryOptions options)
    {
        // Only a connection opened here is closed at the end; one the caller opened stays open.
        var opened = connection.State != ConnectionState.Open;
        if (opened)
        {
            connection.Open();
        }

        try
        {
            var model = new DatabaseModel { DatabaseName = connection.Database };
            foreach (DataRow row in connection.GetSchema("Tables").Rows)
            {
                var schema = (string)row["TABLE_SCHEMA"];
                var name = (string)row["TABLE_NAME"];
                // A table is skipped when a table filter is given and matches neither its bare
                // name nor schema.name, or when a schema filter is given and does not include its
                // schema. For example, the filter SALES.ORDERS keeps ORDERS in SALES and drops
                // ORDERS in HR.
                if ((options.Tables.Any() && !options.Tables.Contains(name) && !options.Tables.Contains(schema + "." + name))
                    || (options.Schemas.Any() && !options.Schemas.Contains(schema)))
                {
                    continue;
                }

                var table = new DatabaseTable { Database = model, Schema = schema, Name = name };
                // Columns are read per table, restricted by schema and table name.
                foreach (DataRow column in connection.GetSchema("Columns", [schema, name]).Rows)
                {
                    table.Columns.Add(new DatabaseColumn
                    {
                        Table = table,
                        Name = (string)column["COLUMN_NAME"],
                        StoreType = StoreType(column),
                        IsNullable = "TRUE".Equals(column["IS_NULLABLE"] as string, StringComparison.OrdinalIgnoreCase),
                    });
                }

                // Sorting by POSITION keeps key and index columns in their declared order; Convert
                // accepts whatever numeric type the metadata uses.
                var indexColumns = connection.GetSchema("IndexColumns", [schema, name]).Rows.Cast<DataRow>()
                    .OrderBy(c => Convert.ToInt32(c["POSITION"]))
                    .ToList();
                var keyColumns = indexColumns
                    .Where(c => "PRIMARY KEY".Equals(c["CONSTRAINT"] as string, StringComparison.Ordinal))
                    .ToList();
                if (keyColumns.Count > 0)
                {
                    table.PrimaryKey = new DatabasePrimaryKey { Table = table, Name = (string)keyColumns[0]["INDEX_NAME"] };
                    foreach (var key in keyColumns)
                    {
                        // Single throws unless exactly one read column has the key column's name.
                        table.PrimaryKey.Columns.Add(table.Columns.Single(c => c.Name == (string)key["COLUMN_NAME"]));
                    }
                }

                // The other indexes: those whose constraint is UNIQUE are unique constraints.
                foreach (var index in indexColumns.Except(keyColumns).GroupBy(c => (string)c["INDEX_NAME"]))
                {
                    var columns = index.Select(i => table.Columns.Single(c => c.Name == (string)i["COLUMN_NAME"]));
                    // The first row decides for the whole index: a constraint text containing
                    // UNIQUE makes a unique constraint, and anything else, null included, makes a
                    // plain index.
                    if ((index.First()["CONSTRAINT"] as string)?.Contains("UNIQUE", StringComparison.Ordinal) == true)
                    {
                        var unique = new DatabaseUniqueConstraint { Table = table, Name = index.Key };
                        columns.ToList().ForEach(unique.Columns.Add);
                        table.UniqueConstraints.Add(unique);
                    }
                    else
                    {
                        var plain = new DatabaseIndex { Table = table, Name = index.Key };
                        columns.ToList().ForEach(plain.Columns.Add);
                        table.Indexes.Add(plain);
                    }
                }

                model.Tables.Add(table);
            }

            // Foreign keys, once every table they may refer to is in the model.
            foreach (var table in model.Tables)
            {
                foreach (var key in connection.GetSchema("ForeignKeys", [table.Schema, table.Name]).Rows.Cast<DataRow>()
                    .OrderBy(c => Convert.ToInt32(c["POSITION"]))
                    .GroupBy(c => (string)c["CONSTRAINT_NAME"]))
                {
                    // The referenced table is looked up in the model by schema and name, so a key
                    // that points outside the filtered tables gets null and is skipped.
                    var principal = model.Tables.SingleOrDefault(t => t.Schema == key.First()["REFERENCED_SCHEMA_NAME"] as string
                                                                      && t.Name == key.First()["REFERENCED_TABLE_NAME"] as string);
                    if (principal == null)
                    {
                        continue;
                    }

                    // Delete rules other than the four named, or a missing rule, become NoAction.
                    var foreignKey = new DatabaseForeignKey
                    {
                        Table = table,
                        Name = key.Key,
                        PrincipalTable = principal,
                        OnDelete = (key.First()["DELETE_RULE"] as string) switch
                        {
                            "CASCADE" => ReferentialAction.Cascade,
                            "SET NULL" => ReferentialAction.SetNull,
                            "SET DEFAULT" => ReferentialAction.SetDefault,
                            "RESTRICT" => ReferentialAction.Restrict,
                            _ => ReferentialAction.NoAction,
                        },
                    };
                    // Rows keep POSITION order within the group, pairing each column with its
                    // referenced column.
                    foreach (var column in key)
                    {
                        foreignKey.Columns.Add(table.Columns.Single(c => c.Name == (string)column["COLUMN_NAME"]));
                        foreignKey.PrincipalColumns.Add(principal.Columns.Single(c => c.Name == (string)column["REFERENCED_COLUMN_NAME"]));
                    }

                    table.ForeignKeys.Add(foreignKey);
                }
            }

            return model;
        }
        finally
        {
            if (opened)
            {
                connection.Close();
            }
        }
    }

    // The store type with its length, or precision and scale, as the column was declared.
    private static string StoreType(DataRow column)
    {
        var type = (string)column["DATA_TYPE"];
        // A precision makes a numeric type; for example, DECIMAL with precision 10 and no scale
        // gives DECIMAL(10,0).
        if (column["NUMERIC_PRECISION"] is not DBNull)
        {
            return $"{type}({column["NUMERIC_PRECISION"]},{(column["NUMERIC_SCALE"] is DBNull ? 0 : column["NUMERIC_SCALE"])})";
        }

        // Otherwise NVARCHAR with length 50 gives NVARCHAR(50), and a type outside the sized list,
        // or one without a length, stays bare.
        return s_sizedTypes.Contains(type) && column["CHARACTER_MAXIMUM_LENGTH"] is not DBNull
            ? $"{type}({column["CHARACTER_MAXIMUM_LENGTH"]})"
            : type;
    }
}
