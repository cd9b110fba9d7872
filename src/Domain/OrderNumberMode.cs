/*
 * Picks the source of the new order number: the old order id, the invoice number, or a generated
 * one.
 */
namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Domain;

public enum OrderNumberMode
{
    OpenCartOrderId = 0,
    InvoiceNumber = 10,
    NopGenerated = 20,
    PrefixedTimestamp = 30
}
