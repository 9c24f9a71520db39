/*
 * Records that carry admin-screen data for marketplace offers: one offer row, the filters for
 * searching offers, a paged list of offer rows, and the filters for picking catalog products to
 * add. They hold values only and have no behaviour of their own. Display labels come from the
 * localized resource keys in the attributes.
 */
using System;
using System.Collections.Generic;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Marketplace.FnacDarty.Areas.Admin.Models
{
    /// <summary>
    /// Each instance describes one offer and takes its Id from the base entity model.
    /// </summary>
    public record OfferModel : BaseNopEntityModel
    {
        public int AccountId { get; set; }
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.FnacDarty.Offer.Product")]
        public int ProductId { get; set; }
        public string ProductName { get; set; }
        /// <summary>
        /// The model holds both the product and a combination id, so one product can appear in
        /// several offer rows.
        /// </summary>
        public int CombinationId { get; set; }
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.FnacDarty.Offer.Ean")]
        public string Ean { get; set; }
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.FnacDarty.Offer.Reference")]
        public string Reference { get; set; }
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.FnacDarty.Offer.OfferFnacId")]
        public string OfferFnacId { get; set; }
        public string ProductFnacId { get; set; }
        public string ProductUrl { get; set; }
        /// <summary>
        /// The numeric status and its text form are separate properties, and nothing here keeps
        /// them in step.
        /// </summary>
        public int StatusId { get; set; }
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.FnacDarty.Offer.Status")]
        public string Status { get; set; }
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.FnacDarty.Offer.BatchId")]
        public string BatchId { get; set; }
        public DateTime? BatchSentOn { get; set; }
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.FnacDarty.Offer.LastPrice")]
        public string LastPrice { get; set; }
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.FnacDarty.Offer.LastStock")]
        public int? LastStock { get; set; }
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.FnacDarty.Offer.LastError")]
        public string LastError { get; set; }
        public int Attempts { get; set; }
        public DateTime? NextAttemptOn { get; set; }
        public DateTime? SubmittedOn { get; set; }
        public DateTime? LastStatusCheck { get; set; }
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.FnacDarty.Offer.UpdatedOn")]
        public DateTime UpdatedOn { get; set; }
    }

    public record OfferSearchModel : BaseSearchModel
    {
        /// <summary>
        /// The lists start empty, never null, so a view can loop over them before any options are
        /// added.
        /// </summary>
        public OfferSearchModel()
        {
            AvailableAccounts = new List<SelectListItem>();
            AvailableStatuses = new List<SelectListItem>();
            AvailableCategories = new List<SelectListItem>();
        }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.FnacDarty.Offer.Search.Account")]
        public int AccountId { get; set; }
        public IList<SelectListItem> AvailableAccounts { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.FnacDarty.Offer.Search.Status")]
        public int StatusId { get; set; }
        public IList<SelectListItem> AvailableStatuses { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.FnacDarty.Offer.Search.SearchText")]
        public string SearchText { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.FnacDarty.Offer.Search.Category")]
        public int CategoryId { get; set; }
        public IList<SelectListItem> AvailableCategories { get; set; }
    }

    /// <summary>
    /// Paging and the row collection come from the base list model, and this record adds no
    /// members.
    /// </summary>
    public record OfferListModel : BasePagedListModel<OfferModel>
    {
    }

    public record AddProductSearchModel : BaseSearchModel
    {
        #region Ctor

        public AddProductSearchModel()
        {
            AvailableCategories = new List<SelectListItem>();
        }

        #endregion

        #region Properties

        /// <summary>
        /// This property has no display attribute, so it is not given a localized label the way the
        /// search fields are.
        /// </summary>
        public int AccountId { get; set; }

        /// <summary>
        /// This uses the core catalog resource keys, not the plugin's own keys.
        /// </summary>
        [NopResourceDisplayName("Admin.Catalog.Products.List.SearchProductName")]
        public string SearchProductName { get; set; }

        [NopResourceDisplayName("Admin.Catalog.Products.List.SearchCategory")]
        public int SearchCategoryId { get; set; }
        public IList<SelectListItem> AvailableCategories { get; set; }

        #endregion
    }
}
