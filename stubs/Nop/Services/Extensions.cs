// Stand-in for nopCommerce's Nop.Services.Extensions (a static class: the plug-in calls Nop.Services.Extensions.ToSelectListAsync(...)) and the service namespaces the plug-in only imports.
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Core.Infrastructure;
using Nop.Services.Localization;

namespace Nop.Services
{
    public static class Extensions
    {
        /// <summary>Enum values as a select list (Value = the number, Text = the localized name).</summary>
        public static async Task<SelectList> ToSelectListAsync<TEnum>(this TEnum enumObj, bool markCurrentAsSelected = true,
            bool useLocalization = true) where TEnum : struct
        {
            if (!typeof(TEnum).IsEnum)
                throw new ArgumentException("An enumeration type is required.", nameof(enumObj));

            var localizationService = useLocalization ? EngineContext.Current.Resolve<ILocalizationService>() : null;
            var items = new List<SelectListItem>();
            foreach (var value in Enum.GetValues(typeof(TEnum)).Cast<TEnum>())
            {
                // With useLocalization off, the text is the bare member name here. nopCommerce
                // splits it into words, so for example "NotActive" becomes "Not Active".
                items.Add(new SelectListItem
                {
                    Value = Convert.ToInt32(value).ToString(),
                    Text = localizationService is null ? value.ToString() : await localizationService.GetLocalizedEnumAsync(value)
                });
            }

            return new SelectList(items, nameof(SelectListItem.Value), nameof(SelectListItem.Text),
                markCurrentAsSelected ? Convert.ToInt32(enumObj).ToString() : null);
        }
    }
}

namespace Nop.Services.Attributes
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace Nop.Services.ExportImport
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace Nop.Services.Vendors
{
    internal static class NamespacePlaceholder
    {
    }
}
