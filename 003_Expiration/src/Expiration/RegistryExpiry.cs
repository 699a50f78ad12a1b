/*
 * IExpiry kept in the registry: the last good check time as Unix seconds (invariant text) in a
 * value under an HKCU key, the add-in's settings key in the program. A missing or unreadable
 * value reads as no time.
 */
using System;
using System.Globalization;
using Microsoft.Win32;

namespace Expiration
{
    public sealed class RegistryExpiry : IExpiry
    {
        public const string DefaultValueName = "LicenseLastCheck";
        private readonly string keyPath;
        private readonly string valueName;

        public RegistryExpiry(string keyPath, string valueName = DefaultValueName)
        {
            this.keyPath = keyPath;
            this.valueName = valueName;
        }

        public DateTimeOffset? ReadTimestamp()
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(keyPath))
            {
                long seconds;
                return long.TryParse(key?.GetValue(valueName) as string, NumberStyles.Integer, CultureInfo.InvariantCulture, out seconds)
                    ? DateTimeOffset.FromUnixTimeSeconds(seconds) : (DateTimeOffset?)null;
            }
        }

        public void WriteTimestamp(DateTimeOffset timestamp)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(keyPath))
            {
                key.SetValue(valueName, timestamp.ToUnixTimeSeconds().ToString(CultureInfo.InvariantCulture));
            }
        }
    }
}
