namespace MelveVo.Plugin.Marketplace.FnacDarty.Domain;

/// <summary>
/// Represents what happens to an order line whose product is not found in the store
/// </summary>
public enum UnknownProductBehaviour
{
    /// <summary>
    /// Create one unpublished product per unknown line
    /// </summary>
    CreateUnpublishedProduct = 1,

    /// <summary>
    /// Use one shared unpublished virtual product
    /// </summary>
    UseOneVirtualProduct = 2,

    /// <summary>
    /// Skip the order until the product is mapped
    /// </summary>
    SkipOrder = 3
}
