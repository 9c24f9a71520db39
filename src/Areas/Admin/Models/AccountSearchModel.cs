/*
 * Search model for the account list that adds no criteria beyond those inherited from
 * BaseSearchModel.
 */
using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Marketplace.FnacDarty.Areas.Admin.Models;

public record AccountSearchModel : BaseSearchModel
{
}
