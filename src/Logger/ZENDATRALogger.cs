/*
 * Appends timestamped messages to one text log file under the plugins folder, but only for
 * instances built with debug output on, and also clears, locates and reads that file. All
 * instances share one static semaphore and one cached path, so writes, clears and reads run one at
 * a time. Before each write, a file over 10 MB is moved to a sibling ending in .txt.1. Write
 * errors are discarded, while clearing and reading return the exception message.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Nop.Core.Infrastructure;

namespace MelveVo.Plugin.Marketplace.FnacDarty.Logger
{
    /// <summary>
    /// Represents a base for logging
    /// </summary>
    public class ZENDATRALogger
    {

        #region Constants

        /// <summary>
        /// Limit in bytes (10,485,760), checked before each append, so the file can grow past it by
        /// the last message until the next write rotates it.
        /// </summary>
        private const long MAX_FILE_SIZE = 10 * 1024 * 1024; //10mb
        #endregion
        #region Fields

        /// <summary>
        /// One slot and static, so at most one log operation runs at a time across every instance.
        /// </summary>
        static SemaphoreSlim _semaphoreSlim = new SemaphoreSlim(1, 1);
        static string loggerFilePath;
        /// <summary>
        /// Gates only LogMessageAsync; clearing and reading ignore it.
        /// </summary>
        readonly bool _showDebugInfo;

        #endregion

        #region Ctor

        /// <summary>
        /// Creates an instance of the ZENDATRALogger class
        /// </summary>
        /// <param name="showDebugInfo">Specifies whether to log debugging information</param>
        public ZENDATRALogger(bool showDebugInfo = false)
        {
            _showDebugInfo = showDebugInfo;
        }

        #endregion

        #region Utilities

        /// <summary>
        /// Strips FnacDartyDefaults.SystemName from PluginLog.SystemName; if nothing remains, the
        /// path maps ~/Plugins/MarketplaceLog.txt. Computed once, then cached.
        /// </summary>
        static string GetLoggerFilePath()
        {
            if (loggerFilePath == null)
            {
                var pluginName = PluginLog.SystemName.Replace(FnacDartyDefaults.SystemName, string.Empty);
                if (pluginName.Length == 0)
                    pluginName = "Marketplace";
                loggerFilePath = EngineContext.Current.Resolve<INopFileProvider>().MapPath($"~/Plugins/{pluginName}Log.txt");
            }
            return loggerFilePath;
        }
        /// <summary>
        /// ChangeExtension turns MarketplaceLog.txt into MarketplaceLog.txt.1.
        /// </summary>
        static string GetAltLoggerFilePath()
        {
            return Path.ChangeExtension(GetLoggerFilePath(), "txt.1");
        }
        #endregion

        #region Methods

        /// <summary>
        /// Logs a message in file
        /// </summary>
        /// <param name="message">Message</param>
        /// <returns>A task that represents the asynchronous operation</returns>
        public async Task LogMessageAsync(string message)
        {

            try
            {
                if (!_showDebugInfo)
                    return;

                // Arguments are out of order: a line break, local 12-hour time with AM/PM, a
                // colon, a new line, then the message.
                message = string.Format("\r\n{0}: {2}{1}", DateTime.Now.ToString("MM/dd/yyyy hh:mm:ss tt"), Environment.NewLine, message);
                await _semaphoreSlim.WaitAsync();
                try
                {
                    // The size check and move run under the semaphore, so nothing appends between
                    // them; the move overwrites any existing .txt.1, keeping one older generation.
                    var loggerFile = new FileInfo(GetLoggerFilePath());

                    //if the file is too big, move it aside
                    if (loggerFile.Exists && loggerFile.Length > MAX_FILE_SIZE)
                        File.Move(loggerFile.FullName, GetAltLoggerFilePath(), true);

                    using (var fileStream = new FileStream(loggerFile.FullName, FileMode.Append, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete))
                    {
                        using (var streamWriter = new StreamWriter(fileStream))
                        {
                            await streamWriter.WriteLineAsync(message);
                        }
                    }
                }
                finally
                {
                    // Released in finally so a failed write cannot block every later call.
                    _semaphoreSlim.Release();
                }
            }
            catch
            {
                // ignored
            }
        }
        /// <summary>
        /// Deletes the live and rotated files, skipping missing ones; returns an empty string on
        /// success or the first exception message, which leaves any later file undeleted.
        /// </summary>
        public async Task<string> ClearLogFileAsync()
        {
            await _semaphoreSlim.WaitAsync();
            try
            {

                var files = new string[] { GetLoggerFilePath(), GetAltLoggerFilePath() };
                foreach (var file in files)
                {
                    if (File.Exists(file))
                    {
                        File.Delete(file);
                    }
                }
                return string.Empty;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
            finally
            {
                _semaphoreSlim.Release();
            }
        }
        public string GetFileName()
        {
            return Path.GetFileName(GetLoggerFilePath());
        }
        public string GetLogFilePath()
        {
            return GetLoggerFilePath();
        }
        /// <summary>
        /// Reads only the live file, not .txt.1: (null, empty) when it is missing, (bytes, empty)
        /// on success, (null, message) on failure; writers wait until the copy ends.
        /// </summary>
        public async Task<(byte[] content, string errorMessage)> ReadAllBytesAsync()
        {
            await _semaphoreSlim.WaitAsync();
            try
            {
                var path = GetLoggerFilePath();
                if (!File.Exists(path))
                {
                    return (null, string.Empty);
                }

                using (var fileStream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                using (var memoryStream = new MemoryStream())
                {
                    await fileStream.CopyToAsync(memoryStream);
                    return (memoryStream.ToArray(), string.Empty);
                }
            }
            catch (Exception ex)
            {
                return (null, ex.Message);
            }
            finally
            {
                _semaphoreSlim.Release();
            }
        }
        #endregion

    }
}
