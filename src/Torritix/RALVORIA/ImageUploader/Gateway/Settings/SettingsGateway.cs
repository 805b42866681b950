/*
 * Reads one server setting by key through a short-lived ServiceChannel and converts its text to
 * the caller's type.
 */
using System;
using System.Globalization;
using Torritix.RALVORIA.ImageUploader.Library.Gateway;
using Torritix.RALVORIA.ImageUploader.Library.Gateway.Service_Proxy;

namespace Torritix.RALVORIA.ImageUploader.Client.Core.Gateway.Settings
{
    public class SettingsGateway : ISettingsGateway
    {
        public T GetSettings<T>(string key)
        {
            // The fallback default(T) makes an unknown key yield null for reference types and 0 or
            // false for value types.
            return GetSettings(key, default(T));
        }

        /// <returns>The setting converted to T, or defaultValue when the server has no such key.</returns>
        public T GetSettings<T>(string key, T defaultValue)
        {
            // Each read opens and closes its own channel.
            using (var service = new ServiceChannel<ISettingsService>("SettingsService"))
            {
                string value = service.Call(s => s.GetSetting(key));
                // The invariant culture parses "2.5" as 2.5 on any machine locale; text that does
                // not fit T throws from ChangeType.
                return value == null ? defaultValue : (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
            }
        }
    }
}
