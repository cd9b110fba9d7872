// Stand-in for nopCommerce's Nop.Core.Domain.Localization types used by the plug-in.
using Nop.Core.Configuration;
namespace Nop.Core.Domain.Localization;

public interface ILocalizedEntity
{
}

public class Language : BaseEntity
{
    public bool Published { get; set; }
    public int DisplayOrder { get; set; }
    public string LanguageCulture { get; set; }
    public string Name { get; set; }
    public string UniqueSeoCode { get; set; }
}

public class LocalizationSettings : ISettings
{
    public bool SeoFriendlyUrlsForLanguagesEnabled { get; set; }
}

public class LocalizedProperty : BaseEntity
{
    public int EntityId { get; set; }
    public int LanguageId { get; set; }
    public string LocaleKeyGroup { get; set; }
    public string LocaleKey { get; set; }
    public string LocaleValue { get; set; }
}

public class LocaleStringResource : BaseEntity
{
    public int LanguageId { get; set; }
    public string ResourceName { get; set; }
    public string ResourceValue { get; set; }
}
