/*
 * One line of a marketplace order, carrying the related ids, product and offer ids, reference,
 * name, quantity, unit and shipping prices, its state and decision, and flags with tracking data
 * showing whether shipment or refund was done.
 */
using System;
using Nop.Core;

namespace MelveVo.Plugin.Marketplace.FnacDarty.Domain;

public class FnacDartyOrderLine : BaseEntity
{
    /// <summary>
    /// These ids are plain ints, and nothing in this class checks that the rows they name exist.
    /// </summary>
    public int FnacDartyOrderId { get; set; }

    public int OrderDetailId { get; set; }

    public int OrderItemId { get; set; }

    public string ProductFnacId { get; set; }

    public string OfferFnacId { get; set; }

    public string Reference { get; set; }

    public string ProductName { get; set; }

    public int Quantity { get; set; }

    public decimal UnitPrice { get; set; }

    public decimal ShippingPrice { get; set; }

    public int? ShippingMethodCode { get; set; }

    public int ProductState { get; set; }

    public string FnacState { get; set; }

    public string Decision { get; set; }

    public bool ShippedByPlugin { get; set; }

    public string TrackingNumber { get; set; }

    public string TrackingCompany { get; set; }

    public string TrackingClientId { get; set; }

    public bool RefundedByPlugin { get; set; }

    public DateTime UpdatedOnUtc { get; set; }
}
