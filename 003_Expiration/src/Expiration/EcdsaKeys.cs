/*
 * ECDSA keys for token signatures. Public key text is the base64 of a DER SubjectPublicKeyInfo
 * (an EC key on a named curve, P-256 for SHA-256 tokens). Mono has no ECDsa implementation of its
 * own, so the keys are BouncyEcdsa instances that hand the curve math to BouncyCastle while
 * keeping .NET's signature form: r and s as fixed-length big-endian halves (IEEE P1363).
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Utilities;
using BigInteger = Org.BouncyCastle.Math.BigInteger;

namespace Expiration
{
    public static class EcdsaKeys
    {
        /// <summary>
        /// The product's key ids and public keys. They are not in the repository in readable
        /// form, so the table is left empty: every token then fails at the key id step. Tests build
        /// their own LicenseValidator with a key pair they make.
        /// </summary>
        public static readonly IReadOnlyDictionary<string, string> ProductKeys = new Dictionary<string, string>();

        public static ECDsa ImportPublicKey(string publicKeyText)
        {
            var key = PublicKeyFactory.CreateKey(Convert.FromBase64String(publicKeyText)) as ECPublicKeyParameters;
            if (key == null) throw new CryptographicException("Not an EC public key.");
            return new BouncyEcdsa(key, null);
        }
    }

    /// <summary>An ECDsa over BouncyCastle keys; it signs only when it holds the private key.</summary>
    public sealed class BouncyEcdsa : ECDsa
    {
        private readonly ECPublicKeyParameters publicKey;
        private readonly ECPrivateKeyParameters privateKey;
        private readonly int fieldBytes;

        public BouncyEcdsa(ECPublicKeyParameters publicKey, ECPrivateKeyParameters privateKey)
        {
            this.publicKey = publicKey;
            this.privateKey = privateKey;
            KeySizeValue = publicKey.Parameters.N.BitLength;
            fieldBytes = (KeySizeValue + 7) / 8;
        }

        public override byte[] SignHash(byte[] hash)
        {
            if (privateKey == null) throw new CryptographicException("No private key.");
            var signer = new ECDsaSigner();
            signer.Init(true, new ParametersWithRandom(privateKey, new SecureRandom()));
            BigInteger[] rs = signer.GenerateSignature(hash);
            return Arrays.Concatenate(BigIntegers.AsUnsignedByteArray(fieldBytes, rs[0]), BigIntegers.AsUnsignedByteArray(fieldBytes, rs[1]));
        }

        public override bool VerifyHash(byte[] hash, byte[] signature)
        {
            if (signature == null || signature.Length != 2 * fieldBytes) return false;
            var signer = new ECDsaSigner();
            signer.Init(false, publicKey);
            return signer.VerifySignature(hash, new BigInteger(1, signature, 0, fieldBytes), new BigInteger(1, signature, fieldBytes, fieldBytes));
        }

        protected override byte[] HashData(byte[] data, int offset, int count, HashAlgorithmName hashAlgorithm)
        {
            return DigestUtilities.CalculateDigest(hashAlgorithm.Name, Arrays.CopyOfRange(data, offset, offset + count));
        }
    }
}
