/*
 * This machine's device identity, sent to the licence server as "device" and matched against a
 * token's device_hash. Current() derives it from the machine and user names: the first 16 bytes
 * of their SHA-256 in upper-case hex, so it is stable per machine and user and names neither.
 * GetNormalizedKey drops spaces and dashes and upper-cases, so a copied code compares equal.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Expiration
{
    public sealed class LicenseKey
    {
        private readonly string key;

        public LicenseKey(string deviceId)
        {
            key = new string((deviceId ?? string.Empty).Where(c => !char.IsWhiteSpace(c) && c != '-').ToArray()).ToUpperInvariant();
        }

        public static LicenseKey Current()
        {
            using (SHA256 sha = SHA256.Create())
            {
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName + "\\" + Environment.UserName));
                return new LicenseKey(BitConverter.ToString(hash, 0, 16));
            }
        }

        public string GetNormalizedKey() => key;
    }

    public static class DeviceLicenseService
    {
        /// <summary>
        /// The server binds a token to the device it was sent, so device_hash holds that device's
        /// normalized key. An empty or different one is no match.
        /// </summary>
        public static bool IsLicenseMatch(string deviceHash, LicenseKey device)
        {
            string own = device.GetNormalizedKey();
            return own.Length > 0 && new LicenseKey(deviceHash).GetNormalizedKey() == own;
        }
    }
}
