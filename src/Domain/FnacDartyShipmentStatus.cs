namespace MelveVo.Plugin.Marketplace.FnacDarty.Domain;

/// <summary>
/// Represents the shipment status of a marketplace order
/// </summary>
public enum FnacDartyShipmentStatus
{
    /// <summary>
    /// No shipment to send
    /// </summary>
    NotRequired = 10,

    /// <summary>
    /// Imported, waiting for a store shipment
    /// </summary>
    WaitingForShipment = 20,

    /// <summary>
    /// A store shipment exists and is to be sent
    /// </summary>
    Pending = 30,

    /// <summary>
    /// Sending failed; retried later
    /// </summary>
    Failed = 40,

    /// <summary>
    /// Maximum number of attempts reached
    /// </summary>
    Abandoned = 50,

    /// <summary>
    /// Shipment confirmed on the marketplace
    /// </summary>
    Shipped = 60
}
