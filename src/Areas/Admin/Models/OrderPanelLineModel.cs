/*
 * Describes one order line for the panel's line table, with the unit price kept as ready-formatted
 * text.
 */
using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Marketplace.FnacDarty.Areas.Admin.Models;

public record OrderPanelLineModel : BaseNopModel
{
    public int OrderDetailId { get; set; }
    /// <summary>
    /// These non-nullable strings have no initializer, so they stay null until assigned.
    /// </summary>
    public string Reference { get; set; }
    public string ProductName { get; set; }
    public int Quantity { get; set; }
    public string UnitPrice { get; set; }
    public string FnacState { get; set; }
    public string? Decision { get; set; }
    public bool ShippedByPlugin { get; set; }
    public string? TrackingNumber { get; set; }
    public string? TrackingCompany { get; set; }
    public bool RefundedByPlugin { get; set; }
}
