/*
 * Holds the plugin's admin configuration page: a debug flag, serial number and store URL, license
 * status, log mode with its options, retention days, attempt and per-run limits, account counts,
 * schedule task summaries and three block flags. Properties marked with NopResourceDisplayName
 * take their labels from locale resource keys, while the others carry no label key. Both
 * collections are created in the constructor, so a new model starts with empty lists instead of
 * null.
 */
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Marketplace.FnacDarty.Areas.Admin.Models;

public record ConfigurationModel : BaseNopModel
{
    /// <summary>
    /// Creating the lists here lets code add to AvailableLogModes and ScheduleTasks, or loop over
    /// them, without checking for null first.
    /// </summary>
    public ConfigurationModel()
    {
        AvailableLogModes = new List<SelectListItem>();
        ScheduleTasks = new List<ScheduleTaskInfoModel>();
    }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.FnacDarty.Settings.showDebugInfo")]
    public bool showDebugInfo { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.FnacDarty.Settings.SerialNumber")]
    public string? SerialNumber { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.FnacDarty.Settings.StoreUrl")]
    public string? StoreUrl { get; set; }

    /// <summary>
    /// TrialPeriodEnd is kept as text rather than a DateTime, so nothing here parses it or checks
    /// its format.
    /// </summary>
    public LicenseStatus LicenseStatus { get; set; }

    public string? TrialPeriodEnd { get; set; }

    /// <summary>
    /// LogModeId is the selected value as a number, and AvailableLogModes holds the choices offered
    /// for it.
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.FnacDarty.Fields.LogMode")]
    public int LogModeId { get; set; }

    public IList<SelectListItem> AvailableLogModes { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.FnacDarty.Fields.LogRetentionDays")]
    public int LogRetentionDays { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.FnacDarty.Fields.PiiRetentionDays")]
    public int PiiRetentionDays { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.FnacDarty.Fields.MaxAttempts")]
    public int MaxAttempts { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.FnacDarty.Fields.OffersPerRun")]
    public int OffersPerRun { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.FnacDarty.Fields.PriceStockPerRun")]
    public int PriceStockPerRun { get; set; }

    public int AccountCount { get; set; }

    public int ActiveAccountCount { get; set; }

    public IList<ScheduleTaskInfoModel> ScheduleTasks { get; set; }

    public bool HideGeneralBlock { get; set; }

    public bool HideTasksBlock { get; set; }

    public bool HideLicenseBlock { get; set; }
}
