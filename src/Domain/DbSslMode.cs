/*
 * Chooses the SSL strictness for the source database connection; Preferred, at zero, is the
 * default.
 */
namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Domain;

public enum DbSslMode
{
    Preferred = 0,
    None = 10,
    Required = 20,
    VerifyCA = 30,
    VerifyFull = 40
}
