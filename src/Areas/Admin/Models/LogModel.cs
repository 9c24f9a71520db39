using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Web.Framework;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Marketplace.FnacDarty.Areas.Admin.Models
{
    /// <summary>
    /// Represents log model
    /// </summary>
    public record LogModel : BaseNopEntityModel
    {
        #region Properties

        /// <summary>
        /// Gets or sets the account name
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.FnacDarty.Log.Account")]
        public string AccountName { get; set; }

        /// <summary>
        /// Gets or sets the store name
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.FnacDarty.Log.Store")]
        public string StoreName { get; set; }

        /// <summary>
        /// Gets or sets the log type ID
        /// </summary>
        public int LogTypeId { get; set; }

        /// <summary>
        /// Gets or sets the log type
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.FnacDarty.Log.LogType")]
        public string LogType { get; set; }

        /// <summary>
        /// Gets or sets the log level ID
        /// </summary>
        public int LogLevelId { get; set; }

        /// <summary>
        /// Gets or sets the log level
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.FnacDarty.Log.LogLevel")]
        public string LogLevel { get; set; }

        /// <summary>
        /// Gets or sets the order ID
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.FnacDarty.Log.OrderId")]
        public int OrderId { get; set; }

        /// <summary>
        /// Gets or sets the custom order number
        /// </summary>
        public string CustomOrderNumber { get; set; }

        /// <summary>
        /// Gets or sets the product ID
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.FnacDarty.Log.ProductId")]
        public int ProductId { get; set; }

        /// <summary>
        /// Gets or sets the product name
        /// </summary>
        public string ProductName { get; set; }

        /// <summary>
        /// Gets or sets the product SKU
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.FnacDarty.Log.Sku")]
        public string Sku { get; set; }

        /// <summary>
        /// Gets or sets the message
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.FnacDarty.Log.Message")]
        public string Message { get; set; }

        /// <summary>
        /// Gets or sets the details
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.FnacDarty.Log.Details")]
        public string Details { get; set; }

        /// <summary>
        /// Gets or sets the date and time of entity creation
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.FnacDarty.Log.CreatedOn")]
        public DateTime CreatedOn { get; set; }

        #endregion
    }

    /// <summary>
    /// Represents a log search model
    /// </summary>
    public record LogSearchModel : BaseSearchModel
    {
        #region Ctor

        public LogSearchModel()
        {
            AvailableAccounts = new List<SelectListItem>();
            AvailableLogTypes = new List<SelectListItem>();
            AvailableLogLevels = new List<SelectListItem>();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the created from
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.FnacDarty.Log.Search.CreatedFrom")]
        [UIHint("DateNullable")]
        public DateTime? CreatedFrom { get; set; }

        /// <summary>
        /// Gets or sets the created to
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.FnacDarty.Log.Search.CreatedTo")]
        [UIHint("DateNullable")]
        public DateTime? CreatedTo { get; set; }

        /// <summary>
        /// Gets or sets the account ID
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.FnacDarty.Log.Search.Account")]
        public int AccountId { get; set; }

        /// <summary>
        /// Gets or sets the available accounts
        /// </summary>
        public IList<SelectListItem> AvailableAccounts { get; set; }

        /// <summary>
        /// Gets or sets the log type ID
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.FnacDarty.Log.Search.LogType")]
        public int LogTypeId { get; set; }

        /// <summary>
        /// Gets or sets the available log types
        /// </summary>
        public IList<SelectListItem> AvailableLogTypes { get; set; }

        /// <summary>
        /// Gets or sets the log level ID
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.FnacDarty.Log.Search.LogLevel")]
        public int LogLevelId { get; set; }

        /// <summary>
        /// Gets or sets the available log levels
        /// </summary>
        public IList<SelectListItem> AvailableLogLevels { get; set; }

        /// <summary>
        /// Gets or sets the order ID
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.FnacDarty.Log.Search.OrderId")]
        [UIHint("Int32Nullable")]
        public int? OrderId { get; set; }

        /// <summary>
        /// Gets or sets the product ID
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.FnacDarty.Log.Search.ProductId")]
        [UIHint("Int32Nullable")]
        public int? ProductId { get; set; }

        /// <summary>
        /// Gets or sets the search text
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.FnacDarty.Log.Search.SearchText")]
        public string SearchText { get; set; }

        #endregion
    }

    /// <summary>
    /// Represents log list model
    /// </summary>
    public record LogListModel : BasePagedListModel<LogModel>
    {
    }
}
