using System;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Marketplace.FnacDarty.Areas.Admin.Models;

/// <summary>
/// Admin grid row for a Fnac/Darty order.
/// </summary>
public record FnacDartyOrderModel : BaseNopEntityModel
{
    /// <summary>Gets or sets the Fnac account identifier.</summary>
    public int AccountId { get; set; }

    /// <summary>Gets or sets the Fnac account name.</summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.FnacDarty.Order.Account")]
    public string AccountName { get; set; }

    /// <summary>Gets or sets the Fnac order identifier.</summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.FnacDarty.Order.FnacOrderId")]
    public string FnacOrderId { get; set; }

    /// <summary>Gets or sets the imported nop order identifier (0 if not imported).</summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.FnacDarty.Order.OrderId")]
    public int OrderId { get; set; }

    /// <summary>Gets or sets the custom order number.</summary>
    public string CustomOrderNumber { get; set; }

    /// <summary>Gets or sets the store the order belongs to.</summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.FnacDarty.Order.Store")]
    public string StoreName { get; set; }

    /// <summary>Gets or sets the marketplace the account belongs to.</summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.FnacDarty.Order.Marketplace")]
    public string Marketplace { get; set; }

    /// <summary>Gets or sets whether the account is on the sandbox environment.</summary>
    public bool UseSandbox { get; set; }

    /// <summary>Gets or sets the Fnac order state label.</summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.FnacDarty.Order.FnacState")]
    public string FnacState { get; set; }

    /// <summary>Gets or sets the Fnac order placement date.</summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.FnacDarty.Order.OrderPlaced")]
    public DateTime? OrderPlaced { get; set; }

    /// <summary>Gets or sets the date the order was accepted on Fnac's side.</summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.FnacDarty.Order.AcceptedOn")]
    public DateTime? AcceptedOn { get; set; }

    /// <summary>Gets or sets the numeric import status.</summary>
    public int ImportStatusId { get; set; }

    /// <summary>Gets or sets the import status label.</summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.FnacDarty.Order.ImportStatus")]
    public string ImportStatus { get; set; }

    /// <summary>Gets or sets the numeric shipment status.</summary>
    public int ShipmentStatusId { get; set; }

    /// <summary>Gets or sets the shipment status label.</summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.FnacDarty.Order.ShipmentStatus")]
    public string ShipmentStatus { get; set; }

    /// <summary>Gets or sets the scheduled time of the next shipment-posting attempt.</summary>
    public DateTime? NextShipmentAttemptOn { get; set; }

    /// <summary>Gets or sets the last orders-API error message.</summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.FnacDarty.Order.LastError")]
    public string LastError { get; set; }

    /// <summary>Gets or sets when the local row last changed.</summary>
    public DateTime UpdatedOn { get; set; }
}
