/*
 * Summarises one schedule task for the configuration page: whether it exists and is enabled, its
 * interval in minutes, its last start and success times, and a run-button name.
 */
using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Marketplace.FnacDarty.Areas.Admin.Models;

public record ScheduleTaskInfoModel : BaseNopModel
{
    public string? Name { get; set; }

    public bool Exists { get; set; }

    public bool Enabled { get; set; }

    public int IntervalMinutes { get; set; }

    public DateTime? LastStart { get; set; }

    public DateTime? LastSuccess { get; set; }

    public string? RunButtonName { get; set; }
}
