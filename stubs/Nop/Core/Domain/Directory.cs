// Stand-in for nopCommerce's Nop.Core.Domain.Directory types used by the plug-in.
using Nop.Core.Configuration;
namespace Nop.Core.Domain.Directory;

public class Country : BaseEntity
{
    public bool AllowsBilling { get; set; }
    public bool AllowsShipping { get; set; }
    public bool LimitedToStores { get; set; }
    public bool Published { get; set; }
    public bool SubjectToVat { get; set; }
    public int DisplayOrder { get; set; }
    public int NumericIsoCode { get; set; }
    public string Name { get; set; }
    public string ThreeLetterIsoCode { get; set; }
    public string TwoLetterIsoCode { get; set; }
}

public class Currency : BaseEntity
{
    public int RoundingTypeId { get; set; }
    public RoundingType RoundingType { get => (RoundingType)RoundingTypeId; set => RoundingTypeId = (int)value; }
    public DateTime CreatedOnUtc { get; set; }
    public DateTime UpdatedOnUtc { get; set; }
    public bool Published { get; set; }
    public decimal Rate { get; set; }
    public int DisplayOrder { get; set; }
    public string CurrencyCode { get; set; }
    public string CustomFormatting { get; set; }
    public string DisplayLocale { get; set; }
    public string Name { get; set; }
}

public class CurrencySettings : ISettings
{
    public int PrimaryExchangeRateCurrencyId { get; set; }
    public int PrimaryStoreCurrencyId { get; set; }
}

public class MeasureDimension : BaseEntity
{
    public decimal Ratio { get; set; }
    public string SystemKeyword { get; set; }
}

public class MeasureSettings : ISettings
{
    public int BaseDimensionId { get; set; }
    public int BaseWeightId { get; set; }
}

public class MeasureWeight : BaseEntity
{
    public decimal Ratio { get; set; }
    public string SystemKeyword { get; set; }
}

/// <summary>
/// nopCommerce gives Rounding001 the id 0 and defines further rounding modes. This stub has only
/// that one member, at 10.
/// </summary>
public enum RoundingType
{
    Rounding001 = 10
}

public class StateProvince : BaseEntity
{
    public bool Published { get; set; }
    public int CountryId { get; set; }
    public int DisplayOrder { get; set; }
    public string Abbreviation { get; set; }
    public string Name { get; set; }
}
