using System;
using System.Text;

namespace Mirora.R3D.LinkSmartDevices.Log
{
    /// <summary>
    /// Process-wide in-memory diagnostic log of the device manager. Each line carries the time it
    /// was written; GetLog returns every line written so far.
    /// </summary>
    public static class EasyLog
    {
        private static readonly StringBuilder _log = new StringBuilder();

        public static void Log(string message)
        {
            lock (_log)
            {
                _log.AppendLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {message}");
            }
        }

        public static string GetLog()
        {
            lock (_log)
            {
                return _log.ToString();
            }
        }
    }
}
