// Stand-in for nopCommerce's Nop.Services.Seo.IUrlRecordService: slugs (UrlRecord rows) per entity and language.
using System.Globalization;
using System.Text;
using Nop.Core;
using Nop.Core.Domain.Seo;
using Nop.Data;
using Nop.Services.Configuration;

namespace Nop.Services.Seo;

public interface IUrlRecordService
{
    Task InsertUrlRecordAsync(UrlRecord urlRecord);

    Task<UrlRecord> GetBySlugAsync(string slug);

    Task<string> GetActiveSlugAsync(int entityId, string entityName, int languageId = 0);

    Task SaveSlugAsync<T>(T entity, string slug, int languageId) where T : BaseEntity, ISlugSupported;

    Task<string> GetSeNameAsync(string name, bool convertNonWesternChars, bool allowUnicodeCharsInUrls);

    Task<string> ValidateSeNameAsync<T>(T entity, string seName, string name, bool ensureNotEmpty) where T : BaseEntity, ISlugSupported;
}

public class UrlRecordService : IUrlRecordService
{
    protected const int SlugMaxLength = 400;

    protected readonly IRepository<UrlRecord> _urlRecordRepository;
    protected readonly ISettingService _settingService;

    public UrlRecordService(IRepository<UrlRecord> urlRecordRepository, ISettingService settingService)
    {
        _urlRecordRepository = urlRecordRepository;
        _settingService = settingService;
    }

    public virtual async Task InsertUrlRecordAsync(UrlRecord urlRecord) => await _urlRecordRepository.InsertAsync(urlRecord);

    public virtual async Task<UrlRecord> GetBySlugAsync(string slug)
    {
        if (string.IsNullOrEmpty(slug))
            return null;

        return await _urlRecordRepository.Table.Where(u => u.Slug == slug)
            .OrderByDescending(u => u.IsActive).ThenBy(u => u.Id).FirstOrDefaultAsync();
    }

    public virtual async Task<string> GetActiveSlugAsync(int entityId, string entityName, int languageId = 0)
    {
        var record = await _urlRecordRepository.Table
            .Where(u => u.EntityId == entityId && u.EntityName == entityName && u.LanguageId == languageId && u.IsActive)
            .OrderByDescending(u => u.Id).FirstOrDefaultAsync();

        return record?.Slug ?? string.Empty;
    }

    public virtual async Task SaveSlugAsync<T>(T entity, string slug, int languageId) where T : BaseEntity, ISlugSupported
    {
        ArgumentNullException.ThrowIfNull(entity);

        var entityName = entity.GetType().Name;
        var records = await _urlRecordRepository.Table
            .Where(u => u.EntityId == entity.Id && u.EntityName == entityName && u.LanguageId == languageId)
            .OrderByDescending(u => u.Id).ToListAsync();
        var active = records.FirstOrDefault(u => u.IsActive);

        if (string.IsNullOrWhiteSpace(slug))
        {
            // an empty slug only switches the current one off
            if (active is not null)
            {
                active.IsActive = false;
                await _urlRecordRepository.UpdateAsync(active);
            }

            return;
        }

        if (active is not null && active.Slug.Equals(slug, StringComparison.InvariantCultureIgnoreCase))
            return;

        var existing = records.FirstOrDefault(u => u.Slug.Equals(slug, StringComparison.InvariantCultureIgnoreCase));
        if (existing is not null)
        {
            existing.IsActive = true;
            await _urlRecordRepository.UpdateAsync(existing);
        }
        else
            await _urlRecordRepository.InsertAsync(new UrlRecord
            {
                EntityId = entity.Id,
                EntityName = entityName,
                Slug = slug,
                LanguageId = languageId,
                IsActive = true
            });

        if (active is not null)
        {
            active.IsActive = false;
            await _urlRecordRepository.UpdateAsync(active);
        }
    }

    public virtual Task<string> GetSeNameAsync(string name, bool convertNonWesternChars, bool allowUnicodeCharsInUrls)
    {
        if (string.IsNullOrEmpty(name))
            return Task.FromResult(string.Empty);

        var text = name.Trim().ToLowerInvariant();
        // This only strips combining accents after Unicode decomposition. nopCommerce looks
        // non-western characters up in a conversion table instead, so characters that do not
        // decompose here fall through to the filter below.
        if (convertNonWesternChars)
            text = new string(text.Normalize(NormalizationForm.FormD)
                .Where(c => CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark).ToArray()).Normalize(NormalizationForm.FormC);

        var builder = new StringBuilder();
        foreach (var c in text)
        {
            if (c is >= 'a' and <= 'z' or >= '0' and <= '9' or '-' or '_' || allowUnicodeCharsInUrls && char.IsLetterOrDigit(c))
                builder.Append(c);
            else if (char.IsWhiteSpace(c) || c is '.' or ',' or '/' or '\\' or '+' or ':')
                builder.Append('-');
        }

        var slug = builder.ToString();
        while (slug.Contains("--"))
            slug = slug.Replace("--", "-");
        while (slug.Contains("__"))
            slug = slug.Replace("__", "_");

        return Task.FromResult(slug.Trim('-', '_'));
    }

    public virtual async Task<string> ValidateSeNameAsync<T>(T entity, string seName, string name, bool ensureNotEmpty)
        where T : BaseEntity, ISlugSupported
    {
        ArgumentNullException.ThrowIfNull(entity);

        if (string.IsNullOrWhiteSpace(seName) && !string.IsNullOrWhiteSpace(name))
            seName = name;

        seName = CommonHelper.EnsureMaximumLength(await GetSeNameAsync(seName, true, false), SlugMaxLength);
        if (string.IsNullOrWhiteSpace(seName) && !string.IsNullOrWhiteSpace(name))
            seName = CommonHelper.EnsureMaximumLength(await GetSeNameAsync(name, true, false), SlugMaxLength);
        if (string.IsNullOrWhiteSpace(seName))
        {
            if (!ensureNotEmpty)
                return string.Empty;
            seName = entity.Id.ToString(CultureInfo.InvariantCulture);
        }

        var reserved = (await _settingService.LoadSettingAsync<SeoSettings>()).ReservedUrlRecordSlugs ?? new List<string>();
        var entityName = entity.GetType().Name;
        var candidate = seName;
        for (var i = 2; ; i++)
        {
            var record = await GetBySlugAsync(candidate);
            var takenByOther = record is not null && !(record.EntityId == entity.Id && record.EntityName == entityName);
            if (!takenByOther && !reserved.Contains(candidate, StringComparer.InvariantCultureIgnoreCase))
                return candidate;

            var suffix = $"-{i}";
            candidate = CommonHelper.EnsureMaximumLength(seName, SlugMaxLength - suffix.Length) + suffix;
        }
    }
}
