/*
 * Scheduled job that sends shipments through the manager, but only when the plugin is installed.
 * Any exception from the send is logged with the exception attached and not rethrown.
 */
using Nop.Core;
using Nop.Services.Logging;
using Nop.Services.Plugins;
using Nop.Services.ScheduleTasks;

namespace MelveVo.Plugin.Marketplace.FnacDarty.Services
{
    /// <summary>
    /// Represents a task to syncronize deliveries of orders
    /// </summary>
    public class SendShipmentsTask : IScheduleTask
    {
        #region Fields

        protected readonly ILogger _logger;
        protected readonly IPluginService _pluginService;
        protected readonly FnacDartyManager _fnacDartyManager;

        #endregion

        #region Ctor

        public SendShipmentsTask(ILogger logger,
            IPluginService pluginService,
            FnacDartyManager fnacDartyManager)
        {
            _logger = logger;
            _pluginService = pluginService;
            _fnacDartyManager = fnacDartyManager;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Executes a task
        /// </summary>
        /// <returns>A task that represents the asynchronous operation</returns>
        public async Task ExecuteAsync()
        {
            var plugin = await _pluginService.GetPluginDescriptorBySystemNameAsync<IPlugin>(FnacDartyDefaults.SystemName);
            // A null descriptor and an uninstalled plugin both fail this check, so nothing is
            // sent.
            if (plugin?.Installed != true)
                return;

            try
            {
                await _fnacDartyManager.SendShipmentsAsync();
            }
            catch (Exception exc)
            {
                // Errors are logged rather than rethrown, so the scheduler sees the run as
                // finished.
                await _logger.ErrorAsync($"{FnacDartyDefaults.SystemName} - Task execution was completed with errors: {exc.Message}", exc);
            }
        }

        #endregion
    }
}
