namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.OpenCart;

/// <summary>
/// Result of pinging an OpenCart source database before migration.
/// </summary>
public record SourcePing(
    string   ServerVersion,
    bool     IsMariaDb,
    string   PhpVersion,
    string   OpenCartVersion,
    string   Database,
    string   Prefix,
    string   ImageDir,
    string   DownloadDir,
    int      MaxRows,
    bool?    Https,
    string   Warning);
