/*
 * Checks an account settings model before it is saved and reports each failure with a localized
 * message. The constructor registers one rule chain per property. Under the library's default
 * behavior, each failing validator in a chain adds its own error. A When condition attached after
 * several validators gates all of the validators before it in that chain, not just the last one.
 */
using System;
using System.Linq;
using FluentValidation;
using MelveVo.Plugin.Marketplace.FnacDarty.Areas.Admin.Models;
using Nop.Services.Localization;
using Nop.Web.Framework.Validators;

namespace MelveVo.Plugin.Marketplace.FnacDarty.Areas.Admin.Validators;

/// <summary>
/// Validator for <see cref="AccountModel"/>
/// </summary>
public class AccountValidator : BaseNopValidator<AccountModel>
{
    /// <summary>
    /// Matches the hyphenated 8-4-4-4-12 hexadecimal form in either letter case, allowing
    /// surrounding whitespace; for example " 0a1B2c3d-0000-1111-2222-333344445555 " passes.
    /// </summary>
    const string GuidRegex = @"^\s*[0-9a-fA-F]{8}-[0-9a-fA-F]{4}-[0-9a-fA-F]{4}-[0-9a-fA-F]{4}-[0-9a-fA-F]{12}\s*$";

    public AccountValidator(ILocalizationService localizationService)
    {
        RuleFor(x => x.Name).NotEmpty().WithMessageAwait(localizationService.GetResourceAsync("Admin.Fields.Name.Required"));

        RuleFor(x => x.StoreId).GreaterThan(0).WithMessageAwait(localizationService.GetResourceAsync("Admin.FnacDarty.Fields.StoreId.Required"));

        // NotEmpty rejects null or blank input, and Matches then checks the format. Both
        // validators report the same resource message.
        RuleFor(x => x.PartnerId)
            .NotEmpty().WithMessageAwait(localizationService.GetResourceAsync("Admin.FnacDarty.Fields.PartnerId.Required"))
            .Matches(GuidRegex).WithMessageAwait(localizationService.GetResourceAsync("Admin.FnacDarty.Fields.PartnerId.Required"));

        RuleFor(x => x.ShopId)
            .NotEmpty().WithMessageAwait(localizationService.GetResourceAsync("Admin.FnacDarty.Fields.ShopId.Required"))
            .Matches(GuidRegex).WithMessageAwait(localizationService.GetResourceAsync("Admin.FnacDarty.Fields.ShopId.Required"));

        // The When gates only NotEmpty, so a key may be left blank once one is already stored.
        // MaximumLength(100) still applies on every submission.
        RuleFor(x => x.ApiKey)
            .NotEmpty()
            .When(x => !x.HasApiKey)
                .WithMessageAwait(localizationService.GetResourceAsync("Admin.FnacDarty.Fields.ApiKey.Required"))
            .MaximumLength(100)
                .WithMessageAwait(localizationService.GetResourceAsync("Admin.FnacDarty.Fields.ApiKey.MaxLength"));

        RuleFor(x => x.CustomApiUrl)
            .MaximumLength(400).WithMessageAwait(localizationService.GetResourceAsync("Admin.FnacDarty.Fields.CustomApiUrl.MaxLength"))
            .Must(url => Uri.TryCreate(url?.Trim(), UriKind.Absolute, out var uri) && (uri.Scheme == Uri.UriSchemeHttps || uri.Scheme == Uri.UriSchemeHttp))
                .When(x => !string.IsNullOrWhiteSpace(x.CustomApiUrl))
                .WithMessageAwait(localizationService.GetResourceAsync("Admin.FnacDarty.Fields.CustomApiUrl.MaxLength"));

        RuleFor(x => x.ReferencePrefix).MaximumLength(50).WithMessageAwait(localizationService.GetResourceAsync("Admin.FnacDarty.Fields.ReferencePrefix.MaxLength"));

        RuleFor(x => x.ProductState)
            .Must(state => FnacDartyDefaults.ProductStates.ContainsKey(state))
            .WithMessageAwait(localizationService.GetResourceAsync("Admin.FnacDarty.Fields.ProductState.Invalid"));

        RuleFor(x => x.OfferDescription).MaximumLength(FnacDartyDefaults.MaxDescriptionLength)
            .WithMessageAwait(localizationService.GetResourceAsync("Admin.FnacDarty.Fields.OfferDescription.MaxLength"));

        RuleFor(x => x.LogisticTypeId).MaximumLength(255)
            .WithMessageAwait(localizationService.GetResourceAsync("Admin.FnacDarty.Fields.LogisticTypeId.MaxLength"));

        // A null value skips the check; otherwise it must be between 0 and 365 inclusive.
        RuleFor(x => x.TimeToShip)
            .InclusiveBetween(0, 365)
                .When(x => x.TimeToShip.HasValue)
                .WithMessageAwait(localizationService.GetResourceAsync("Admin.FnacDarty.Fields.TimeToShip.Invalid"));

        // The bounds are inclusive decimals, so -90 and 1000 both pass, while -90.01 fails.
        RuleFor(x => x.PriceMarkupPercent)
            .InclusiveBetween(-90m, 1000m)
            .WithMessageAwait(localizationService.GetResourceAsync("Admin.FnacDarty.Fields.PriceMarkupPercent.Range"));

        RuleFor(x => x.StockReserve).GreaterThanOrEqualTo(0)
            .WithMessageAwait(localizationService.GetResourceAsync("Admin.FnacDarty.Fields.StockReserve.Range"));

        RuleFor(x => x.MaxStock).GreaterThanOrEqualTo(0)
            .WithMessageAwait(localizationService.GetResourceAsync("Admin.FnacDarty.Fields.MaxStock.Range"));

        RuleFor(x => x.DefaultStock).InclusiveBetween(0, FnacDartyDefaults.MaxQuantity)
            .WithMessageAwait(localizationService.GetResourceAsync("Admin.FnacDarty.Fields.DefaultStock.Range"));

        // The When covers NotEmpty and IsEmailAddress. An empty address is accepted only while
        // ImportOrders is false, and any non-blank value must be a valid email.
        RuleFor(x => x.VirtualCustomerEmail)
            .NotEmpty()
                .WithMessageAwait(localizationService.GetResourceAsync("Admin.FnacDarty.Fields.VirtualCustomerEmail.Required"))
            .IsEmailAddress()
                .When(x => x.ImportOrders || !string.IsNullOrWhiteSpace(x.VirtualCustomerEmail))
                .WithMessageAwait(localizationService.GetResourceAsync("Admin.FnacDarty.Fields.VirtualCustomerEmail.Required"));

        RuleFor(x => x.RefundReason)
            .Must(reason => FnacDartyDefaults.RefundReasons.Contains(reason))
            .WithMessageAwait(localizationService.GetResourceAsync("Admin.FnacDarty.Fields.RefundReason.Invalid"));

        // Blank values pass. Otherwise the trimmed value must be exactly three ASCII letters of
        // any case, so " fra " passes and "FR" or "FR1" fail.
        RuleFor(x => x.DispatchCountryCode)
            .Must(code => string.IsNullOrWhiteSpace(code) || (code.Trim().Length == 3 && code.Trim().All(char.IsAsciiLetter)))
            .WithMessageAwait(localizationService.GetResourceAsync("Admin.FnacDarty.Fields.DispatchCountryCode.Invalid"));

        // A carrier code is required only when UploadShipments is set, but the 50-character limit
        // applies whenever a value is given.
        RuleFor(x => x.DefaultCarrierCode)
            .NotEmpty()
                .When(x => x.UploadShipments)
                .WithMessageAwait(localizationService.GetResourceAsync("Admin.FnacDarty.Fields.DefaultCarrierCode.Required"))
            .MaximumLength(50)
            .WithMessageAwait(localizationService.GetResourceAsync("Admin.FnacDarty.Fields.DefaultCarrierCode.Required"));
    }
}
