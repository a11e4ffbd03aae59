/*
 * Reads a single registry value given as a full path, splitting it into the containing key and the
 * final segment. With only regkey, for example A\B\Version, it reads value Version from key A\B\;
 * with otherkey it reads that named value from the same key. Any exception is logged and yields an
 * empty string.
 */
using CCSharpUtils.Registry;
using NLog;
using Registry = CCSharpUtils.Registry;

namespace VALTELOR.Models
{
    public static class RegisterHelper
    {
        static private ILogger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// A new reader is created on every access.
        /// </summary>
        static private IRegistry Registry => new LocalMachineRegistry();

        public static string GetValueFromReg(string regkey, string otherkey = null)
        {
            string value = "";
            try
            {
                string key = regkey.Split('\\')[regkey.Split('\\').Length - 1];
                string path = regkey.Substring(0, regkey.Length - key.Length);
                if (otherkey == null)
                {
                    value = Registry.GetValue(path, key);
                }
                else
                {
                    value = Registry.GetValue(path, otherkey);
                }
            }
            catch
            {
                _logger.Warn("Cannot get registry key correctly: " + regkey + "/" + otherkey);
            }
            return value;
        }
    }
}
