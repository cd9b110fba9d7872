using System;
using System.Globalization;
using System.Linq;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.OpenCart;

/// <summary>
/// Represents the source store
/// </summary>
public class SourceStore
{
    /// <summary>
    /// Gets or sets the store identifier from the source system
    /// </summary>
    public int Id { get; set; }

    /// <summary>
    /// Gets or sets the store name
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// Gets or sets the store HTTP URL
    /// </summary>
    public string Url { get; set; }

    /// <summary>
    /// Gets or sets the store HTTPS URL
    /// </summary>
    public string SslUrl { get; set; }
}

/// <summary>
/// Represents the source language
/// </summary>
public class SourceLanguage
{
    /// <summary>
    /// Gets or sets the language identifier from the source system
    /// </summary>
    public int Id { get; set; }

    /// <summary>
    /// Gets or sets the source language code (for example: en-gb)
    /// </summary>
    public string Code { get; set; }

    /// <summary>
    /// Gets or sets the language name
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// Gets or sets the locale
    /// </summary>
    public string Locale { get; set; }

    /// <summary>
    /// Gets or sets the value indicating whether the language is active
    /// </summary>
    public bool Status { get; set; }

    /// <summary>
    /// Gets or sets the value indicating whether this is the default language
    /// </summary>
    public bool IsDefault { get; set; }

    /// <summary>
    /// Gets or sets the created nopCommerce language
    /// </summary>
    public Nop.Core.Domain.Localization.Language NopLanguage { get; set; }

    /// <summary>
    /// Matches the OpenCart language code to the nopCommerce language
    /// </summary>
    /// <param name="code">Language code</param>
    /// <param name="languages">nopCommerce languages</param>
    /// <returns>Matching nopCommerce language</returns>
    public static Nop.Core.Domain.Localization.Language Match(string code, System.Collections.Generic.IEnumerable<Nop.Core.Domain.Localization.Language> languages)
    {
        if (string.IsNullOrWhiteSpace(code))
            return null;

        var allLanguages = languages.ToList();
        code = code.Trim().Replace('_', '-');
        var twoLetters = code.Split('-')[0];

        return allLanguages.FirstOrDefault(language => string.Equals(language.LanguageCulture, code, StringComparison.OrdinalIgnoreCase))
            ?? allLanguages.FirstOrDefault(language => string.Equals(language.UniqueSeoCode, twoLetters, StringComparison.OrdinalIgnoreCase))
            ?? allLanguages.FirstOrDefault(language => language.LanguageCulture?.StartsWith(twoLetters + "-", StringComparison.OrdinalIgnoreCase) == true);
    }
}

/// <summary>
/// Represents a source currency
/// </summary>
public class SourceCurrency
{
    /// <summary>
    /// Gets or sets the currency identifier from the source system
    /// </summary>
    public int Id { get; set; }

    /// <summary>
    /// Gets or sets the currency code
    /// </summary>
    public string Code { get; set; }

    /// <summary>
    /// Gets or sets the currency title
    /// </summary>
    public string Title { get; set; }

    /// <summary>
    /// Gets or sets the currency value from the source system
    /// </summary>
    public decimal Value { get; set; }

    /// <summary>
    /// Gets or sets the value indicating whether the currency is active
    /// </summary>
    public bool Status { get; set; }
}

/// <summary>
/// Represents a source weight or length class
/// </summary>
public class SourceMeasureClass
{
    /// <summary>
    /// Gets or sets the measure class identifier from the source system
    /// </summary>
    public int Id { get; set; }

    /// <summary>
    /// Gets or sets the measure unit value from the source system
    /// </summary>
    public decimal Value { get; set; }

    /// <summary>
    /// Gets or sets the measure unit title
    /// </summary>
    public string Title { get; set; }

    /// <summary>
    /// Gets or sets the measure unit abbreviation
    /// </summary>
    public string Unit { get; set; }

    /// <summary>
    /// Gets the readable measure unit title
    /// </summary>
    public string DisplayName => string.IsNullOrEmpty(Unit) ? Title : $"{Title} ({Unit})";
}

/// <summary>
/// Represents a source named item
/// </summary>
public class SourceNamedItem
{
    /// <summary>
    /// Gets or sets the source identifier
    /// </summary>
    public int Id { get; set; }

    /// <summary>
    /// Gets or sets the source name
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// Gets or sets the source sort order
    /// </summary>
    public int SortOrder { get; set; }
}

/// <summary>
/// Represents a source country
/// </summary>
public class SourceCountry
{
    /// <summary>
    /// Gets or sets the country identifier from the source system
    /// </summary>
    public int Id { get; set; }

    /// <summary>
    /// Gets or sets the country name
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// Gets or sets the ISO 3166-1 alpha-2 country code
    /// </summary>
    public string IsoCode2 { get; set; }

    /// <summary>
    /// Gets or sets the ISO 3166-1 alpha-3 country code
    /// </summary>
    public string IsoCode3 { get; set; }

    /// <summary>
    /// Gets or sets the value indicating whether the country is active
    /// </summary>
    public bool Status { get; set; }
}

/// <summary>
/// Represents a source zone or state
/// </summary>
public class SourceZone
{
    /// <summary>
    /// Gets or sets the zone identifier from the source system
    /// </summary>
    public int Id { get; set; }

    /// <summary>
    /// Gets or sets the source country identifier
    /// </summary>
    public int CountryId { get; set; }

    /// <summary>
    /// Gets or sets the zone name
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// Gets or sets the zone code
    /// </summary>
    public string Code { get; set; }

    /// <summary>
    /// Gets or sets the value indicating whether the zone is active
    /// </summary>
    public bool Status { get; set; }
}

/// <summary>
/// Source model helpers
/// </summary>
public static class SourceInfoExtensions
{
    /// <summary>
    /// Converts a numeric source value to a culture-invariant string
    /// </summary>
    /// <param name="value">Source value</param>
    /// <returns>Invariant string value</returns>
    public static string ToInvariant(this decimal value)
    {
        return value.ToString("0.################", CultureInfo.InvariantCulture);
    }
}
