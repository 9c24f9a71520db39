using MelveVo.Plugin.Marketplace.FnacDarty.Domain;
using MelveVo.Plugin.Marketplace.FnacDarty.Services;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Services.Helpers;
using Nop.Services.Localization;

namespace MelveVo.Plugin.Marketplace.FnacDarty.Areas.Admin.Factories;

/// <summary>
/// Builds view models for the Fnac.com Darty admin area
/// </summary>
public partial class FnacDartyModelFactory
{
    #region Fields

    protected readonly IDateTimeHelper _dateTimeHelper;
    protected readonly ILocalizationService _localizationService;
    protected readonly FnacDartyAccountService _accountService;

    #endregion

    #region Constructor

    /// <summary>
    /// Ctor
    /// </summary>
    /// <param name="dateTimeHelper">Date and time helper</param>
    /// <param name="localizationService">Localization service</param>
    /// <param name="accountService">Fnac.com Darty account service</param>
    public FnacDartyModelFactory(IDateTimeHelper dateTimeHelper,
        ILocalizationService localizationService,
        FnacDartyAccountService accountService)
    {
        _dateTimeHelper = dateTimeHelper;
        _localizationService = localizationService;
        _accountService = accountService;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Get the display name of a Fnac.com Darty account along with its marketplace
    /// </summary>
    /// <param name="account">Fnac.com Darty account</param>
    /// <returns>Display name</returns>
    public static string GetAccountDisplayName(FnacDartyAccount account)
    {
        return $"{account.Name} ({FnacDartyManager.GetMarketplaceName(account)})";
    }

    #endregion
}
