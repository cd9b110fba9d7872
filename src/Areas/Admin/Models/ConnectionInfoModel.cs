/*
 * Carries the outcome of one source-database connection check to the admin views as a mutable
 * record built on BaseNopModel. The constructor gives every list property an empty list, while
 * strings stay null, bools false, ints zero and dates DateTime.MinValue until a caller assigns
 * them. Nullable bools separate "not checked" from pass or fail.
 */
using System;
using System.Collections.Generic;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Domain;
using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Areas.Admin.Models;

public record ConnectionInfoModel : BaseNopModel
{
    #region Ctor

    /// <summary>
    /// Default constructor.
    /// </summary>
    public ConnectionInfoModel()
    {
        // Starting every list empty lets fillers call Add and views loop without null checks,
        // though any setter can still replace a list with null.
        SchemaFlags = new List<string>();
        Tables = new List<string>();
        Stores = new List<ConnectionStoreModel>();
        Languages = new List<ConnectionLanguageModel>();
        Currencies = new List<ConnectionCurrencyModel>();
        CustomerGroups = new List<string>();
        OrderStatuses = new List<ConnectionStatusModel>();
        Counts = new List<ConnectionCountModel>();
        MissingCountries = new List<string>();
        Warnings = new List<string>();
    }

    #endregion

    #region Properties

    public bool Success { get; set; }
    public string Error { get; set; }

    /// <summary>
    /// Nothing here keeps the enum and its name string in step, so code that sets Transport should
    /// also set TransportName.
    /// </summary>
    public SourceTransport Transport { get; set; }
    public string TransportName { get; set; }
    /// <summary>
    /// Likewise, SchemaFamilyName is not derived from SchemaFamily and must be assigned separately.
    /// </summary>
    public SchemaFamily SchemaFamily { get; set; }
    public string SchemaFamilyName { get; set; }
    public IList<string> SchemaFlags { get; set; }
    public IList<string> Tables { get; set; }
    public string Prefix { get; set; }
    public string PrefixSuggestion { get; set; }

    public string ServerVersion { get; set; }
    public bool IsMariaDb { get; set; }
    public string PhpVersion { get; set; }
    public string OpenCartVersion { get; set; }

    public string Database { get; set; }
    public string StoreName { get; set; }
    public string StoreUrl { get; set; }
    public string StoreSslUrl { get; set; }

    public IList<ConnectionStoreModel> Stores { get; set; }

    public string DefaultLanguage { get; set; }
    public string DefaultLanguageNopName { get; set; }
    public IList<ConnectionLanguageModel> Languages { get; set; }

    public string DefaultCurrency { get; set; }
    public string NopPrimaryCurrencyCode { get; set; }
    public bool CurrencyExistsInNop { get; set; }
    public IList<ConnectionCurrencyModel> Currencies { get; set; }

    public string WeightClass { get; set; }
    public string LengthClass { get; set; }
    public bool TaxEnabled { get; set; }
    public string TimeZone { get; set; }

    public IList<string> CustomerGroups { get; set; }
    public IList<ConnectionStatusModel> OrderStatuses { get; set; }
    public IList<ConnectionCountModel> Counts { get; set; }

    public string ImageUrlChecked { get; set; }
    /// <summary>
    /// Null means no image check result was recorded; true or false reports the outcome, with
    /// ImageUrlError left for any message.
    /// </summary>
    public bool? ImageUrlOk { get; set; }
    public string ImageUrlError { get; set; }

    public bool DownloadsAvailable { get; set; }
    /// <summary>
    /// Null means the bridge scheme was not determined, unlike false.
    /// </summary>
    public bool? BridgeHttps { get; set; }
    public string BridgeWarning { get; set; }

    /// <summary>
    /// These counts default to zero, so zero cannot tell "none found" from "never counted".
    /// </summary>
    public int RecurringProducts { get; set; }
    public int VariantProducts { get; set; }
    public int MissingOrders { get; set; }
    public IList<string> MissingCountries { get; set; }
    public IList<string> Warnings { get; set; }
    /// <summary>
    /// Stays DateTime.MinValue until set, and the value's Kind is not enforced.
    /// </summary>
    public DateTime CheckedOnUtc { get; set; }

    #endregion
}
