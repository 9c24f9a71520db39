// Stand-in for nopCommerce (Nop.Web.Framework.Validators): validator base and rule helpers.
using FluentValidation;
using Nop.Core;

namespace Nop.Web.Framework.Validators;

public abstract class BaseNopValidator<TModel> : AbstractValidator<TModel> { }

public static class ValidatorExtensions
{
    /// <summary>Message taken from a (localized) text still being produced</summary>
    public static IRuleBuilderOptions<T, TProperty> WithMessageAwait<T, TProperty>(this IRuleBuilderOptions<T, TProperty> rule, Task<string> errorMessage) =>
        rule.WithMessage(_ => errorMessage.GetAwaiter().GetResult());

    /// <summary>Empty, or a valid email address</summary>
    public static IRuleBuilderOptions<T, string> IsEmailAddress<T>(this IRuleBuilder<T, string> ruleBuilder) =>
        ruleBuilder.Must(email => string.IsNullOrEmpty(email) || CommonHelper.IsValidEmail(email));
}
