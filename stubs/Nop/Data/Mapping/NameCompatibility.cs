// Stand-in for nopCommerce's Nop.Data.Mapping name compatibility: table/column names given by INameCompatibility classes.
using System.Collections.Concurrent;
using System.Reflection;

namespace Nop.Data.Mapping;

public interface INameCompatibility
{
    Dictionary<Type, string> TableNames { get; }

    Dictionary<(Type, string), string> ColumnName { get; }
}

/// <summary>
/// Names of tables and columns: INameCompatibility classes of the entity's assembly (found on first use), else the type/property name.
/// </summary>
public static class NameCompatibilityManager
{
    private static readonly ConcurrentDictionary<Type, string> _tableNames = new();
    private static readonly ConcurrentDictionary<(Type, string), string> _columnNames = new();
    private static readonly ConcurrentDictionary<Assembly, bool> _scanned = new();

    /// <summary>
    /// Only the entity's own assembly is scanned, so a name declared in another assembly applies
    /// only once that assembly has been scanned for one of its own types. nopCommerce gathers these
    /// classes from all its assemblies.
    /// </summary>
    private static void Scan(Assembly assembly)
    {
        if (!_scanned.TryAdd(assembly, true))
            return;

        Type[] types;
        try
        {
            types = assembly.GetTypes();
        }
        catch (ReflectionTypeLoadException e)
        {
            types = e.Types.Where(t => t != null).ToArray();
        }

        foreach (var type in types.Where(t => typeof(INameCompatibility).IsAssignableFrom(t) && t is { IsAbstract: false, IsInterface: false }))
        {
            if (type.GetConstructor(Type.EmptyTypes) == null || Activator.CreateInstance(type) is not INameCompatibility names)
                continue;
            foreach (var (key, value) in names.TableNames)
                _tableNames[key] = value;
            foreach (var (key, value) in names.ColumnName)
                _columnNames[key] = value;
        }
    }

    public static string GetTableName(Type type)
    {
        Scan(type.Assembly);
        return _tableNames.TryGetValue(type, out var name) ? name : type.Name;
    }

    public static string GetColumnName(Type type, string propertyName)
    {
        Scan(type.Assembly);
        return _columnNames.TryGetValue((type, propertyName), out var name) ? name : propertyName;
    }
}
