/*
 * Manages the marketplace offers of an account in the admin area. List and OfferList search offers
 * through SearchOffersAsync, which passes a zero status or category as null and fetches the
 * products for the rows in one batch. AddProducts and AddProductList page through store products
 * and flag those already offered to the account. The post actions pass the selected ids, or one
 * product, to FnacDartyManager and report its result through NotifyRunResultAsync or a formatted
 * count. They then return through RedirectBack, which follows a local return URL and otherwise
 * opens the account's offer list.
 */
using MelveVo.Plugin.Marketplace.FnacDarty.Areas.Admin.Factories;
using MelveVo.Plugin.Marketplace.FnacDarty.Areas.Admin.Models;
using MelveVo.Plugin.Marketplace.FnacDarty.Domain;
using MelveVo.Plugin.Marketplace.FnacDarty.Services;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Services;
using Nop.Services.Catalog;
using Nop.Services.Common;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Web.Areas.Admin.Controllers;
using Nop.Web.Framework.Models.Extensions;
using Nop.Web.Framework.Mvc.Filters;

namespace MelveVo.Plugin.Marketplace.FnacDarty.Areas.Admin.Controllers;

/// <summary>
/// Admin controller of the offers: search, add products to the queue, actions on the selected offers
/// </summary>
public class FnacDartyOfferController : BaseAdminController
{
    #region Fields

    /// <summary>
    /// Number of rows of the grids rendered by the list pages
    /// </summary>
    protected const int GridPageSize = 25;

    /// <summary>
    /// The category service feeds the category filter. The product service loads the product rows
    /// and the products behind the offers.
    /// </summary>
    protected readonly ICategoryService _categoryService;
    protected readonly IGenericAttributeService _genericAttributeService;
    protected readonly ILocalizationService _localizationService;
    protected readonly INotificationService _notificationService;
    protected readonly IProductService _productService;
    protected readonly IWorkContext _workContext;
    protected readonly FnacDartyManager _fnacDartyManager;
    protected readonly FnacDartyModelFactory _modelFactory;
    protected readonly FnacDartyOfferService _offerService;

    #endregion

    #region Ctor

    public FnacDartyOfferController(ICategoryService categoryService,
        IGenericAttributeService genericAttributeService,
        ILocalizationService localizationService,
        INotificationService notificationService,
        IProductService productService,
        IWorkContext workContext,
        FnacDartyManager fnacDartyManager,
        FnacDartyModelFactory modelFactory,
        FnacDartyOfferService offerService)
    {
        _categoryService = categoryService;
        _genericAttributeService = genericAttributeService;
        _localizationService = localizationService;
        _notificationService = notificationService;
        _productService = productService;
        _workContext = workContext;
        _fnacDartyManager = fnacDartyManager;
        _modelFactory = modelFactory;
        _offerService = offerService;
    }

    #endregion

    #region Utilities

    /// <summary>
    /// Prepare the select list of the categories, with an "all" item first
    /// </summary>
    /// <param name="items">Items to fill</param>
    /// <param name="categoryId">Selected category identifier</param>
    protected async Task PrepareCategoriesAsync(IList<SelectListItem> items, int categoryId)
    {
        // The All item has value 0, which the search helpers pass on as no category. It is not
        // marked selected, so with category 0 the list shows its first item.
        items.Add(new SelectListItem(await _localizationService.GetResourceAsync($"{FnacDartyDefaults.ResourcePrefix}.Common.All"), "0"));
        // Hidden categories are listed too, and the category with the given id is marked selected.
        foreach (var category in await _categoryService.GetAllCategoriesAsync(showHidden: true))
            items.Add(new SelectListItem(category.Name, category.Id.ToString(), category.Id == categoryId));
    }

    /// <summary>
    /// Search the offers and prepare the models of a page
    /// </summary>
    /// <param name="searchModel">Search model</param>
    /// <param name="pageIndex">Page index</param>
    /// <param name="pageSize">Page size</param>
    /// <returns>Page of offers and their models</returns>
    protected async Task<(IPagedList<FnacDartyOffer> Offers, IList<OfferModel> Models)> SearchOffersAsync(OfferSearchModel searchModel, int pageIndex, int pageSize)
    {
        // A status or category of 0 or less is passed as null rather than as a value. The index is
        // clamped to at least 0 and the size to at least 1.
        var offers = await _offerService.SearchOffersAsync(searchModel.AccountId,
            searchModel.StatusId > 0 ? searchModel.StatusId : null,
            searchModel.SearchText,
            searchModel.CategoryId > 0 ? searchModel.CategoryId : null,
            Math.Max(pageIndex, 0), Math.Max(pageSize, 1));

        // All products of the page come from one query on the distinct ids. An offer whose product
        // is not found gets null, which is passed to the factory as is.
        var products = (await _productService.GetProductsByIdsAsync(offers.Select(offer => offer.ProductId).Distinct().ToArray()))
            .ToDictionary(product => product.Id);

        var models = new List<OfferModel>();
        foreach (var offer in offers)
            models.Add(await _modelFactory.PrepareOfferModelAsync(offer, products.GetValueOrDefault(offer.ProductId)));

        return (offers, models);
    }

    /// <summary>
    /// Notify the result of a manager run
    /// </summary>
    /// <param name="result">Run result</param>
    /// <param name="action">Name of the run, suffix of its result resource</param>
    protected async Task NotifyRunResultAsync(FnacDartyRunResult result, string action)
    {
        // The key is the TestDataPlugin admin prefix, then RunResult and the action name, e.g.
        // RunResult.UploadSelected. The factory decides whether the result counts as success.
        var (text, success) = await _modelFactory.FormatRunResultAsync(result, $"{TestDataPlugin.AdminResourcePrefix}RunResult.{action}");
        if (success)
            _notificationService.SuccessNotification(text);
        else
            _notificationService.ErrorNotification(text);
    }

    /// <summary>
    /// Go back to the local page the action was posted from, or to the offer list of the account
    /// </summary>
    /// <param name="accountId">Account identifier</param>
    /// <param name="returnUrl">Local URL to return to</param>
    protected IActionResult RedirectBack(int accountId, string returnUrl)
    {
        // A non-empty local URL is followed. Otherwise, including every call that passes null, the
        // offer list opens with the account id as route value.
        if (!string.IsNullOrEmpty(returnUrl) && Url.IsLocalUrl(returnUrl))
            return Redirect(returnUrl);

        return RedirectToAction("List", new { accountId });
    }

    #endregion

    #region Offers

    [CheckPermission(FnacDartyPermissionProvider.ManageOffers)]
    public async Task<IActionResult> List(OfferSearchModel searchModel, int pageIndex = 0)
    {
        searchModel.SetGridPageSize();
        // The identifier returned by the factory replaces the posted one, and the search below
        // filters on it.
        searchModel.AccountId = await _modelFactory.PrepareAccountsAsync(searchModel.AvailableAccounts, searchModel.AccountId);

        await _modelFactory.PrepareEnumFilterAsync<FnacDartyOfferStatus>(searchModel.AvailableStatuses, searchModel.StatusId);
        await PrepareCategoriesAsync(searchModel.AvailableCategories, searchModel.CategoryId);

        // The first page is rendered on the server with GridPageSize rows; later pages come from
        // OfferList.
        var (offers, models) = await SearchOffersAsync(searchModel, pageIndex, GridPageSize);
        ViewBag.Offers = offers;
        ViewBag.Rows = models;
        ViewBag.HideSearchBlock = await _genericAttributeService.GetAttributeAsync<bool>(await _workContext.GetCurrentCustomerAsync(), FnacDartyDefaults.HideOfferSearchBlock);

        return View($"{FnacDartyDefaults.ViewPath}/Offer/List.cshtml", searchModel);
    }

    [HttpPost]
    [CheckPermission(FnacDartyPermissionProvider.ManageOffers)]
    public async Task<IActionResult> OfferList(OfferSearchModel searchModel)
    {
        // Grid pages are 1-based, so Page 1 becomes index 0.
        var (offers, models) = await SearchOffersAsync(searchModel, searchModel.Page - 1, searchModel.PageSize);
        // The rows are already built. The factory lambda only exposes the finished list as an
        // async sequence.
        var model = await new OfferListModel().PrepareToGridAsync(searchModel, offers, () => models.SelectAwait(item => ValueTask.FromResult(item)));

        return Json(model);
    }

    [HttpPost]
    [CheckPermission(FnacDartyPermissionProvider.ManageOffers)]
    public async Task<IActionResult> UploadSelected(int accountId, ICollection<int> selectedIds)
    {
        // A missing selection is passed as an empty list, and the manager's result decides what is
        // reported. The three actions below follow the same pattern.
        await NotifyRunResultAsync(await _fnacDartyManager.UploadOffersNowAsync(selectedIds?.ToList() ?? new List<int>()), "UploadSelected");
        // With a null return URL, this always goes back to the account's offer list.
        return RedirectBack(accountId, null);
    }

    [HttpPost]
    [CheckPermission(FnacDartyPermissionProvider.ManageOffers)]
    public async Task<IActionResult> RefreshSelected(int accountId, ICollection<int> selectedIds)
    {
        await NotifyRunResultAsync(await _fnacDartyManager.RefreshOffersNowAsync(selectedIds?.ToList() ?? new List<int>()), "RefreshSelected");
        return RedirectBack(accountId, null);
    }

    [HttpPost]
    [CheckPermission(FnacDartyPermissionProvider.ManageOffers)]
    public async Task<IActionResult> RemoveSelected(int accountId, ICollection<int> selectedIds)
    {
        await NotifyRunResultAsync(await _fnacDartyManager.RemoveOffersAsync(selectedIds?.ToList() ?? new List<int>()), "RemoveSelected");
        return RedirectBack(accountId, null);
    }

    [HttpPost]
    [CheckPermission(FnacDartyPermissionProvider.ManageOffers)]
    public async Task<IActionResult> SyncPriceStockSelected(int accountId, ICollection<int> selectedIds)
    {
        await NotifyRunResultAsync(await _fnacDartyManager.SyncPriceStockNowAsync(selectedIds?.ToList() ?? new List<int>()), "SyncPriceStockSelected");
        return RedirectBack(accountId, null);
    }

    [HttpPost]
    [CheckPermission(FnacDartyPermissionProvider.ManageOffers)]
    public async Task<IActionResult> RetryFailed(int accountId)
    {
        // The count of offers set up for retry fills the placeholder of the confirmation text. It
        // is shown as success even when it is 0.
        var count = await _offerService.RetryFailedOffersAsync(accountId);
        _notificationService.SuccessNotification(string.Format(await _localizationService.GetResourceAsync($"{FnacDartyDefaults.ResourcePrefix}.Offers.RetryFailed.Done"), count));

        return RedirectBack(accountId, null);
    }

    [HttpPost]
    [CheckPermission(FnacDartyPermissionProvider.ManageOffers)]
    public async Task<IActionResult> CataloguePass(int accountId)
    {
        // A non-empty error replaces the summary. Otherwise the four counts fill the placeholders
        // in the order refreshed, linked, removed, unknown.
        var (refreshed, linked, removed, unknown, error) = await _fnacDartyManager.CataloguePassAsync(accountId);
        if (!string.IsNullOrEmpty(error))
            _notificationService.ErrorNotification(error);
        else
            _notificationService.SuccessNotification(string.Format(await _localizationService.GetResourceAsync($"{FnacDartyDefaults.ResourcePrefix}.Offers.CataloguePass.Done"),
                refreshed, linked, removed, unknown));

        return RedirectBack(accountId, null);
    }

    [HttpPost]
    [CheckPermission(FnacDartyPermissionProvider.ManageOffers)]
    public async Task<IActionResult> UploadProduct(int accountId, int productId, string returnUrl)
    {
        // Unlike the grid actions, this one can return to the posting page through returnUrl.
        await NotifyRunResultAsync(await _fnacDartyManager.UploadProductNowAsync(accountId, productId), "UploadProduct");
        return RedirectBack(accountId, returnUrl);
    }

    #endregion

    #region Add products

    /// <summary>
    /// Search the products that can be added to the offer queue of an account
    /// </summary>
    /// <param name="searchModel">Search model</param>
    /// <param name="pageIndex">Page index</param>
    /// <param name="pageSize">Page size</param>
    /// <returns>Page of products and their models</returns>
    protected async Task<(IPagedList<Product> Products, IList<AddProductModel> Models)> SearchProductsAsync(AddProductSearchModel searchModel, int pageIndex, int pageSize)
    {
        // Hidden products are included, and a category of 0 passes null to the search. The index
        // is clamped to at least 0 and the size to at least 1.
        var products = await _productService.SearchProductsAsync(Math.Max(pageIndex, 0), Math.Max(pageSize, 1),
            searchModel.SearchCategoryId > 0 ? new List<int> { searchModel.SearchCategoryId } : null,
            searchModel.SearchProductName, showHidden: true);
        // Offered ids are checked in one call, only for the products of this page.
        var offered = await _offerService.GetOfferedProductIdsAsync(searchModel.AccountId, products.Select(product => product.Id).ToList());

        // IsOffered marks products already offered to the account. The list is materialized so the
        // grid gets finished models.
        IList<AddProductModel> models = products.Select(product => new AddProductModel
        {
            Id = product.Id,
            Name = product.Name,
            Sku = product.Sku,
            Gtin = product.Gtin,
            Published = product.Published,
            IsOffered = offered.Contains(product.Id)
        }).ToList();

        return (products, models);
    }

    [CheckPermission(FnacDartyPermissionProvider.ManageOffers)]
    public async Task<IActionResult> AddProducts(AddProductSearchModel searchModel, int pageIndex = 0)
    {
        searchModel.SetGridPageSize();
        // The category filter keeps the posted selection.
        await PrepareCategoriesAsync(searchModel.AvailableCategories, searchModel.SearchCategoryId);

        // The first page of products is handed to the view through ViewBag.
        var (products, models) = await SearchProductsAsync(searchModel, pageIndex, GridPageSize);
        ViewBag.Products = products;
        ViewBag.Rows = models;

        return View($"{FnacDartyDefaults.ViewPath}/Offer/AddProducts.cshtml", searchModel);
    }

    [HttpPost]
    [CheckPermission(FnacDartyPermissionProvider.ManageOffers)]
    public async Task<IActionResult> AddProductList(AddProductSearchModel searchModel)
    {
        // Page is 1-based, so page 1 becomes index 0.
        var (products, models) = await SearchProductsAsync(searchModel, searchModel.Page - 1, searchModel.PageSize);
        var model = await new AddProductListModel().PrepareToGridAsync(searchModel, products, () => models.SelectAwait(item => ValueTask.FromResult(item)));

        return Json(model);
    }

    [HttpPost]
    [CheckPermission(FnacDartyPermissionProvider.ManageOffers)]
    public async Task<IActionResult> AddProducts(AddProductToOfferModel model)
    {
        // A missing selection becomes an empty list. The manager returns the number queued and a
        // list of error texts.
        var (queued, errors) = await _fnacDartyManager.EnqueueProductsAsync(model.AccountId, model.SelectedProductIds ?? new List<int>());

        // The queued count is always reported as success, even when it is 0. Any errors follow in
        // one notification, joined by line breaks.
        _notificationService.SuccessNotification(string.Format(await _localizationService.GetResourceAsync($"{FnacDartyDefaults.ResourcePrefix}.Offers.AddProducts.Done"), queued));
        if (errors.Any())
            _notificationService.ErrorNotification(string.Join(Environment.NewLine, errors));

        // Returns to the account's offer list, because no return URL is passed.
        return RedirectBack(model.AccountId, null);
    }

    #endregion
}
