/*
 * Holds the fixed connection details of the sample shop so that every test builds the settings the
 * settings page would save, changing only the transport and, where needed, the bridge token.
 */
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Domain;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Tests;

/// <summary>The sample shop that stubs/opencart/load.sh loads and serves.</summary>
public static class Shop
{
    /// <summary>
    /// The bridge endpoint and the store URL in Settings are both built from this base, so bridge
    /// and image requests reach the same host.
    /// </summary>
    public const string Url = "http://127.0.0.1:8080/";
    /// <summary>
    /// This is the default for Settings; a test passes another value to check that the bridge
    /// refuses it.
    /// </summary>
    public const string BridgeToken = "5f3c9a7e1b2d4c6a8e0f1a2b3c4d5e6f";

    /// <summary>Settings as the settings page saves them for the sample shop.</summary>
    public static OpenCartMigrationSettings Settings(SourceTransport transport, string token = BridgeToken) => new()
    {
        Transport = transport,
        DbHost = "127.0.0.1",
        DbPort = 3306,
        DbName = "opencart",
        DbUser = "nop",
        DbPassword = "nop",
        DbCharset = "utf8mb4",
        DbConnectionTimeoutSeconds = 15,
        DbCommandTimeoutSeconds = 120,
        TablePrefix = "oc_",
        BridgeUrl = Url + "wa-phase1.php",
        BridgeToken = token,
        StoreUrl = Url,
        ImageSource = ImageSource.StoreUrl,
        SourceStoreId = -1,
        PageSize = 500
    };
}
