/*
 * Appends timestamped debug messages to one log file under the application's log folder and lets
 * callers clear it, get its path or read its bytes. The constructor fixes the file path once, and
 * every method works on that same path. Writing happens only when the debug flag is on, and any
 * error while logging is swallowed.
 */
using Nop.Core.Infrastructure;
using System;
using System.IO;
using System.Threading.Tasks;

namespace MelveVo.Plugin.Misc.DiscountOrder
{
    public class ZENDATRALogger
    {
        private readonly INopFileProvider _fileProvider;
        private readonly bool _showDebugInfo;
        private string PluginFileNameKey;
        private string FullPluginFileName;

        public ZENDATRALogger(bool showDebugInfo = false)
        {
            _showDebugInfo = showDebugInfo;

            PluginFileNameKey = PluginLog.SystemName;
            // Dots in the name become spaces, so "A.B" gives "A B.log"; an empty name falls back
            // to "DiscountOrder".
            PluginFileNameKey = PluginFileNameKey.Replace("."," ");

            if (PluginFileNameKey.Length == 0)
            {
                PluginFileNameKey = "DiscountOrder";
            }

            _fileProvider = EngineContext.Current.Resolve<INopFileProvider>();

            FullPluginFileName = _fileProvider.MapPath("~/log/" + PluginFileNameKey + ".log");
        }

        public async Task LogMessageAsync(string message)
        {
            try
            {
                // With debug off, nothing is written and no file is created.
                if (!_showDebugInfo)
                    return;

                // The timestamp sits on its own line, with the message on the next.
                message = string.Format("{0} {1} {2}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"), Environment.NewLine, message);

                try
                {
                    // A file over 10,485,760 bytes (10 MiB) is deleted before the append, so the
                    // log starts over; any failure in this check is ignored.
                    if (_fileProvider.FileExists(FullPluginFileName))
                        if (_fileProvider.FileLength(FullPluginFileName) > 10485760)
                            _fileProvider.DeleteFile(FullPluginFileName);
                }
                catch
                {
                }

                // The folder is created first because opening with FileMode.Append does not create
                // missing directories.
                Directory.CreateDirectory(Path.GetDirectoryName(FullPluginFileName));
                using (FileStream fileStream = new(FullPluginFileName, FileMode.Append, FileAccess.Write, FileShare.Read))
                using (StreamWriter streamWriter = new(fileStream))
                {
                    await streamWriter.WriteLineAsync(message);
                }
            }
            catch { }
        }

        public void ClearLogFile()
        {
            try
            {
                if (_fileProvider.FileExists(FullPluginFileName))
                    _fileProvider.DeleteFile(FullPluginFileName);
            }
            catch { }
        }

        public string GetLogFilePath()
        {
            return FullPluginFileName;
        }

        public async Task<byte[]> ReadAllBytesAsync()
        {

            // Returns null when the file is missing or cannot be read, so callers must check for
            // null.
            if (!_fileProvider.FileExists(FullPluginFileName))
                return null;

            try
            {
                return await _fileProvider.ReadAllBytesAsync(FullPluginFileName);
            }
            catch
            {
                return null;
            }
        }


    }
}
