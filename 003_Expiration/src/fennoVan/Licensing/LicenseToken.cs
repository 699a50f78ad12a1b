/*
 * Data contract for the JSON payload inside a signed token, with its Unix-second times also
 * exposed as DateTimeOffset.
 */
using System;
using System.Runtime.Serialization;
using StringTables;

namespace fennoVan.Licensing
{
    [DataContract]
    public sealed class LicenseToken
    {
        /// <summary>
        /// Order fixes the sequence of members in the JSON that TokenCodec.Sign encodes.
        /// </summary>
        [DataMember(Name = "kid", Order = 0)]
        public string KeyId { get; set; }

        [DataMember(Name = "license_id", Order = 1)]
        public string LicenseId { get; set; }

        [DataMember(Name = "user", Order = 2)]
        public string User { get; set; }

        [DataMember(Name = "plan", Order = 3)]
        public string Plan { get; set; }

        [DataMember(Name = "modules", Order = 4)]
        public string[] Modules { get; set; }

        [DataMember(Name = "device_hash", Order = 5)]
        public string DeviceHash { get; set; }

        [DataMember(Name = "issued_at", Order = 6)]
        public long IssuedAt { get; set; }

        [DataMember(Name = "expires_at", Order = 7)]
        public long ExpiresAt { get; set; }

        [DataMember(Name = "key", Order = 8, EmitDefaultValue = false)]
        public string Key { get; set; }

        /// <summary>
        /// These defaults apply only to tokens built in code; DataContractJsonSerializer doesn't
        /// run constructors, so members missing from parsed JSON stay null.
        /// </summary>
        public LicenseToken()
        {
            KeyId = LazyStringTable.GetString0();
            LicenseId = LazyStringTable.GetString0();
            User = LazyStringTable.GetString0();
            Plan = LazyStringTable.GetString0();
            Modules = Array.Empty<string>();
            DeviceHash = LazyStringTable.GetString0();
            Key = LazyStringTable.GetString0();
        }

        public DateTimeOffset IssuedAtTime => DateTimeOffset.FromUnixTimeSeconds(IssuedAt);
        /// <summary>
        /// An absent expires_at deserializes as 0, the Unix epoch, so Validate treats such a token
        /// as expired. Values outside DateTimeOffset's range make FromUnixTimeSeconds throw.
        /// </summary>
        public DateTimeOffset ExpiresAtTime => DateTimeOffset.FromUnixTimeSeconds(ExpiresAt);
    }
}
