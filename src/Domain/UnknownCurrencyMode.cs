/*
 * Handling of an unknown currency: UsePrimaryRate1, CreateCurrency, or FailStep, which stops the
 * step.
 */
namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Domain;

public enum UnknownCurrencyMode
{
    UsePrimaryRate1 = 0,
    CreateCurrency = 10,
    FailStep = 20
}
