using Nop.Core;
using Nop.Core.Domain.Seo;
using Nop.Services.Seo;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.Helpers;

public class SlugHelper
{
    protected readonly IUrlRecordService _urlRecordService;
    protected readonly SeoSettings _seoSettings;

    public SlugHelper(IUrlRecordService urlRecordService, SeoSettings seoSettings)
    {
        _urlRecordService = urlRecordService;
        _seoSettings = seoSettings;
    }

    public virtual async Task<string> EnsureSlugAsync<T>(T entity, string? handle, string name, int languageId = 0)
        where T : BaseEntity, ISlugSupported
    {
        var candidate = CommonHelper.EnsureMaximumLength(string.IsNullOrWhiteSpace(handle) ? name : handle.Trim(), OpenCartMigrationDefaults.NewSlugMaxLength);
        var slug = await _urlRecordService.ValidateSeNameAsync(entity, candidate, name, true);
        await _urlRecordService.SaveSlugAsync(entity, slug, languageId);

        if (languageId != 0 || string.IsNullOrWhiteSpace(handle))
            return slug;

        // OpenCart's seo_url keyword can differ from the active slug. Keep an inactive record for the original keyword
        // so URLs that were already shared still resolve to the entity.
        var original = handle.Trim().ToLowerInvariant();
        if (string.Equals(slug, original, StringComparison.OrdinalIgnoreCase) || original.Length > 400 || _seoSettings.ReservedUrlRecordSlugs?.Contains(original, StringComparer.OrdinalIgnoreCase) == true)
            return slug;

        if (await _urlRecordService.GetBySlugAsync(original) is null)
            await _urlRecordService.InsertUrlRecordAsync(new UrlRecord
            {
                EntityId = entity.Id,
                EntityName = typeof(T).Name,
                Slug = original,
                LanguageId = 0,
                IsActive = false
            });

        return slug;
    }

    public virtual async Task<string> ToSlugAsync(string? name)
    {
        var slug = await _urlRecordService.GetSeNameAsync(name ?? string.Empty, true, false);
        return string.IsNullOrEmpty(slug) ? ShortHash(name) : slug ;
    }

    protected static string ShortHash(string? text)
    {
        return TextHelper.GetHash(text).Substring(0, 16).ToLowerInvariant();
    }
}
