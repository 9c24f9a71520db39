/*
 * Renders the Fnac Darty panel on the admin product edit page. It returns empty content unless the
 * zone, the product model, the permission, the stored product and at least one active account are
 * all present. Whether any EAN exists is worked out once; then, for each active account, the
 * stored offers are loaded and turned into offer models, or, when there are none, the first
 * failing eligibility rule is stored as a resource key. The current customer's hide preference is
 * passed to the view through ViewBag.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using MelveVo.Plugin.Marketplace.FnacDarty.Areas.Admin.Factories;
using MelveVo.Plugin.Marketplace.FnacDarty.Areas.Admin.Models;
using MelveVo.Plugin.Marketplace.FnacDarty.Domain;
using MelveVo.Plugin.Marketplace.FnacDarty.Services;
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Services.Catalog;
using Nop.Services.Common;

using Nop.Services.Security;
using Nop.Services.Stores;
using Nop.Web.Framework.Components;
using Nop.Web.Framework.Infrastructure;
using Nop.Web.Areas.Admin.Models.Catalog;

namespace MelveVo.Plugin.Marketplace.FnacDarty.Areas.Admin.Components;

/// <summary>
/// Marketplace part of the product edit page. Displays the offers of the product for each active account,
/// or the reason why the product can't be offered on that account.
/// </summary>
public class FnacDartyProductPanelViewComponent : NopViewComponent
{
    protected readonly IGenericAttributeService _genericAttributeService;
    protected readonly IPermissionService _permissionService;
    protected readonly IProductAttributeService _productAttributeService;
    protected readonly IProductService _productService;
    protected readonly IStoreMappingService _storeMappingService;
    protected readonly IWorkContext _workContext;
    protected readonly FnacDartyAccountService _accountService;
    protected readonly FnacDartyLogService _logService;
    protected readonly FnacDartyModelFactory _modelFactory;
    protected readonly FnacDartyOfferBuilder _offerBuilder;
    protected readonly FnacDartyOfferService _offerService;

    public FnacDartyProductPanelViewComponent(IGenericAttributeService genericAttributeService,
        IPermissionService permissionService,
        IProductAttributeService productAttributeService,
        IProductService productService,
        IStoreMappingService storeMappingService,
        IWorkContext workContext,
        FnacDartyAccountService accountService,
        FnacDartyLogService logService,
        FnacDartyModelFactory modelFactory,
        FnacDartyOfferBuilder offerBuilder,
        FnacDartyOfferService offerService)
    {
        _genericAttributeService = genericAttributeService;
        _permissionService = permissionService;
        _productAttributeService = productAttributeService;
        _productService = productService;
        _storeMappingService = storeMappingService;
        _workContext = workContext;
        _accountService = accountService;
        _logService = logService;
        _modelFactory = modelFactory;
        _offerBuilder = offerBuilder;
        _offerService = offerService;
    }

    /// <summary>
    /// Invoke the view component and display product decoration in admin.
    /// </summary>
    /// <param name="widgetZone">Zone where the component is displayed (product section)</param>
    /// <param name="additionalData">Additional data has the current product</param>
    /// <returns>View component to be displayed</returns>
    public async Task<IViewComponentResult> InvokeAsync(string widgetZone, object additionalData)
    {
        // Only the product details block of a saved product is handled; an Id of 0 means the
        // product has not been stored yet.
        if (!widgetZone.Equals(AdminWidgetZones.ProductDetailsBlock) ||
            additionalData is not ProductModel productModel || productModel.Id == 0)
            return Content(string.Empty);

        if (!await _permissionService.AuthorizeAsync(FnacDartyDefaults.Permission))
            return Content(string.Empty);

        var product = await _productService.GetProductByIdAsync(productModel.Id);
        // Only active accounts get a section; if none remain, or the product can't be loaded,
        // nothing is rendered.
        var accounts = (await _accountService.GetAllAccountsAsync(false))
            .Where(account => account.Active)
            .ToList();
        if (product == null || !accounts.Any())
            return Content(string.Empty);

        var model = new ProductPanelModel
        {
            ProductId = product.Id,
            ProductName = product.Name,
            LogCount = await _logService.CountByProductAsync(product.Id)
        };

        var combinations = await _productAttributeService.GetAllProductAttributeCombinationsAsync(product.Id);
        // With attribute combinations, an EAN on any single combination is enough; without
        // combinations the product's own EAN is checked. This does not depend on the account, so
        // it is computed once before the loop.
        var hasEan = combinations.Any()
            ? combinations.Any(combination => !string.IsNullOrEmpty(_offerBuilder.GetEan(product, combination)))
            : !string.IsNullOrEmpty(_offerBuilder.GetEan(product, null));

        foreach (var account in accounts)
        {
            var offers = await _offerService.GetOffersByProductAsync(product.Id, account.Id);
            var accountModel = new ProductPanelAccountModel
            {
                AccountId = account.Id,
                AccountName = FnacDartyModelFactory.GetAccountDisplayName(account),
                UseSandbox = account.UseSandbox
            };

            // Eligibility is only evaluated when the account has no offers, so existing offers are
            // still listed even if the product would now be ineligible.
            if (!offers.Any())
            {
                // Checks run in this order and only the first failing one is kept; when all pass,
                // IneligibilityReason stays unset.
                if (product.Deleted || product.ProductType != ProductType.SimpleProduct)
                    accountModel.IneligibilityReason = "Plugins.Marketplace.FnacDarty.Admin.Catalog.Offer.Eligibility.Type";
                else if (!await _storeMappingService.AuthorizeAsync(product, account.StoreId))
                    accountModel.IneligibilityReason = "Plugins.Marketplace.FnacDarty.Admin.Catalog.Offer.Eligibility.Store";
                else if (!hasEan)
                    accountModel.IneligibilityReason = "Plugins.Marketplace.FnacDarty.Admin.Catalog.Offer.Eligibility.Ean";
                else if (string.IsNullOrEmpty(_offerBuilder.GetProductKey(account, product)))
                    accountModel.IneligibilityReason = "Plugins.Marketplace.FnacDarty.Admin.Catalog.Offer.Eligibility.EanCustomAttribute";
            }

            foreach (var offer in offers)
                accountModel.Offers.Add(await _modelFactory.PrepareOfferModelAsync(offer, product));

            model.Accounts.Add(accountModel);
        }

        // Read per customer; GetAttributeAsync returns false when the attribute was never saved,
        // so the block is shown by default.
        ViewBag.HideComponent = await _genericAttributeService.GetAttributeAsync<bool>(await _workContext.GetCurrentCustomerAsync(), FnacDartyDefaults.HideProductBlock);
        return View("~/Plugins/Marketplace.FnacDarty/Areas/Admin/Views/Main.cshtml", model);
    }
}
