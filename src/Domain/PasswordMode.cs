/*
 * Decides how migrated customers get passwords; LegacyLogin, at zero, is the default.
 */
namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Domain;

public enum PasswordMode
{
    LegacyLogin = 0,
    RandomPasswordNoEmail = 10,
    RandomPasswordAndQueuePasswordRecovery = 20,
    FixedPasswordFromSetting = 30
}
