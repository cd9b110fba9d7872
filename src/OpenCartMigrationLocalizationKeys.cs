namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit;

/// <summary>
/// Resource key suffixes (under OpenCartMigrationDefaults.ResourcePrefix) of the settings page
/// </summary>
public static class OpenCartMigrationLocalizationKeys
{
    public const string TestUrlRequired = nameof(Areas.Admin.Models.ConfigurationModel.BridgeToken);

    public const string RegenerateBridgeTokenSuccess = "Notification.BridgeTokenRegenerated";
}
