// Stand-in for nopCommerce's Nop.Data.Extensions: Create.TableFor<T>() builds an entity's table from its properties.
using System.Reflection;
using FluentMigrator.Builders.Create;
using FluentMigrator.Builders.Create.Table;
using Nop.Core;
using Nop.Data.Mapping;
using Nop.Data.Mapping.Builders;

namespace Nop.Data.Extensions;

public static class FluentMigratorExtensions
{
    public static void TableFor<TEntity>(this ICreateExpressionRoot expressionRoot) where TEntity : BaseEntity
    {
        expressionRoot.TableFor(typeof(TEntity));
    }

    public static void TableFor(this ICreateExpressionRoot expressionRoot, Type entityType)
    {
        var table = (CreateTableExpressionBuilder)expressionRoot.Table(NameCompatibilityManager.GetTableName(entityType));

        foreach (var property in NopEntityDescriptor.GetColumns(entityType))
            AddColumn(table, entityType, property);

        // nopCommerce applies the entity builder first and auto-maps only the properties it left
        // out. Here the auto columns come first, and a builder column with the same name replaces
        // one, keeping its position and its primary key and identity flags.
        var builder = FindEntityBuilder(entityType);
        if (builder == null)
            return;

        // the builder's WithColumn(name) for an existing column replaces that column's definition
        var columns = table.Expression.Columns;
        var count = columns.Count;
        builder.MapEntity(table);
        foreach (var column in columns.Skip(count).ToList())
        {
            var index = columns.ToList().FindIndex(c => string.Equals(c.Name, column.Name, StringComparison.OrdinalIgnoreCase));
            if (index >= count)
                continue;
            columns.Remove(column);
            column.IsPrimaryKey = columns[index].IsPrimaryKey;
            column.IsIdentity = columns[index].IsIdentity;
            columns[index] = column;
        }
    }

    private static void AddColumn(CreateTableExpressionBuilder table, Type entityType, PropertyInfo property)
    {
        var name = NameCompatibilityManager.GetColumnName(entityType, property.Name);
        var underlying = Nullable.GetUnderlyingType(property.PropertyType);
        var type = underlying ?? property.PropertyType;
        var column = table.WithColumn(name);

        if (property.Name == nameof(BaseEntity.Id))
        {
            column.AsInt32().PrimaryKey().Identity();
            return;
        }

        var typed = type.IsEnum ? column.AsInt32()
            : type == typeof(string) ? column.AsString(int.MaxValue)
            : type == typeof(bool) ? column.AsBoolean()
            : type == typeof(byte) ? column.AsByte()
            : type == typeof(short) ? column.AsInt16()
            : type == typeof(int) ? column.AsInt32()
            : type == typeof(long) ? column.AsInt64()
            : type == typeof(decimal) ? column.AsDecimal(18, 4)
            : type == typeof(double) ? column.AsDouble()
            : type == typeof(float) ? column.AsFloat()
            : type == typeof(DateTime) ? column.AsCustom("DATETIME(6)")
            : type == typeof(DateTimeOffset) ? column.AsDateTimeOffset()
            : type == typeof(Guid) ? column.AsGuid()
            : type == typeof(TimeSpan) ? column.AsTime()
            : column.AsBinary(int.MaxValue);

        if (underlying != null || !type.IsValueType)
            typed.Nullable();
        else
            typed.NotNullable();
    }

    private static IEntityBuilder FindEntityBuilder(Type entityType)
    {
        var baseType = typeof(NopEntityBuilder<>).MakeGenericType(entityType);
        var builderType = AppDomain.CurrentDomain.GetAssemblies().Prepend(entityType.Assembly).Distinct()
            .Where(a => !a.IsDynamic && (a == typeof(BaseEntity).Assembly
                || a.GetReferencedAssemblies().Any(n => n.Name == typeof(BaseEntity).Assembly.GetName().Name)))
            .SelectMany(a =>
            {
                try
                {
                    return a.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    return e.Types.Where(t => t != null);
                }
            })
            .FirstOrDefault(t => t is { IsAbstract: false, IsClass: true } && baseType.IsAssignableFrom(t));

        return builderType == null ? null : (IEntityBuilder)Activator.CreateInstance(builderType);
    }
}
