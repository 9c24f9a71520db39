/*
 * Carries one marketplace seller account's settings between the admin controller and its edit
 * view. The settings are grouped into general, connectivity, offer, stock and price, order import,
 * fulfilment and preview regions. Each choice is an int or string property bound from a dropdown,
 * paired with an Available list of SelectListItem that the caller must fill before rendering. The
 * constructor only creates those lists empty. Labels come from localized resource keys through
 * NopResourceDisplayName, and the inherited BaseNopEntityModel supplies the entity Id. Because the
 * type is a record, two instances compare equal when all their property values match, and for the
 * lists that means the same list references.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using FluentValidation;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Web.Framework.Mvc;
using Nop.Web.Framework.Mvc.ModelBinding;
using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Marketplace.FnacDarty.Areas.Admin.Models;

/// <summary>
/// Represents a Marketplace FnacDarty account model
/// </summary>
public record AccountModel : BaseNopEntityModel
{
    #region Ctor

    /// <summary>
    /// Gives every choice list an empty, non-null instance, so a view can enumerate any of them
    /// even when the caller adds no options, such as after a failed post that rebuilds the model.
    /// </summary>
    public AccountModel()
    {
        AvailableStores = new List<SelectListItem>();
        AvailableMarketplaces = new List<SelectListItem>();
        AvailableOfferModes = new List<SelectListItem>();
        AvailableProductKeys = new List<SelectListItem>();
        AvailableProductStates = new List<SelectListItem>();
        AvailableUnknownProductBehaviours = new List<SelectListItem>();
        AvailableRefundReasons = new List<SelectListItem>();
    }

    #endregion

    #region Properties

    #region General

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.FnacDarty.Account.Fields.Name")]
    public string Name { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.FnacDarty.Account.Fields.Active")]
    public bool Active { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.FnacDarty.Account.Fields.StoreId")]
    public int StoreId { get; set; }
    /// <summary>
    /// Options for StoreId; a selected item's Value must parse as an int to bind into StoreId,
    /// otherwise model binding records an error for that field.
    /// </summary>
    public IList<SelectListItem> AvailableStores { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.FnacDarty.Account.Fields.DisplayOrder")]
    public int DisplayOrder { get; set; }
    #endregion

    #region Connectivity

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.FnacDarty.Account.Fields.Marketplace")]
    public int MarketplaceId { get; set; }
    /// <summary>
    /// Options for MarketplaceId, following the same int-Value rule as AvailableStores.
    /// </summary>
    public IList<SelectListItem> AvailableMarketplaces { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.FnacDarty.Account.Fields.PartnerId")]
    public string PartnerId { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.FnacDarty.Account.Fields.ShopId")]
    public string ShopId { get; set; }

    /// <summary>
    /// NoTrim stops nopCommerce's binder from trimming leading and trailing spaces from the key.
    /// DataType.Password makes the default editor render a masked input, so the stored key is not
    /// echoed back as visible text.
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.FnacDarty.Account.Fields.ApiKey")]
    [NoTrim]
    [DataType(DataType.Password)]
    public string ApiKey { get; set; }

    /// <summary>
    /// Carries no display-name attribute and is set independently of ApiKey; nothing in this model
    /// ties the two values together.
    /// </summary>
    public bool HasApiKey { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.FnacDarty.Account.Fields.UseSandbox")]
    public bool UseSandbox { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.FnacDarty.Account.Fields.CustomApiUrl")]
    public string CustomApiUrl { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.FnacDarty.Account.Fields.ApiVersion")]
    public string ApiVersion { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.FnacDarty.Account.Fields.CarrierCodes")]
    public string CarrierCodes { get; set; }
    #endregion

    #region Offers
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.FnacDarty.Account.Fields.OfferMode")]
    public int OfferModeId { get; set; }
    /// <summary>
    /// Options for OfferModeId; the selected Value binds as an int.
    /// </summary>
    public IList<SelectListItem> AvailableOfferModes { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.FnacDarty.Account.Fields.ProductKey")]
    public int ProductKeyId { get; set; }
    public IList<SelectListItem> AvailableProductKeys { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.FnacDarty.Account.Fields.ReferencePrefix")]
    public string ReferencePrefix { get; set; }

    /// <summary>
    /// Unlike the other dropdown-backed ints, this property has no Id suffix, but it still binds
    /// the selected Value of AvailableProductStates as an int.
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.FnacDarty.Account.Fields.ProductState")]
    public int ProductState { get; set; }
    public IList<SelectListItem> AvailableProductStates { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.FnacDarty.Account.Fields.OfferDescription")]
    public string OfferDescription { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.FnacDarty.Account.Fields.LogisticTypeId")]
    public string LogisticTypeId { get; set; }

    /// <summary>
    /// The Int32Nullable editor lets the field be left blank, which binds to null rather than to 0,
    /// so "not set" stays distinct from zero.
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.FnacDarty.Account.Fields.TimeToShip")]
    [UIHint("Int32Nullable")]
    public int? TimeToShip { get; set; }
    #endregion

    #region StockPrice
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.FnacDarty.Account.Fields.UploadPrices")]
    public bool UploadPrices { get; set; }

    /// <summary>
    /// A decimal with no range attribute here, so any value the binder can parse is accepted,
    /// including negatives and fractions such as 12.5.
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.FnacDarty.Account.Fields.PriceMarkupPercent")]
    public decimal PriceMarkupPercent { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.FnacDarty.Account.Fields.UploadStock")]
    public bool UploadStock { get; set; }

    /// <summary>
    /// StockReserve, MaxStock and DefaultStock are plain ints with no range checks in this model,
    /// and an empty input cannot bind to null for them.
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.FnacDarty.Account.Fields.StockReserve")]
    public int StockReserve { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.FnacDarty.Account.Fields.MaxStock")]
    public int MaxStock { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.FnacDarty.Account.Fields.DefaultStock")]
    public int DefaultStock { get; set; }
    #endregion

    #region OrderImport
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.FnacDarty.Account.Fields.ImportOrders")]
    public bool ImportOrders { get; set; }

    /// <summary>
    /// The DateTimeNullable editor allows an empty value, which binds to null.
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.FnacDarty.Account.Fields.ImportOrdersFrom")]
    [UIHint("DateTimeNullable")]
    public DateTime? ImportOrdersFrom { get; set; }

    /// <summary>
    /// Nullable with no editor hint, so a missing value stays null instead of defaulting to
    /// DateTime.MinValue.
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.FnacDarty.Account.Fields.LastOrdersSync")]
    public DateTime? LastOrdersSync { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.FnacDarty.Account.Fields.AutoAcceptOrders")]
    public bool AutoAcceptOrders { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.FnacDarty.Account.Fields.RefuseWhenOutOfStock")]
    public bool RefuseWhenOutOfStock { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.FnacDarty.Account.Fields.UseOneCustomerForAllOrders")]
    public bool UseOneCustomerForAllOrders { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.FnacDarty.Account.Fields.VirtualCustomerEmail")]
    public string VirtualCustomerEmail { get; set; }

    /// <summary>
    /// Options for UnknownProductBehaviourId come from AvailableUnknownProductBehaviours; the
    /// selected Value binds as an int.
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.FnacDarty.Account.Fields.UnknownProductBehaviour")]
    public int UnknownProductBehaviourId { get; set; }
    public IList<SelectListItem> AvailableUnknownProductBehaviours { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.FnacDarty.Account.Fields.RefundOnCancel")]
    public bool RefundOnCancel { get; set; }

    /// <summary>
    /// A string rather than an int, so the selected item's Value from AvailableRefundReasons binds
    /// as text unchanged, with no numeric parsing.
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.FnacDarty.Account.Fields.RefundReason")]
    public string RefundReason { get; set; }
    public IList<SelectListItem> AvailableRefundReasons { get; set; }
    #endregion

    #region FulfillmentExport
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.FnacDarty.Account.Fields.DispatchCountryCode")]
    public string DispatchCountryCode { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.FnacDarty.Account.Fields.UploadShipments")]
    public bool UploadShipments { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.FnacDarty.Account.Fields.DefaultCarrierCode")]
    public string DefaultCarrierCode { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.FnacDarty.Account.Fields.CarrierMapping")]
    public string CarrierMapping { get; set; }
    #endregion

    #region Previews
    /// <summary>
    /// Text-only fields with no label resource key, unlike the editable settings above; the caller
    /// fills them, since the constructor leaves them null.
    /// </summary>
    public string StoreName { get; set; }
    public string Marketplace { get; set; }
    public string OfferMode { get; set; }
    public string OfferCounts { get; set; }
    #endregion
    #endregion
}
