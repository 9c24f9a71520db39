/*
 * Renders a FnacDarty panel on the admin order details page for orders that came from the
 * FnacDarty marketplace. InvokeAsync returns empty content unless four conditions hold: the widget
 * zone is the order details block, the extra data is a saved order model, the user holds the
 * ManageFnacDarty permission, and a FnacDarty order record is linked to the order. It then loads
 * the seller account and order lines and builds an OrderPanelModel, converting stored UTC times to
 * the admin's time zone. The admin's hide-block preference goes to the view through ViewBag.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using MelveVo.Plugin.Marketplace.FnacDarty.Areas.Admin.Factories;
using MelveVo.Plugin.Marketplace.FnacDarty.Areas.Admin.Models;
using MelveVo.Plugin.Marketplace.FnacDarty.Domain;
using MelveVo.Plugin.Marketplace.FnacDarty.Services;
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Core.Domain.Customers;
using Nop.Services.Common;
using Nop.Services.Helpers;
using Nop.Services.Localization;
using Nop.Services.Security;
using Nop.Web.Areas.Admin.Models.Orders;
using Nop.Web.Framework.Components;
using Nop.Web.Framework.Infrastructure;

namespace MelveVo.Plugin.Marketplace.FnacDarty.Areas.Admin.Components;

/// <summary>FnacDarty panel on the admin order details page.</summary>
public class FnacDartyOrderPanelViewComponent : NopViewComponent
{
    #region Fields

    /// <summary>
    /// All services are injected through the constructor and only read in InvokeAsync, so the
    /// component keeps no state between calls.
    /// </summary>
    protected readonly IDateTimeHelper _dateTimeHelper;
    protected readonly IGenericAttributeService _genericAttributeService;
    protected readonly ILocalizationService _localizationService;
    protected readonly IPermissionService _permissionService;
    protected readonly IWorkContext _workContext;
    protected readonly FnacDartyAccountService _accountService;
    protected readonly FnacDartyLogService _logService;
    protected readonly FnacDartyModelFactory _modelFactory;
    protected readonly FnacDartyOrderService _fnacDartyOrderService;

    #endregion

    #region Ctor

    public FnacDartyOrderPanelViewComponent(IDateTimeHelper dateTimeHelper,
        IGenericAttributeService genericAttributeService,
        ILocalizationService localizationService,
        IPermissionService permissionService,
        IWorkContext workContext,
        FnacDartyAccountService accountService,
        FnacDartyLogService logService,
        FnacDartyModelFactory modelFactory,
        FnacDartyOrderService fnacDartyOrderService)
    {
        _dateTimeHelper = dateTimeHelper;
        _genericAttributeService = genericAttributeService;
        _localizationService = localizationService;
        _permissionService = permissionService;
        _workContext = workContext;
        _accountService = accountService;
        _logService = logService;
        _modelFactory = modelFactory;
        _fnacDartyOrderService = fnacDartyOrderService;
    }

    #endregion

    #region Methods

    /// <inheritdoc />
    public async Task<IViewComponentResult> InvokeAsync(string widgetZone, object additionalData)
    {
        // The component may be invoked for other admin widget zones, and in those it renders
        // nothing.
        if (!widgetZone.Equals(AdminWidgetZones.OrderDetailsBlock))
            return Content(string.Empty);

        // An order model with Id 0 has no stored order to match, so the panel is skipped.
        if (additionalData is not OrderModel orderModel || orderModel.Id == 0)
            return Content(string.Empty);

        // The permission check runs before any FnacDarty data is queried, so unauthorized admins
        // trigger no order lookups.
        if (!await _permissionService.AuthorizeAsync(FnacDartyPermissionProvider.ManageFnacDarty))
            return Content(string.Empty);

        // Orders without a FnacDarty record are not marketplace orders and get no panel.
        var fnacDartyOrder = await _fnacDartyOrderService.GetByOrderIdAsync(orderModel.Id);
        if (fnacDartyOrder is null)
            return Content(string.Empty);

        // The account can be null; the account name and marketplace then stay null, UseSandbox is
        // false, and CanSendShipments is false.
        var account = await _accountService.GetAccountByIdAsync(fnacDartyOrder.AccountId);
        // Lines are loaded by the FnacDarty order's own Id, not by the store order Id.
        var lines = await _fnacDartyOrderService.GetLinesAsync(fnacDartyOrder.Id);

        // UTC timestamps are converted only when present, so a missing value stays null in the
        // model. NextShipmentAttemptOn is also left null unless the shipment status is Failed.
        // Unit prices use the invariant culture, so 12.5 becomes "12.50" plus the currency code,
        // whatever the admin's culture. CanSendShipments short-circuits: the shipments permission
        // is checked only after the account allows uploads, the order is Imported and shipment is
        // not NotRequired.
        var model = new OrderPanelModel
        {
            Id = fnacDartyOrder.Id,
            OrderId = fnacDartyOrder.OrderId,
            AccountName = account is null ? null : FnacDartyModelFactory.GetAccountDisplayName(account),
            FnacOrderId = fnacDartyOrder.FnacOrderId,
            Marketplace = account is null ? null : FnacDartyManager.GetMarketplaceName(account),
            UseSandbox = account?.UseSandbox ?? false,
            FnacState = fnacDartyOrder.FnacState,
            OrderPlaced = fnacDartyOrder.OrderPlacedUtc.HasValue
                ? await _dateTimeHelper.ConvertToUserTimeAsync(fnacDartyOrder.OrderPlacedUtc.Value, DateTimeKind.Utc)
                : null,
            AcceptedOn = fnacDartyOrder.AcceptedOnUtc.HasValue
                ? await _dateTimeHelper.ConvertToUserTimeAsync(fnacDartyOrder.AcceptedOnUtc.Value, DateTimeKind.Utc)
                : null,
            DeliveryMode = await _modelFactory.GetDeliveryModeNameAsync(fnacDartyOrder.ShippingMethodCode),
            PickupStoreRef = fnacDartyOrder.PickupStoreRef,
            ImportStatusId = fnacDartyOrder.ImportStatusId,
            ImportStatus = await _localizationService.GetLocalizedEnumAsync(fnacDartyOrder.ImportStatus),
            ShipmentStatusId = fnacDartyOrder.ShipmentStatusId,
            ShipmentStatus = await _localizationService.GetLocalizedEnumAsync(fnacDartyOrder.ShipmentStatus),
            NextShipmentAttemptOn = fnacDartyOrder.NextShipmentAttemptOnUtc.HasValue && fnacDartyOrder.ShipmentStatus == FnacDartyShipmentStatus.Failed
                ? await _dateTimeHelper.ConvertToUserTimeAsync(fnacDartyOrder.NextShipmentAttemptOnUtc.Value, DateTimeKind.Utc)
                : null,
            LastError = fnacDartyOrder.LastError,
            PiiDeletedOn = fnacDartyOrder.PiiDeletedOnUtc.HasValue
                ? await _dateTimeHelper.ConvertToUserTimeAsync(fnacDartyOrder.PiiDeletedOnUtc.Value, DateTimeKind.Utc)
                : null,
            Lines = lines.Select(line => new OrderPanelLineModel
            {
                OrderDetailId = line.OrderDetailId,
                Reference = line.Reference,
                ProductName = line.ProductName,
                Quantity = line.Quantity,
                UnitPrice = line.UnitPrice.ToString("0.00", CultureInfo.InvariantCulture) + ' ' + FnacDartyDefaults.CurrencyCode,
                FnacState = line.FnacState,
                Decision = line.Decision,
                ShippedByPlugin = line.ShippedByPlugin,
                TrackingNumber = line.TrackingNumber,
                TrackingCompany = line.TrackingCompany,
                RefundedByPlugin = line.RefundedByPlugin
            }).ToList(),
            CanSendShipments = (account?.UploadShipments ?? false)
                && fnacDartyOrder.ImportStatus == FnacDartyOrderImportStatus.Imported
                && fnacDartyOrder.ShipmentStatus != FnacDartyShipmentStatus.NotRequired
                && await _permissionService.AuthorizeAsync(FnacDartyPermissionProvider.ManageFnacDartyShipments),
            LogCount = await _logService.CountByOrderAsync(fnacDartyOrder.OrderId)
        };

        // The hide flag is a generic attribute on the current customer, so each admin's choice
        // applies only to that admin.
        ViewBag.HideOrderBlock = await _genericAttributeService.GetAttributeAsync<bool>(
            await _workContext.GetCurrentCustomerAsync(), FnacDartyDefaults.HideOrderBlock);

        // The view is loaded by its full path under the plugin's common admin views root.
        return View(FnacDartyDefaults.CommonAdminViewsRoot + "OrderPanel.cshtml", model);
    }

    #endregion
}
