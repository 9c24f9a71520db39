/*
 * Validates the plugin configuration form before it is saved. Each rule checks one field and
 * reports its error through a localized resource message. The log mode must be one of the defined
 * FnacDartyLogMode values. The retention periods may be zero, but the attempt and per-run limits
 * must be at least one. The store URL is optional but must be an absolute http or https address
 * when given.
 */
using FluentValidation;
using MelveVo.Plugin.Marketplace.FnacDarty.Areas.Admin.Models;
using MelveVo.Plugin.Marketplace.FnacDarty.Domain;
using Nop.Services.Localization;
using Nop.Web.Framework.Validators;

namespace MelveVo.Plugin.Marketplace.FnacDarty.Areas.Admin.Validators;

/// <summary>
/// Validator for <see cref="ConfigurationModel"/>
/// </summary>
public class ConfigurationValidator : BaseNopValidator<ConfigurationModel>
{
    public ConfigurationValidator(ILocalizationService localizationService)
    {
        // Enum.IsDefined accepts only the declared values 10, 20, 30 and 40, so an id such as 25
        // is rejected.
        RuleFor(x => x.LogModeId)
            .Must(id => Enum.IsDefined(typeof(FnacDartyLogMode), id))
            .WithMessageAwait(localizationService.GetResourceAsync("Admin.FnacDarty.Fields.LogMode.Invalid"));

        // Zero passes this rule; the settings treat 0 or less as keeping the log forever.
        RuleFor(x => x.LogRetentionDays).GreaterThanOrEqualTo(0)
            .WithMessageAwait(localizationService.GetResourceAsync("Admin.FnacDarty.Fields.LogRetentionDays.Range"));

        RuleFor(x => x.PiiRetentionDays).GreaterThanOrEqualTo(0)
            .WithMessageAwait(localizationService.GetResourceAsync("Admin.FnacDarty.Fields.PiiRetentionDays.Range"));

        // A value of at least 1 is required, so each offer or shipment is attempted at least once
        // before it is abandoned.
        RuleFor(x => x.MaxAttempts).GreaterThanOrEqualTo(1)
            .WithMessageAwait(localizationService.GetResourceAsync("Admin.FnacDarty.Fields.MaxAttempts.Range"));

        RuleFor(x => x.OffersPerRun).GreaterThanOrEqualTo(1)
            .WithMessageAwait(localizationService.GetResourceAsync("Admin.FnacDarty.Fields.OffersPerRun.Range"));

        RuleFor(x => x.PriceStockPerRun).GreaterThanOrEqualTo(1)
            .WithMessageAwait(localizationService.GetResourceAsync("Admin.FnacDarty.Fields.PriceStockPerRun.Range"));

        // Blank input skips the check. Otherwise the trimmed text must parse as an absolute URI
        // with an http or https scheme, so a bare host name without a scheme fails.
        RuleFor(x => x.StoreUrl)
            .Must(url => Uri.TryCreate(url?.Trim(), UriKind.Absolute, out var uri) && (uri.Scheme == Uri.UriSchemeHttps || uri.Scheme == Uri.UriSchemeHttp))
                .When(x => !string.IsNullOrWhiteSpace(x.StoreUrl))
                .WithMessageAwait(localizationService.GetResourceAsync("Admin.FnacDarty.Fields.StoreUrl.Invalid"));
    }
}
