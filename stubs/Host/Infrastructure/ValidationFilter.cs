// Part of the stand-in host: validates the action arguments with their FluentValidation validators before the action, as nopCommerce does.
using FluentValidation;
using Microsoft.AspNetCore.Mvc.Filters;

namespace FnacDarty.Host.Infrastructure;

/// <summary>
/// Resolves an IValidator&lt;T&gt; for each action argument, validates it and adds the errors to the model state
/// </summary>
public class ValidationFilter : IAsyncActionFilter
{
    /// <summary>
    /// Called before the action executes
    /// </summary>
    public async Task OnActionExecutionAsync(ActionExecutingContext context, ActionExecutionDelegate next)
    {
        foreach (var argument in context.ActionArguments.Values.Where(value => value is not null))
        {
            var modelType = argument.GetType();
            if (modelType.IsPrimitive || modelType == typeof(string))
                continue;

            if (context.HttpContext.RequestServices.GetService(typeof(IValidator<>).MakeGenericType(modelType)) is not IValidator validator)
                continue;

            var validationContext = (IValidationContext)Activator.CreateInstance(typeof(ValidationContext<>).MakeGenericType(modelType), argument);
            var result = await validator.ValidateAsync(validationContext);
            foreach (var error in result.Errors)
                context.ModelState.AddModelError(error.PropertyName, error.ErrorMessage);
        }

        await next();
    }
}
