// Stand-in for nopCommerce (Nop.Web.Areas.Admin.Models.Common): System > Warnings event and model.
using Nop.Web.Framework.Models;

namespace Nop.Web.Areas.Admin.Models.Common;

/// <summary>
/// Only two of nopCommerce's warning levels exist here.
/// </summary>
public enum SystemWarningLevel { Pass, CopyrightRemovalKey }

public record SystemWarningModel : BaseNopModel
{
    public SystemWarningLevel Level { get; set; }
    public string Text { get; set; }
    public bool DontEncode { get; set; }
}

public class SystemWarningCreatedEvent(IList<SystemWarningModel> systemWarnings)
{
    public IList<SystemWarningModel> SystemWarnings { get; } = systemWarnings;
}
