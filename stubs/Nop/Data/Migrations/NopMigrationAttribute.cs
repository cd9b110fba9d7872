// Stand-in for nopCommerce's Nop.Data.Migrations: a FluentMigrator migration versioned by a date-time string.
using System.Globalization;
using FluentMigrator;

namespace Nop.Data.Migrations;

public enum MigrationProcessType
{
    Installation
}

[AttributeUsage(AttributeTargets.Class)]
public class NopMigrationAttribute : MigrationAttribute
{
    private static readonly string[] _formats = ["yyyy/MM/dd HH:mm:ss:fffffff", "yyyy/MM/dd HH:mm:ss"];

    /// <param name="targetMigrationProcess">taken as the plug-in passes it; the stand-in runs every migration once</param>
    public NopMigrationAttribute(string dateTime, string description, MigrationProcessType targetMigrationProcess)
        : base(GetVersion(dateTime), description)
    {
    }

    /// <summary>The version is the date's ticks, so migrations run in date order.</summary>
    public static long GetVersion(string dateTime)
    {
        return DateTime.ParseExact(dateTime, _formats, CultureInfo.InvariantCulture, DateTimeStyles.None).Ticks;
    }
}
