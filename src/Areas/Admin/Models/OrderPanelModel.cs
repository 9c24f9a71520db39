/*
 * Carries one imported marketplace order's details to the admin order page, all as settable
 * properties. Labelled properties take their captions from the localized resource keys named in
 * NopResourceDisplayName. The unlabelled ones (ids, flags, counts, the next shipment attempt time)
 * hold values the page can use without a caption. Each status appears twice, as a numeric id and
 * as display text, and nothing in the record keeps the two in step.
 */
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Marketplace.FnacDarty.Areas.Admin.Models;

/// <summary>
/// As a record, two instances with equal property values compare equal; the base type adds an
/// entity Id alongside OrderId.
/// </summary>
public record OrderPanelModel : BaseNopEntityModel
{
    public int OrderId { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.FnacDarty.Order.Account")]
    public string? AccountName { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.FnacDarty.Order.FnacOrderId")]
    public string? FnacOrderId { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.FnacDarty.Order.Marketplace")]
    public string? Marketplace { get; set; }

    public bool UseSandbox { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.FnacDarty.Order.FnacState")]
    public string? FnacState { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.FnacDarty.Order.OrderPlaced")]
    public DateTime? OrderPlaced { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.FnacDarty.Order.AcceptedOn")]
    public DateTime? AcceptedOn { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.FnacDarty.Order.DeliveryMode")]
    public string? DeliveryMode { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.FnacDarty.Order.PickupStoreRef")]
    public int? PickupStoreRef { get; set; }

    public int ImportStatusId { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.FnacDarty.Order.ImportStatus")]
    public string? ImportStatus { get; set; }

    public int ShipmentStatusId { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.FnacDarty.Order.ShipmentStatus")]
    public string? ShipmentStatus { get; set; }

    public DateTime? NextShipmentAttemptOn { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.FnacDarty.Order.LastError")]
    public string? LastError { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.FnacDarty.Order.PiiDeletedOn")]
    public DateTime? PiiDeletedOn { get; set; }

    /// <summary>
    /// Starts as an empty list, so a view can loop over it without a null check when no lines are
    /// added.
    /// </summary>
    public IList<OrderPanelLineModel> Lines { get; set; } = new List<OrderPanelLineModel>();

    public bool CanSendShipments { get; set; }

    public int LogCount { get; set; }
}
