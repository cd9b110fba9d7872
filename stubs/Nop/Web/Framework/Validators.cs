// Stand-in for nopCommerce's Nop.Web.Framework.Validators: FluentValidation base class, plus the filter that runs IValidator<T> on action arguments.
using FluentValidation;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.DependencyInjection;

namespace Nop.Web.Framework.Validators;

public abstract class BaseNopValidator<TModel> : AbstractValidator<TModel> where TModel : class
{
}

public static class ValidatorExtensions
{
    /// <summary>Uses the awaited text (e.g. a localized resource) as the error message.</summary>
    public static IRuleBuilderOptions<T, TProperty> WithMessageAwait<T, TProperty>(this IRuleBuilderOptions<T, TProperty> rule,
        Task<string> errorMessage) => rule.WithMessage(errorMessage.GetAwaiter().GetResult());
}

/// <summary>Validates every action argument that has a registered IValidator&lt;T&gt; and puts the errors into ModelState.</summary>
public class FluentValidationActionFilter : IAsyncActionFilter
{
    public async Task OnActionExecutionAsync(ActionExecutingContext context, ActionExecutionDelegate next)
    {
        foreach (var argument in context.ActionArguments.Values.Where(a => a is not null))
        {
            var validatorType = typeof(IValidator<>).MakeGenericType(argument.GetType());
            if (context.HttpContext.RequestServices.GetService(validatorType) is not IValidator validator)
                continue;

            var result = await validator.ValidateAsync(new ValidationContext<object>(argument), context.HttpContext.RequestAborted);
            foreach (var error in result.Errors)
                context.ModelState.AddModelError(error.PropertyName, error.ErrorMessage);
        }

        await next();
    }
}
