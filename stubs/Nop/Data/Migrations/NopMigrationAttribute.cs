// Stand-in for nopCommerce's Nop.Data.Migrations: a FluentMigrator migration versioned by a date-time string.
using System.Globalization;
using FluentMigrator;

namespace Nop.Data.Migrations;

public enum MigrationProcessType
{
    NoMatter,
    Installation,
    Update
}

[AttributeUsage(AttributeTargets.Class)]
public class NopMigrationAttribute : MigrationAttribute
{
    private static readonly string[] _formats = ["yyyy/MM/dd HH:mm:ss:fffffff", "yyyy/MM/dd HH:mm:ss", "yyyy-MM-dd HH:mm:ss"];

    public NopMigrationAttribute(string dateTime, string description, MigrationProcessType targetMigrationProcess = MigrationProcessType.NoMatter)
        : base(GetVersion(dateTime), description)
    {
        TargetMigrationProcess = targetMigrationProcess;
    }

    public MigrationProcessType TargetMigrationProcess { get; }

    /// <summary>The version is the date's ticks, so migrations run in date order.</summary>
    public static long GetVersion(string dateTime)
    {
        return DateTime.ParseExact(dateTime, _formats, CultureInfo.InvariantCulture, DateTimeStyles.None).Ticks;
    }
}
