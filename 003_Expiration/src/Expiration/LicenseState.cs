/*
 * One licence server reply as LicenseService fills it. The setter names come from the service:
 * SetLicenseKey stores the signed token, SetSignature the error (null when a token came back),
 * SetActivated the server's revoked flag, SetExpiry the server's clock, and DeviceId the server's
 * message or, when offline, the readable network cause. Not App.Excel.LicenseState, 001's static
 * helper of the same name.
 */
using System;

namespace Expiration
{
    public sealed class LicenseState
    {
        private bool offline;
        private string token;
        private string error;
        private bool revoked;
        private DateTimeOffset? serverTime;

        /// <summary>The server's message, or the cause of an offline state.</summary>
        public string DeviceId { get; set; }

        public void SetOffline(bool value) => offline = value;
        public bool IsOffline() => offline;

        /// <summary>The token text the server issued; null when it issued none.</summary>
        public void SetLicenseKey(string value) => token = value;
        public string GetLicenseKey() => token;

        /// <summary>The server's error; null when a token came back.</summary>
        public void SetSignature(string value) => error = value;
        public string GetSignature() => error;

        /// <summary>Whether the server reported the licence revoked.</summary>
        public void SetActivated(bool value) => revoked = value;
        public bool IsActivated() => revoked;

        /// <summary>The server's clock at the reply, or null when it sent none.</summary>
        public void SetExpiry(DateTimeOffset? value) => serverTime = value;
        public DateTimeOffset? GetExpiry() => serverTime;
    }
}
