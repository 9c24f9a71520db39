/*
 * Scheduled job that, when the plugin is installed, runs three manager steps in order: importing
 * orders, deleting personal data from orders, then deleting old log records. Each step has its own
 * try/catch, so a failure is logged and the next step still runs; the job itself does not throw
 * from these steps.
 */
using MelveVo.Plugin.Marketplace.FnacDarty.Logger;
using Nop.Core;
using Nop.Services.Logging;
using Nop.Services.Plugins;
using Nop.Services.ScheduleTasks;

namespace MelveVo.Plugin.Marketplace.FnacDarty.Services
{
    /// <summary>
    /// Represents a task to import orders and clean up old data
    /// </summary>
    public class ImportOrdersTask : IScheduleTask
    {
        #region Fields

        protected readonly ILogger _logger;
        protected readonly IPluginService _pluginService;
        protected readonly FnacDartyManager _fnacDartyManager;

        #endregion

        #region Ctor

        public ImportOrdersTask(ILogger logger,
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
            // A missing descriptor and an uninstalled plugin both give a value other than true, so
            // the job returns silently.
            if (plugin?.Installed != true)
                return;

            try
            {
                await _fnacDartyManager.ImportOrdersAsync();
            }
            catch (Exception exc)
            {
                // Logs the system name and exception message as text and passes the whole
                // exception for its details.
                await _logger.ErrorAsync($"{FnacDartyDefaults.SystemName} - Task execution was completed with errors: {exc.Message}", exc);
            }

            //delete personal data from orders
            try
            {
                // Runs even when the import above failed.
                await _fnacDartyManager.DeletePersonalDataAsync();
            }
            catch (Exception exc)
            {
                await _logger.ErrorAsync($"{FnacDartyDefaults.SystemName} - Task execution was completed with errors: {exc.Message}", exc);
            }

            //delete old log records
            try
            {
                await _fnacDartyManager.DeleteOldLogRecordsAsync();
            }
            catch (Exception exc)
            {
                await _logger.ErrorAsync($"{FnacDartyDefaults.SystemName} - Task execution was completed with errors: {exc.Message}", exc);
            }
        }

        #endregion
    }
}
