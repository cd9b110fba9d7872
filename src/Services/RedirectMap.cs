/*
 * Three mutable property bags with no logic of their own. RedirectMatch repeats RedirectEntry's
 * target, status code and language fields, and RedirectEntity's name-and-id pair has the same
 * shape as the entry's NopEntityName and NopEntityId.
 */
using System.Collections.Immutable;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Domain;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services;

/// <summary>
/// A redirect entry as used by the lookup.
/// </summary>
public class RedirectEntry
{
    public int Id { get; set; }
    /// <summary>
    /// Has no initializer, so it stays null until assigned.
    /// </summary>
    public string TargetUrl { get; set; }
    public int StatusCode { get; set; }
    public string NopEntityName { get; set; }
    public int NopEntityId { get; set; }
    /// <summary>
    /// Stored as a plain integer, unlike RedirectMatch.Kind, which is typed as RedirectKind.
    /// </summary>
    public int KindId { get; set; }
    public int LanguageId { get; set; }
}

/// <summary>
/// A catalog entity nopCommerce knows about, keyed by entity name and id.
/// </summary>
public class RedirectEntity
{
    /// <summary>
    /// Starts as null unless set.
    /// </summary>
    public string EntityName { get; set; }
    public int EntityId { get; set; }
}

/// <summary>
/// The result of a successful lookup. Carries the resolved target and status code alongside the match
/// kind, language, source, and whether the match is language-prefixed.
/// </summary>
public class RedirectMatch
{
    public int RedirectId { get; set; }
    public string TargetUrl { get; set; }
    public int StatusCode { get; set; }
    public RedirectKind Kind { get; set; }
    public int LanguageId { get; set; }
    public bool LanguagePrefixed { get; set; }
    public RedirectMatchSource Source { get; set; }
}
