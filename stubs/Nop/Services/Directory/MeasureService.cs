// Stand-in for nopCommerce's IMeasureService (Nop.Services.Directory): only what the plug-in calls.
using Nop.Core.Domain.Directory;
using Nop.Data;
namespace Nop.Services.Directory;

public interface IMeasureService
{
    Task<MeasureDimension> GetMeasureDimensionByIdAsync(int measureDimensionId);
    Task<MeasureDimension> GetMeasureDimensionBySystemKeywordAsync(string systemKeyword);
    Task<MeasureWeight> GetMeasureWeightByIdAsync(int measureWeightId);
    Task<MeasureWeight> GetMeasureWeightBySystemKeywordAsync(string systemKeyword);
}

public class MeasureService(IRepository<MeasureDimension> dimensionRepository, IRepository<MeasureWeight> weightRepository) : IMeasureService
{
    public Task<MeasureDimension> GetMeasureDimensionByIdAsync(int measureDimensionId) => dimensionRepository.GetByIdAsync(measureDimensionId);

    // System keywords compare case-insensitively.
    public Task<MeasureDimension> GetMeasureDimensionBySystemKeywordAsync(string systemKeyword)
    {
        // A null or empty keyword still runs the query here and matches rows whose keyword is
        // empty; nopCommerce returns null for such a keyword without querying.
        var keyword = systemKeyword?.Trim().ToLowerInvariant() ?? string.Empty;
        return dimensionRepository.Table.Where(d => d.SystemKeyword.ToLower() == keyword).OrderBy(d => d.Id).FirstOrDefaultAsync();
    }

    public Task<MeasureWeight> GetMeasureWeightByIdAsync(int measureWeightId) => weightRepository.GetByIdAsync(measureWeightId);

    public Task<MeasureWeight> GetMeasureWeightBySystemKeywordAsync(string systemKeyword)
    {
        var keyword = systemKeyword?.Trim().ToLowerInvariant() ?? string.Empty;
        return weightRepository.Table.Where(w => w.SystemKeyword.ToLower() == keyword).OrderBy(w => w.Id).FirstOrDefaultAsync();
    }
}
