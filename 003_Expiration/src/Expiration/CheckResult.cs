/*
 * Immutable outcome of LicenseValidator.Validate: a success flag, a message and the token when one
 * is available. A success builds its message from the token's expiry in local time; a failure
 * takes its message from the caller.
 */
using fennoVan.Licensing;
using StringTables;

namespace Expiration
{
    public sealed class CheckResult
    {
        private readonly bool isValid;
        private readonly string message;
        private readonly LicenseToken token;

        private CheckResult(bool h, string i, LicenseToken token)
        {
            isValid = h;
            message = i;
            this.token = token;
        }

        public bool IsValid() => isValid;
        public string Message() => message;
        public LicenseToken Token => token;

        internal static CheckResult CreateSuccess(LicenseToken h)
        {
            return new CheckResult(true, string.Format(LazyStringTable.GetString65(), h.ExpiresAtTime.ToLocalTime()), h);
        }

        /// <summary>
        /// Validate passes the token only for failures found after the signature has been verified.
        /// </summary>
        internal static CheckResult CreateFailure(string h, LicenseToken token = null)
        {
            return new CheckResult(false, h, token);
        }
    }
}
