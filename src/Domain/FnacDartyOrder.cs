/*
 * Records one marketplace order imported for an account and store, linked to a local OrderId. It
 * holds the marketplace state, dates, fees, shipping and pickup codes, and two independent
 * progress states, import and shipment, each as an int id with a casting enum property, plus
 * shipment retry data and the last error.
 */
using System;
using Nop.Core;

namespace MelveVo.Plugin.Marketplace.FnacDarty.Domain;

public class FnacDartyOrder : BaseEntity
{
    public int AccountId { get; set; }

    public int StoreId { get; set; }

    public string FnacOrderId { get; set; }

    public int OrderId { get; set; }

    public string FnacState { get; set; }

    public DateTime? OrderPlacedUtc { get; set; }

    public DateTime? AcceptedOnUtc { get; set; }

    public decimal Fees { get; set; }

    public int? ShippingMethodCode { get; set; }

    public int? PickupStoreRef { get; set; }

    public DateTime? LastSeenOnUtc { get; set; }

    public int ImportStatusId { get; set; }

    /// <summary>
    /// ImportStatus and ShipmentStatus are stored separately, so an order can advance in one while
    /// the other stays unchanged.
    /// </summary>
    public FnacDartyOrderImportStatus ImportStatus
    {
        get => (FnacDartyOrderImportStatus)ImportStatusId;
        set => ImportStatusId = (int)value;
    }

    public int ShipmentStatusId { get; set; }

    public FnacDartyShipmentStatus ShipmentStatus
    {
        get => (FnacDartyShipmentStatus)ShipmentStatusId;
        set => ShipmentStatusId = (int)value;
    }

    public int ShipmentAttempts { get; set; }

    public DateTime? NextShipmentAttemptOnUtc { get; set; }

    public string LastError { get; set; }

    public DateTime? PiiDeletedOnUtc { get; set; }

    public DateTime CreatedOnUtc { get; set; }

    public DateTime UpdatedOnUtc { get; set; }
}
