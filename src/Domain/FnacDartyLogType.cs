namespace MelveVo.Plugin.Marketplace.FnacDarty.Domain;

/// <summary>
/// Represents the type of a log entry
/// </summary>
public enum FnacDartyLogType
{
    /// <summary>
    /// General
    /// </summary>
    General = 10,

    /// <summary>
    /// Connection to the marketplace
    /// </summary>
    Connection = 20,

    /// <summary>
    /// Offer upload and refresh
    /// </summary>
    Offer = 30,

    /// <summary>
    /// Price and stock synchronization
    /// </summary>
    PriceStock = 40,

    /// <summary>
    /// Order import
    /// </summary>
    OrderImport = 50,

    /// <summary>
    /// Order acceptance
    /// </summary>
    Acceptance = 60,

    /// <summary>
    /// Shipment confirmation
    /// </summary>
    Shipment = 70,

    /// <summary>
    /// Order update (late tracking number)
    /// </summary>
    OrderUpdate = 80,

    /// <summary>
    /// Refund
    /// </summary>
    Refund = 90,

    /// <summary>
    /// Offer deletion
    /// </summary>
    DeleteOffer = 100
}
