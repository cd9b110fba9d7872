// Stand-in for nopCommerce's Nop.Data installation: database creation, stand-in tables and FluentMigrator migrations.
using System.Reflection;
using FluentMigrator;
using FluentMigrator.Expressions;
using FluentMigrator.Runner;
using FluentMigrator.Runner.Conventions;
using Microsoft.Extensions.DependencyInjection;
using MySqlConnector;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Shipping;
using Nop.Data.Extensions;
using Nop.Data.Mapping;
using Nop.Data.Migrations;

namespace Nop.Data;

public static class DataSettingsManager
{
    private static volatile bool _installed;

    public static bool IsDatabaseInstalled() => _installed;

    public static void SetDatabaseInstalled(bool installed = true) => _installed = installed;
}

public static class NopDataSetup
{
    /// <summary>Creates the database named in the connection string if it is missing.</summary>
    public static void EnsureDatabaseExists(string connectionString)
    {
        var builder = new MySqlConnectionStringBuilder(connectionString);
        var database = builder.Database;
        builder.Database = string.Empty;

        using var connection = new MySqlConnection(builder.ConnectionString);
        connection.Open();
        using var command = connection.CreateCommand();
        command.CommandText = $"CREATE DATABASE IF NOT EXISTS `{database.Replace("`", "``")}` CHARACTER SET utf8mb4 COLLATE utf8mb4_unicode_ci";
        command.ExecuteNonQuery();
    }

    /// <summary>
    /// Ensures the database, creates the tables of the stand-in entities and runs the [NopMigration] migrations of the
    /// given assemblies (each once: FluentMigrator keeps the applied versions in its VersionInfo table).
    /// </summary>
    public static void Install(string connectionString, params Assembly[] migrationAssemblies)
    {
        EnsureDatabaseExists(connectionString);

        var assemblies = migrationAssemblies.Prepend(typeof(NopDataSetup).Assembly).Distinct().ToArray();
        using var services = new ServiceCollection()
            .AddFluentMigratorCore()
            .ConfigureRunner(runner => runner.AddMySql5().WithGlobalConnectionString(connectionString).ScanIn(assemblies).For.Migrations())
            .AddSingleton<IConventionSet>(_ =>
            {
                var conventions = new DefaultConventionSet();
                conventions.IndexConventions.Add(new MySqlIndexNameConvention());
                return conventions;
            })
            .BuildServiceProvider(false);
        using (var scope = services.CreateScope())
            scope.ServiceProvider.GetRequiredService<IMigrationRunner>().MigrateUp();
        ConvertToUtf8Mb4(connectionString);

        DataSettingsManager.SetDatabaseInstalled();
    }

    /// <summary>
    /// FluentMigrator's MySQL AsString() columns are 3-byte utf8; turn them into utf8mb4 so any text (emoji too) fits.
    /// A table whose indexes would grow past the key limit keeps its columns as they are.
    /// </summary>
    private static void ConvertToUtf8Mb4(string connectionString)
    {
        using var connection = new MySqlConnection(connectionString);
        connection.Open();
        var tables = new List<string>();
        using (var command = connection.CreateCommand())
        {
            command.CommandText = "SELECT DISTINCT TABLE_NAME FROM information_schema.COLUMNS WHERE TABLE_SCHEMA = DATABASE() AND CHARACTER_SET_NAME IN ('utf8', 'utf8mb3')";
            using var reader = command.ExecuteReader();
            while (reader.Read())
                tables.Add(reader.GetString(0));
        }

        foreach (var table in tables)
        {
            using var command = connection.CreateCommand();
            command.CommandText = $"ALTER TABLE `{table.Replace("`", "``")}` CONVERT TO CHARACTER SET utf8mb4 COLLATE utf8mb4_unicode_ci";
            try
            {
                command.ExecuteNonQuery();
            }
            catch (MySqlException)
            {
                // key too long in utf8mb4: the table keeps utf8
            }
        }
    }

    /// <summary>Every BaseEntity class of the stand-in.</summary>
    public static IEnumerable<Type> StandInEntityTypes => typeof(BaseEntity).Assembly.GetTypes()
        .Where(t => t is { IsClass: true, IsAbstract: false } && typeof(BaseEntity).IsAssignableFrom(t))
        .OrderBy(t => t.FullName);
}

/// <summary>MySQL names are at most 64 characters: a longer index name is cut and made unique with a hash of the full name.</summary>
public class MySqlIndexNameConvention : IIndexConvention
{
    public IIndexExpression Apply(IIndexExpression expression)
    {
        var name = expression.Index.Name;
        if (name?.Length > 64)
        {
            var hash = Convert.ToHexString(System.Security.Cryptography.SHA1.HashData(System.Text.Encoding.UTF8.GetBytes(name)))[..8];
            expression.Index.Name = name[..55] + "_" + hash;
        }

        return expression;
    }
}

/// <summary>Tables of the stand-in's own entities (run first: the earliest version).</summary>
[NopMigration("2000/01/01 00:00:00", "Nop stand-in base schema", MigrationProcessType.Installation)]
public class NopStandInSchemaMigration : Migration
{
    /// <summary>Owned child rows that go with their parent row (cascading foreign keys), as the plug-in's hard deletes expect.</summary>
    private static readonly (Type Child, string Column, Type Parent)[] _cascades =
    [
        (typeof(OrderItem), nameof(OrderItem.OrderId), typeof(Order)),
        (typeof(OrderNote), nameof(OrderNote.OrderId), typeof(Order)),
        (typeof(Shipment), nameof(Shipment.OrderId), typeof(Order)),
        (typeof(ShipmentItem), nameof(ShipmentItem.ShipmentId), typeof(Shipment)),
        (typeof(ProductCategory), nameof(ProductCategory.ProductId), typeof(Product)),
        (typeof(ProductCategory), nameof(ProductCategory.CategoryId), typeof(Category)),
        (typeof(ProductManufacturer), nameof(ProductManufacturer.ProductId), typeof(Product)),
        (typeof(ProductManufacturer), nameof(ProductManufacturer.ManufacturerId), typeof(Manufacturer)),
        (typeof(ProductPicture), nameof(ProductPicture.ProductId), typeof(Product)),
        (typeof(ProductAttributeMapping), nameof(ProductAttributeMapping.ProductId), typeof(Product)),
        (typeof(ProductAttributeValue), nameof(ProductAttributeValue.ProductAttributeMappingId), typeof(ProductAttributeMapping)),
        (typeof(ProductAttributeCombination), nameof(ProductAttributeCombination.ProductId), typeof(Product)),
        (typeof(ProductSpecificationAttribute), nameof(ProductSpecificationAttribute.ProductId), typeof(Product)),
        (typeof(TierPrice), nameof(TierPrice.ProductId), typeof(Product)),
        (typeof(ProductProductTagMapping), nameof(ProductProductTagMapping.ProductId), typeof(Product)),
        (typeof(StockQuantityHistory), nameof(StockQuantityHistory.ProductId), typeof(Product)),
        (typeof(CustomerCustomerRoleMapping), nameof(CustomerCustomerRoleMapping.CustomerId), typeof(Customer)),
        (typeof(CustomerAddressMapping), nameof(CustomerAddressMapping.CustomerId), typeof(Customer)),
        (typeof(CustomerPassword), nameof(CustomerPassword.CustomerId), typeof(Customer))
    ];

    public override void Up()
    {
        var created = new HashSet<Type>();
        foreach (var type in NopDataSetup.StandInEntityTypes)
        {
            if (!Schema.Table(NameCompatibilityManager.GetTableName(type)).Exists() && created.Add(type))
                Create.TableFor(type);
        }

        foreach (var (child, column, parent) in _cascades.Where(cascade => created.Contains(cascade.Child)))
        {
            var table = NameCompatibilityManager.GetTableName(child);
            Create.ForeignKey($"FK_{table}_{column}").FromTable(table).ForeignColumn(NameCompatibilityManager.GetColumnName(child, column))
                .ToTable(NameCompatibilityManager.GetTableName(parent)).PrimaryColumn(nameof(BaseEntity.Id)).OnDelete(System.Data.Rule.Cascade);
        }
    }

    public override void Down()
    {
    }
}
