using FluentValidation;
using Nop.Services.Localization;
using Nop.Web.Framework.Validators;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Areas.Admin.Validators;

/// <summary>
/// Validates <see cref="Models.RedirectModel"/>: a redirect needs the old path it answers.
/// </summary>
public class RedirectValidator : BaseNopValidator<Models.RedirectModel>
{
    public RedirectValidator(ILocalizationService localizationService)
    {
        RuleFor(x => x.SourcePath)
            .NotEmpty()
            .WithMessageAwait(localizationService.GetResourceAsync(
                    OpenCartMigrationDefaults.ResourcePrefix + "Redirects.Fields.SourcePath.Required"));
    }
}
