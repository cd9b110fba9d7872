using Nop.Core.Domain.Directory;
using System.Linq;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.OpenCart;
using Nop.Services.Directory;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.Helpers;

/// <summary>
/// Translates OpenCart length measurements into nopCommerce's dimension base unit.
/// </summary>
public class DimensionHelper
{
    protected readonly IMeasureService _measureService;
    protected readonly MeasureSettings _measureSettings;
    private decimal? _metersPerBaseUnit;
    private bool _metersPerBaseUnitFetched;

    private static readonly Dictionary<string, decimal> s_nopMetersPerSystemKeyword = new(StringComparer.OrdinalIgnoreCase)
    {
        ["mm"] = 0.0010m,
        ["millimetre"] = 0.0010m,
        ["cm"] = 0.0100m,
        ["centimetre"] = 0.0100m,
        ["M"] = 1.0000m,
        ["meter"] = 1.0000m,
        ["inch"] = 0.0254m,
        ["inches"] = 0.0254m,
        ["foot"] = 0.3048m,
        ["feet"] = 0.3048m
    };

    public DimensionHelper(IMeasureService measureService, MeasureSettings measureSettings)
    {
        _measureService = measureService;
        _measureSettings = measureSettings;
    }

    protected async Task<decimal?> GetMetersPerBaseUnitAsync()
    {
        if (_metersPerBaseUnitFetched)
            return _metersPerBaseUnit;

        _metersPerBaseUnitFetched = true;

        var dimension = await _measureService.GetMeasureDimensionByIdAsync(_measureSettings.BaseDimensionId);

        if (dimension != null && !string.IsNullOrEmpty(dimension.SystemKeyword)
            && s_nopMetersPerSystemKeyword.TryGetValue(dimension.SystemKeyword, out var meters))
        {
            _metersPerBaseUnit = meters;

            return meters;
        }

        var millimetre = await _measureService.GetMeasureDimensionBySystemKeywordAsync("mm");

        if (millimetre is { Ratio: > 0 })
            _metersPerBaseUnit = millimetre.Ratio / 1000m;

        return _metersPerBaseUnit;
    }

    /// <summary>Resolves the physical size of one OpenCart unit.</summary>
    public static decimal? GetMetersByName(SourceMeasureClass? lengthClass)
    {
        if (lengthClass == null)
            return null;

        foreach (var candidate in new[] { lengthClass.Unit, lengthClass.Title })
        {
            var normalized = candidate?.Trim().TrimEnd('.');
            if (!string.IsNullOrEmpty(normalized)
                && OpenCartMigrationDefaults.SupportedLengthUnits.TryGetValue(normalized, out var meters))
                return meters;
        }

        return null;
    }

    public static decimal? GetMetersPerUnit(SourceInfo source, int lengthClassId)
    {
        if (source == null)
            return null;

        var rowClass = source.LengthClasses.FirstOrDefault(item => item.Id == (lengthClassId > 0 ? lengthClassId : source.LengthClassId));
        var rowMeters = GetMetersByName(rowClass);
        if (rowMeters.HasValue)
            return rowMeters;

        var defaultClass = source.LengthClasses.FirstOrDefault(item => item.Id == source.LengthClassId);
        var defaultMeters = GetMetersByName(defaultClass);

        return rowClass != null && defaultMeters.HasValue && rowClass.Value > 0 && defaultClass!.Value > 0
            ? defaultMeters.Value * defaultClass.Value / rowClass.Value
            : null;
    }

    public virtual async Task<(decimal Value, bool Converted)> ToBaseDimensionAsync(decimal value, int lengthClassId, SourceInfo source)
    {
        if (value == 0)
            return (0, true);

        var metersPerUnit = GetMetersPerUnit(source, lengthClassId);
        if (!metersPerUnit.HasValue)
            return (Math.Round(value, 4), false);

        var metersPerBaseUnit = await GetMetersPerBaseUnitAsync();

        if (!metersPerBaseUnit.HasValue || metersPerBaseUnit.Value <= 0)
            return (Math.Round(value, 4), false);

        return (Math.Round(value * metersPerUnit.Value / metersPerBaseUnit.Value, 4), true);
    }

    public virtual async Task<decimal?> GetFactorAsync(int lengthClassId, SourceInfo source)
    {
        var metersPerUnit = GetMetersPerUnit(source, lengthClassId);
        var metersPerBaseUnit = await GetMetersPerBaseUnitAsync();

        if (!metersPerUnit.HasValue || !metersPerBaseUnit.HasValue || metersPerBaseUnit.Value <= 0)
            return null;

        return Math.Round(metersPerUnit.Value / metersPerBaseUnit.Value, 6);
    }
}
