using MelveVo.Plugin.Marketplace.FnacDarty.Domain;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;
using System.ComponentModel.DataAnnotations;

namespace MelveVo.Plugin.Marketplace.FnacDarty.Areas.Admin.Models;

/// <summary>
/// Represents an order search model.
/// </summary>
public record FnacDartyOrderSearchModel : BaseSearchModel
{
    #region Properties

    /// <summary>
    /// Gets or sets the account identifier.
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.FnacDarty.Order.Search.Account")]
    public int AccountId { get; set; }

    /// <summary>
    /// Gets or sets the available accounts.
    /// </summary>
    public IList<SelectListItem> AvailableAccounts { get; set; } = [];

    /// <summary>
    /// Gets or sets the import status identifier.
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.FnacDarty.Order.Search.ImportStatus")]
    public int ImportStatusId { get; set; }

    /// <summary>
    /// Gets or sets the available import statuses.
    /// </summary>
    public IList<SelectListItem> AvailableImportStatuses { get; set; } = [];

    /// <summary>
    /// Gets or sets the shipment status identifier.
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.FnacDarty.Order.Search.ShipmentStatus")]
    public int ShipmentStatusId { get; set; }

    /// <summary>
    /// Gets or sets the available shipment statuses.
    /// </summary>
    public IList<SelectListItem> AvailableShipmentStatuses { get; set; } = [];

    /// <summary>
    /// Gets or sets the Fnac order identifier.
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.FnacDarty.Order.Search.FnacOrderId")]
    public string? FnacOrderId { get; set; }

    /// <summary>
    /// Gets or sets the order identifier.
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.FnacDarty.Order.Search.OrderId")]
    [UIHint("Int32Nullable")]
    public int? OrderId { get; set; }

    /// <summary>
    /// Gets or sets the placed date from.
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.FnacDarty.Order.Search.PlacedFrom")]
    [UIHint("DateNullable")]
    public DateTime? PlacedFrom { get; set; }

    /// <summary>
    /// Gets or sets the placed date to.
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.FnacDarty.Order.Search.PlacedTo")]
    [UIHint("DateNullable")]
    public DateTime? PlacedTo { get; set; }

    #endregion
}
