// Stand-in for nopCommerce's linq2db entity mapping: BaseEntity types map by convention (see NopEntityDescriptor).
using System.Reflection;
using LinqToDB.Mapping;
using LinqToDB.Metadata;
using Nop.Core;

namespace Nop.Data.Mapping;

/// <summary>
/// Which properties of an entity are columns: public read/write properties of simple types; an enum property
/// with a matching int "{Name}Id" property is only a view of that column and is left out.
/// </summary>
public static class NopEntityDescriptor
{
    private static readonly HashSet<Type> _simpleTypes =
    [
        typeof(string), typeof(bool), typeof(byte), typeof(short), typeof(int), typeof(long), typeof(decimal),
        typeof(double), typeof(float), typeof(DateTime), typeof(DateTimeOffset), typeof(Guid), typeof(TimeSpan), typeof(byte[])
    ];

    public static bool IsColumn(PropertyInfo property)
    {
        if (property.GetMethod?.IsPublic != true || property.SetMethod?.IsPublic != true || property.GetIndexParameters().Length > 0)
            return false;

        var type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
        if (type.IsEnum)
            return property.DeclaringType?.GetProperty(property.Name + "Id")?.PropertyType != typeof(int);

        return _simpleTypes.Contains(type);
    }

    public static IEnumerable<PropertyInfo> GetColumns(Type entityType)
    {
        return entityType.GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .OrderBy(p => p.Name == nameof(BaseEntity.Id) ? 0 : 1)
            .Where(IsColumn);
    }
}

public class NopMetadataReader : IMetadataReader
{
    public MappingAttribute[] GetAttributes(Type type)
    {
        return typeof(BaseEntity).IsAssignableFrom(type)
            ? [new TableAttribute(NameCompatibilityManager.GetTableName(type)) { IsColumnAttributeRequired = true }]
            : [];
    }

    /// <summary>
    /// Columns come from property rules and names alone, so an entity builder's changes reach only
    /// table creation. nopCommerce derives this mapping from the same table definition its
    /// migrations use.
    /// </summary>
    public MappingAttribute[] GetAttributes(Type type, MemberInfo memberInfo)
    {
        if (!typeof(BaseEntity).IsAssignableFrom(type) || memberInfo is not PropertyInfo property || !NopEntityDescriptor.IsColumn(property))
            return [];

        var column = new ColumnAttribute(NameCompatibilityManager.GetColumnName(type, property.Name));
        if (property.Name == nameof(BaseEntity.Id))
        {
            column.IsPrimaryKey = true;
            column.IsIdentity = true;
        }

        return [column];
    }

    public MemberInfo[] GetDynamicColumns(Type type) => [];

    public string GetObjectID() => "." + nameof(NopMetadataReader) + ".";
}

public static class NopMappingSchema
{
    private static readonly Lazy<MappingSchema> _instance = new(() =>
    {
        var schema = new MappingSchema("Nop");
        schema.AddMetadataReader(new NopMetadataReader());
        return schema;
    });

    public static MappingSchema Instance => _instance.Value;
}
