using Nop.Core.Domain.Directory;
using Nop.Services.Directory;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.OpenCart;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.Helpers;

public class WeightHelper
{
    protected readonly IMeasureService _measureService;
    protected readonly MeasureSettings _measureSettings;
    private decimal? _kilogramsPerBase;
    private bool _baseResolved;

    public WeightHelper(IMeasureService measureService, MeasureSettings measureSettings)
    {
        _measureService = measureService;
        _measureSettings = measureSettings;
    }

    protected async Task<decimal?> GetKilogramsPerBaseUnitAsync()
    {
        if (_baseResolved)
            return _kilogramsPerBase;

        _baseResolved = true;

        var baseMeasure = await _measureService.GetMeasureWeightByIdAsync(_measureSettings.BaseWeightId);
        if (baseMeasure is not null
            && !string.IsNullOrEmpty(baseMeasure.SystemKeyword)
            && SystemKeywordToKilograms.TryGetValue(baseMeasure.SystemKeyword, out var byKeyword))
        {
            _kilogramsPerBase = byKeyword;
            return byKeyword;
        }

        var kgMeasure = await _measureService.GetMeasureWeightBySystemKeywordAsync("kg");
        if (kgMeasure is not null && kgMeasure.Ratio > decimal.Zero)
            _kilogramsPerBase = kgMeasure.Ratio;

        return _kilogramsPerBase;
    }

    public static decimal? GetKilogramsByName(SourceMeasureClass? weightClass)
    {
        if (weightClass is null)
            return null;

        foreach (var label in new[] { weightClass.Unit, weightClass.Title })
        {
            var normalized = label?.Trim().TrimEnd('.');
            if (!string.IsNullOrEmpty(normalized) &&
                OpenCartMigrationDefaults.SupportedWeightUnits.TryGetValue(normalized, out var kgValue))
            {
                return kgValue;
            }
        }

        return null;
    }

    public static decimal? GetKilogramsPerUnit(SourceInfo source, int weightClassId)
    {
        if (source is null)
            return null;

        var targetClass = source.WeightClasses.FirstOrDefault(item => item.Id == (weightClassId > 0 ? weightClassId : source.WeightClassId));
        var kilogramsPerTarget = GetKilogramsByName(targetClass);
        if (kilogramsPerTarget.HasValue)
            return kilogramsPerTarget;

        var defaultClass = source.WeightClasses.FirstOrDefault(item => item.Id == source.WeightClassId);
        var kilogramsPerDefault = GetKilogramsByName(defaultClass);

        if (targetClass is null || !kilogramsPerDefault.HasValue || targetClass.Value <= decimal.Zero || defaultClass!.Value <= decimal.Zero)
            return null;

        return kilogramsPerDefault.Value * defaultClass.Value / targetClass.Value;
    }

    public virtual async Task<(decimal Value, bool Converted)> ToBaseWeightAsync(
        decimal value,
        int weightClassId,
        SourceInfo source)
    {
        if (value == decimal.Zero)
            return (decimal.Zero, true);

        var kilogramsPerUnit = GetKilogramsPerUnit(source, weightClassId);
        if (kilogramsPerUnit is null)
            return (MoneyHelper.Round(value), false);

        var kilogramsPerBase = await GetKilogramsPerBaseUnitAsync();
        if (kilogramsPerBase is null || kilogramsPerBase.Value <= decimal.Zero)
            return (MoneyHelper.Round(value), false);

        return (MoneyHelper.Round(value * kilogramsPerUnit.Value / kilogramsPerBase.Value), true);
    }

    public virtual async Task<decimal?> GetFactorAsync(int weightClassId, SourceInfo source)
    {
        var kilogramsPerUnit = GetKilogramsPerUnit(source, weightClassId);
        var kilogramsPerBase = await GetKilogramsPerBaseUnitAsync();

        if (kilogramsPerUnit is null || kilogramsPerBase is null || kilogramsPerBase.Value <= decimal.Zero)
            return null;

        return Math.Round(kilogramsPerUnit.Value / kilogramsPerBase.Value, 6);
    }

    private static readonly Dictionary<string, decimal> SystemKeywordToKilograms = new(StringComparer.OrdinalIgnoreCase)
    {
        ["kg"] = 1m,
        ["kgs"] = 1m,
        ["g"] = 0.001m,
        ["gs"] = 0.001m,
        ["mg"] = 0.000001m,
        ["lb"] = 0.45359237m,
        ["lbs"] = 0.45359237m,
        ["oz"] = 0.028349523125m,
        ["ozs"] = 0.028349523125m
    };
}
