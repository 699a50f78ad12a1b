/*
 * Checks a token string in a fixed order and stops at the first failure. The order is length,
 * format, key id lookup, ECDSA signature, device binding, clock rollback against the stored
 * last-check time, issue time, expiry and module rights. Only a fully valid token advances the
 * stored time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using fennoVan.Licensing;
using StringTables;

namespace Expiration
{
    public sealed class LicenseValidator
    {
        public const int MaxTokenLength = 16384;
        public static readonly TimeSpan ClockSkew = TimeSpan.FromHours(24);
        private readonly IReadOnlyDictionary<string, string> publicKeys;
        private readonly LicenseKey licenseKey;
        private readonly IExpiry expiry;

        public LicenseValidator(IReadOnlyDictionary<string, string> h, LicenseKey i, IExpiry j)
        {
            publicKeys = h;
            licenseKey = i;
            expiry = j;
        }

        public CheckResult Validate(string tokenText, DateTimeOffset h, string i)
        {
            if (string.IsNullOrWhiteSpace(tokenText)) return CheckResult.CreateFailure(LazyStringTable.GetString66());
            // Same limit as MaxTokenLength; over-long text gets the same message as unparsable
            // text.
            if ((tokenText.Length > 16384)) return CheckResult.CreateFailure(LazyStringTable.GetString67());

            ParsedToken l;
            if (!TokenCodec.TryParse(tokenText, out l)) return CheckResult.CreateFailure(LazyStringTable.GetString67());

            LicenseToken m = l.Token();
            string n;
            // KeyId can be null because deserialization skips the constructor, and TryGetValue
            // throws on a null key, hence the substitute.
            if (!publicKeys.TryGetValue(m.KeyId ?? LazyStringTable.GetString0(), out n))
                return CheckResult.CreateFailure(LazyStringTable.GetString68());

            using (ECDsa o = EcdsaKeys.ImportPublicKey(n))
            {
                if (!o.VerifyData(l.Payload(), l.Signature(), HashAlgorithmName.SHA256))
                    return CheckResult.CreateFailure(LazyStringTable.GetString69());
            }

            if (!DeviceLicenseService.IsLicenseMatch(m.DeviceHash ?? LazyStringTable.GetString0(), licenseKey))
                return CheckResult.CreateFailure(LazyStringTable.GetString70(), m);

            DateTimeOffset? o2 = expiry.ReadTimestamp();
            // Rollback check: with a stored time T, a current time earlier than T minus 24 hours
            // fails, while T minus 23 hours passes.
            if (((o2 != null) && (h < ((o2.Value) - ClockSkew))))
                return CheckResult.CreateFailure(LazyStringTable.GetString71(), m);

            if (h < m.IssuedAtTime - ClockSkew)
                return CheckResult.CreateFailure(LazyStringTable.GetString72(), m);

            // The expiry instant itself already counts as expired.
            if (h >= m.ExpiresAtTime)
                return CheckResult.CreateFailure(string.Format(LazyStringTable.GetString73(), m.ExpiresAtTime.ToLocalTime()), m);

            // Passes when any module equals the table wildcard string or the requested module i.
            if (!m.Modules.Any(g => g == LazyStringTable.GetString92() || g == i))
                return CheckResult.CreateFailure(LazyStringTable.GetString74(), m);

            // The stored time only moves forward, and it is written only after every check has
            // passed.
            if (((o2 == null) || (h > o2.Value))) expiry.WriteTimestamp(h);

            return CheckResult.CreateSuccess(m);
        }
    }
}
