// Stand-in for nopCommerce's Nop.Web.Framework.Mvc.ModelBinding: localized display names and string trimming (skipped for [NoTrim]).
using System.ComponentModel;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.AspNetCore.Mvc.ModelBinding.Binders;
using Microsoft.AspNetCore.Mvc.ModelBinding.Metadata;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Nop.Core.Infrastructure;
using Nop.Services.Localization;

namespace Nop.Web.Framework.Mvc.ModelBinding;

/// <summary>Label of a model property: the locale resource with the given key.</summary>
public sealed class NopResourceDisplayNameAttribute : DisplayNameAttribute
{
    public NopResourceDisplayNameAttribute(string resourceKey) : base(resourceKey)
    {
        ResourceKey = resourceKey;
    }

    public string ResourceKey { get; }

    public override string DisplayName
    {
        get
        {
            try
            {
                var localizationService = EngineContext.Current.Resolve<ILocalizationService>();
                return localizationService?.GetResourceAsync(ResourceKey).GetAwaiter().GetResult() ?? ResourceKey;
            }
            catch (InvalidOperationException)
            {
                // no service provider (e.g. outside a request)
                return ResourceKey;
            }
        }
    }
}

/// <summary>Keeps a bound string exactly as posted.</summary>
[AttributeUsage(AttributeTargets.Property)]
public sealed class NoTrimAttribute : Attribute
{
}

/// <summary>Trims bound strings unless the property carries [NoTrim].</summary>
public class NopStringModelBinderProvider : IModelBinderProvider
{
    public IModelBinder GetBinder(ModelBinderProviderContext context)
    {
        if (context.Metadata.ModelType != typeof(string) ||
            context.Metadata is DefaultModelMetadata { Attributes.PropertyAttributes: var attributes } && attributes?.OfType<NoTrimAttribute>().Any() == true)
            return null;

        return new TrimmingModelBinder(new SimpleTypeModelBinder(typeof(string), context.Services.GetRequiredService<ILoggerFactory>()));
    }

    private class TrimmingModelBinder(IModelBinder inner) : IModelBinder
    {
        public async Task BindModelAsync(ModelBindingContext bindingContext)
        {
            await inner.BindModelAsync(bindingContext);
            if (bindingContext.Result.IsModelSet && bindingContext.Result.Model is string value)
                bindingContext.Result = ModelBindingResult.Success(value.Trim());
        }
    }
}
