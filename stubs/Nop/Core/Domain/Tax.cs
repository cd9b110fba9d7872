// Stand-in for nopCommerce's Nop.Core.Domain.Tax types used by the plug-in.
using Nop.Core.Configuration;
namespace Nop.Core.Domain.Tax;

public class TaxCategory : BaseEntity
{
    public int DisplayOrder { get; set; }
    public string Name { get; set; }
}

/// <summary>
/// nopCommerce's IncludingTax (0) is absent here.
/// </summary>
public enum TaxDisplayType
{
    ExcludingTax = 10
}

public class TaxSettings : ISettings
{
    public bool PricesIncludeTax { get; set; }
    public int PaymentMethodAdditionalFeeTaxClassId { get; set; }
    public int ShippingTaxClassId { get; set; }
}
