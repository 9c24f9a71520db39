/*
 * Adds a plugin message to the admin system warnings each time that list is built, but only when
 * the plugin returns a non-empty licence message.
 */
using System.Threading.Tasks;
using Nop.Services.Events;
using Nop.Web.Areas.Admin.Models.Common;

namespace MelveVo.Plugin.Marketplace.FnacDarty;

public class SystemWarningCreatedEventConsumer :
    IConsumer<SystemWarningCreatedEvent>
{
    #region Fields

    private readonly TestDataPlugin _plugin;

    #endregion

    #region Ctor
    public SystemWarningCreatedEventConsumer(TestDataPlugin plugin)
    {
        _plugin = plugin;
    }
    #endregion

    #region Methods
    public async Task HandleEventAsync(SystemWarningCreatedEvent eventMessage)
    {
        var systemWarningMessage = await _plugin.GetMessageAboutLicenceAsync();

        // A null or empty message adds no warning.
        if (string.IsNullOrEmpty(systemWarningMessage))
            return;

        // The text is prefixed with the plugin system name. DontEncode lets any markup in the
        // message render instead of being HTML-encoded.
        eventMessage.SystemWarnings.Add(new SystemWarningModel
        {
            Level = SystemWarningLevel.CopyrightRemovalKey,
            Text = $"{PluginLog.SystemName}: {systemWarningMessage}",
            DontEncode = true
        });
    }
    #endregion
}
