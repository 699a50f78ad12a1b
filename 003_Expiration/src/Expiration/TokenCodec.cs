/*
 * Encodes and decodes license tokens as three dot-separated text segments: a header, the Base64Url
 * JSON of a LicenseToken and a Base64Url ECDSA signature. Sign serializes and encodes the token
 * and signs the header-plus-payload text with SHA-256. TryParse splits and decodes without
 * checking the signature. It returns a ParsedToken holding the token, the exact signed bytes and
 * the signature, which LicenseValidator verifies.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography;
using System.Text;
using fennoVan.Licensing;
using StringTables;

namespace Expiration
{
    public static class TokenCodec
    {
        public const string TokenPrefix = "PPT1";

        public static string Sign(LicenseToken h, ECDsa i)
        {
            string j = Base64Url.ToBase64Url(Serialize(h));
            string l = (((LazyStringTable.GetString61()) + j));
            // The signature covers the ASCII bytes of the header and encoded payload text, not the
            // raw JSON.
            Byte[] m = i.SignData(Encoding.ASCII.GetBytes(l), HashAlgorithmName.SHA256);
            return ((((l) + (LazyStringTable.GetString57())) + (Base64Url.ToBase64Url(m))));
        }

        /// <summary>
        /// h must not be null, since Trim is called on it; Validate rejects blank text before
        /// calling. On false, i is left as default with null fields.
        /// </summary>
        public static bool TryParse(string h, out ParsedToken i)
        {
            i = default;
            // Exactly three segments are required, so a token with an extra dot fails, and the
            // first segment must equal a table header.
            string[] j = h.Trim().Split('.');
            if (((((j.Length) != 3)) || (((((j[0]) != (LazyStringTable.GetString62())))))))
            {
                return false;
            }
            // A segment that fails Base64Url decoding yields null instead of throwing, and that
            // returns false.
            Byte[] l = Base64Url.FromBase64Url(j[1]);
            Byte[] m = Base64Url.FromBase64Url(j[2]);
            if (((((l) == null)) || (((m) == null))))
            {
                return false;
            }
            LicenseToken n = Deserialize(l);
            if (((((n) == null))))
            {
                return false;
            }
            // The signed bytes are rebuilt from the received text, so verification checks what was
            // sent rather than a re-serialization of the token.
            i = new ParsedToken(n, Encoding.ASCII.GetBytes((((((j[0]) + (LazyStringTable.GetString57())) + (j[1]))))), m);
            return true;
        }

        private static Byte[] Serialize(LicenseToken h)
        {
            using (MemoryStream i = new MemoryStream())
            {
                var j = new DataContractJsonSerializer(typeof(LicenseToken));
                j.WriteObject(i, h);
                return i.ToArray();
            }
        }

        private static LicenseToken Deserialize(Byte[] h)
        {
            try
            {
                using (MemoryStream i = new MemoryStream(h))
                {
                    // Malformed JSON or mismatched types give null, so TryParse fails instead of
                    // throwing.
                    return (new DataContractJsonSerializer(typeof(LicenseToken)).ReadObject(i)) as LicenseToken;
                }
            }
            catch (Exception ex) when (ex is SerializationException || ex is InvalidCastException)
            {
                return null;
            }
        }
    }

    public readonly struct ParsedToken
    {
        private readonly LicenseToken token;
        private readonly byte[] payload;
        private readonly byte[] signature;

        public ParsedToken(LicenseToken h, byte[] i, byte[] j)
        {
            token = h;
            payload = i;
            signature = j;
        }

        public LicenseToken Token() => token;
        public byte[] Payload() => payload;
        public byte[] Signature() => signature;
    }

    internal static class Base64Url
    {
        public static string ToBase64Url(byte[] h)
        {
            return Convert.ToBase64String(h).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        /// <summary>
        /// Reverses ToBase64Url: swaps - and _ back, then appends a table suffix chosen by length
        /// mod 4 before standard decoding. A 22-character segment has remainder 2. Undecodable
        /// input returns null rather than a FormatException.
        /// </summary>
        public static byte[] FromBase64Url(string h)
        {
            string i = h.Replace('-', '+').Replace('_', '/');
            string j = i + ((i.Length % 4)) switch { 2 => LazyStringTable.GetString63(), 3 => LazyStringTable.GetString64(), _ => LazyStringTable.GetString0() };
            try
            {
                return Convert.FromBase64String(j);
            }
            catch (FormatException)
            {
                return null;
            }
        }
    }
}
