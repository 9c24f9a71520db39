/*
 * Holds one marketplace account's settings: its store and display order, API access, how offers,
 * prices and stock are uploaded, how orders are imported, accepted or refunded, and how shipments
 * are uploaded. Each enum-typed setting is stored in an int Id property, and a paired enum
 * property only casts to and from that int. Changing either one changes the other.
 */
using System;
using Nop.Core;

namespace MelveVo.Plugin.Marketplace.FnacDarty.Domain;

public class FnacDartyAccount : BaseEntity
{
    public string Name { get; set; }

    public bool Active { get; set; }

    public int StoreId { get; set; }

    public int DisplayOrder { get; set; }

    public int MarketplaceId { get; set; }

    /// <summary>
    /// The cast is not range-checked, so an unknown MarketplaceId still reads back as an unnamed
    /// enum value instead of failing. Setting a member whose value is 2 stores 2 in MarketplaceId.
    /// </summary>
    public FnacDartyMarketplace Marketplace
    {
        get => (FnacDartyMarketplace)MarketplaceId;
        set => MarketplaceId = (int)value;
    }

    public string PartnerId { get; set; }

    public string ShopId { get; set; }

    public string ApiKey { get; set; }

    public bool UseSandbox { get; set; }

    public string CustomApiUrl { get; set; }

    public string ApiVersion { get; set; }

    public string CarrierCodes { get; set; }

    public int OfferModeId { get; set; }

    public OfferMode OfferMode
    {
        get => (OfferMode)OfferModeId;
        set => OfferModeId = (int)value;
    }

    public int ProductKeyId { get; set; }

    public ProductKey ProductKey
    {
        get => (ProductKey)ProductKeyId;
        set => ProductKeyId = (int)value;
    }

    public string ReferencePrefix { get; set; }

    public int ProductState { get; set; }

    public string OfferDescription { get; set; }

    public string LogisticTypeId { get; set; }

    /// <summary>
    /// Null means no time to ship is set, which is kept apart from an explicit 0.
    /// </summary>
    public int? TimeToShip { get; set; }

    public bool UploadPrices { get; set; }

    public decimal PriceMarkupPercent { get; set; }

    public bool UploadStock { get; set; }

    public int StockReserve { get; set; }

    public int MaxStock { get; set; }

    public int DefaultStock { get; set; }

    public bool ImportOrders { get; set; }

    /// <summary>
    /// Both timestamps are nullable, so null stands for never set. LastOrdersSyncUtc is separate
    /// from the configured ImportOrdersFromUtc.
    /// </summary>
    public DateTime? ImportOrdersFromUtc { get; set; }

    public DateTime? LastOrdersSyncUtc { get; set; }

    public bool AutoAcceptOrders { get; set; }

    public bool RefuseWhenOutOfStock { get; set; }

    public bool UseOneCustomerForAllOrders { get; set; }

    public string VirtualCustomerEmail { get; set; }

    public int UnknownProductBehaviourId { get; set; }

    public UnknownProductBehaviour UnknownProductBehaviour
    {
        get => (UnknownProductBehaviour)UnknownProductBehaviourId;
        set => UnknownProductBehaviourId = (int)value;
    }

    public bool RefundOnCancel { get; set; }

    public string RefundReason { get; set; }

    public string DispatchCountryCode { get; set; }

    public bool UploadShipments { get; set; }

    public string DefaultCarrierCode { get; set; }

    public string CarrierMapping { get; set; }

    public DateTime CreatedOnUtc { get; set; }

    public DateTime UpdatedOnUtc { get; set; }
}
