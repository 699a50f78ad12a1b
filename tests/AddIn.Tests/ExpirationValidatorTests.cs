/*
 * Tests LicenseValidator and TokenCodec with P-256 key pairs made by BouncyCastle for each run,
 * tokens signed through TokenCodec.Sign, and a counting IExpiry that stands in for the stored
 * timestamp. By default the validator gets a key table mapping key id k1 to Key's public key, the
 * test device key and the counting store. The theory gives each kind of bad token its own check.
 * It asserts that the token is rejected there, whether the parsed token is still attached to the
 * result, and whether the stored time was read or written on the way.
 */
using System;
using System.Collections.Generic;
using Expiration;
using fennoVan.Licensing;
using Org.BouncyCastle.Asn1.Sec;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Xunit;

public class ExpirationValidatorTests
{
    /// <summary>
    /// Counts reads and writes, so a test can tell whether validation reached the steps that
    /// consult the stored time and whether it moved it.
    /// </summary>
    private sealed class FakeExpiry : IExpiry
    {
        public DateTimeOffset? Stored;
        public int Reads, Writes;
        public DateTimeOffset? ReadTimestamp() { Reads++; return Stored; }
        public void WriteTimestamp(DateTimeOffset timestamp) { Writes++; Stored = timestamp; }
    }

    private static readonly DateTimeOffset Now = new DateTimeOffset(2030, 6, 1, 12, 0, 0, TimeSpan.Zero);
    private static readonly LicenseKey Device = new LicenseKey("ab12-cd34");
    /// <summary>
    /// Two independent pairs: Key is trusted as k1, while OtherKey signs tokens that must fail
    /// signature verification against it.
    /// </summary>
    private static readonly (BouncyEcdsa Signer, string PublicKey) Key = NewKey(), OtherKey = NewKey();

    /// <summary>
    /// Returns a signer for the pair and the public key as Base64 of its DER SubjectPublicKeyInfo,
    /// the form the validator's key table holds.
    /// </summary>
    private static (BouncyEcdsa, string) NewKey()
    {
        var generator = new ECKeyPairGenerator();
        generator.Init(new ECKeyGenerationParameters(SecObjectIdentifiers.SecP256r1, new SecureRandom()));
        var pair = generator.GenerateKeyPair();
        return (new BouncyEcdsa((ECPublicKeyParameters)pair.Public, (ECPrivateKeyParameters)pair.Private),
                Convert.ToBase64String(SubjectPublicKeyInfoFactory.CreateSubjectPublicKeyInfo(pair.Public).GetEncoded()));
    }

    /// <summary>
    /// A token that passes every check unless altered: key k1, module m, this device's hash, issued
    /// a day before Now and expiring 30 days after it.
    /// </summary>
    private static LicenseToken Token() => new LicenseToken
    {
        KeyId = "k1", LicenseId = "L-1", Plan = "p", Modules = new[] { "m" }, DeviceHash = "AB12CD34",
        IssuedAt = Now.AddDays(-1).ToUnixTimeSeconds(), ExpiresAt = Now.AddDays(30).ToUnixTimeSeconds(),
    };

    private static string Sign(LicenseToken token, BouncyEcdsa key = null) => TokenCodec.Sign(token, key ?? Key.Signer);

    private static LicenseValidator Validator(IExpiry expiry, IReadOnlyDictionary<string, string> keys = null) =>
        new LicenseValidator(keys ?? new Dictionary<string, string> { ["k1"] = Key.PublicKey }, Device, expiry);

    [Fact]
    public void GenuineTokenPassesAndMovesTheStoredTimeOnlyForward()
    {
        // The stored time starts at Now plus ClockSkew, the latest value that still passes at Now;
        // a pass at Now must leave it unchanged, and the spaces and newline around the token must
        // be tolerated.
        var expiry = new FakeExpiry { Stored = Now + LicenseValidator.ClockSkew };
        var result = Validator(expiry).Validate(" " + Sign(Token()) + "\n", Now, "m");
        Assert.True(result.IsValid());
        Assert.Equal("L-1", result.Token.LicenseId);
        Assert.Equal(Now + LicenseValidator.ClockSkew, expiry.Stored);
        // Two days on, the same token passes again and the stored time moves forward to the new
        // now.
        Assert.True(Validator(expiry).Validate(Sign(Token()), Now.AddDays(2), "m").IsValid());
        Assert.Equal(Now.AddDays(2), expiry.Stored);
    }

    // Each forged token fails at its own step; several also fail later steps, which must not be reached.
    [Theory]
    [InlineData("blank", false)]
    [InlineData("too long", false)]
    [InlineData("format", false)]
    [InlineData("product table", false)]
    [InlineData("key id", false)]
    [InlineData("signature", false)]
    [InlineData("tampered", false)]
    [InlineData("device", true)]
    [InlineData("rollback", true)]
    [InlineData("issued later", true)]
    [InlineData("expired", true)]
    [InlineData("module", true)]
    public void ForgedTokenStopsAtItsCheck(string forgery, bool tokenAttached)
    {
        var expiry = new FakeExpiry();
        IReadOnlyDictionary<string, string> keys = null;
        var token = Token();
        // later fails both the device and the expiry checks, so the cases that sign it show that
        // an earlier step stops validation before those are reached.
        var later = Token();
        later.DeviceHash = "other";
        later.ExpiresAt = Now.ToUnixTimeSeconds();
        string text = null;
        switch (forgery)
        {
            case "blank": text = "  "; break;
            case "too long": text = new string('A', LicenseValidator.MaxTokenLength + 1); break;
            case "format": text = "a.b"; break;
            // The genuine token is checked against the product's key table instead of the test's,
            // so the k1 key made here is not trusted there.
            case "product table": text = Sign(token); keys = EcdsaKeys.ProductKeys; break;
            case "key id": later.KeyId = "k2"; text = Sign(later); break;
            case "signature": text = Sign(later, OtherKey.Signer); break;
            case "tampered":
                var parts = Sign(token).Split('.');
                // Keeps the genuine header and signature around later's payload, so the signature
                // no longer matches the bytes it covers.
                text = parts[0] + "." + Sign(later).Split('.')[1] + "." + parts[2];
                break;
            case "device": text = Sign(later); break;
            // A stored time one second past Now plus ClockSkew means the clock has gone back by
            // more than the tolerance.
            case "rollback": text = Sign(token); expiry.Stored = Now + LicenseValidator.ClockSkew + TimeSpan.FromSeconds(1); break;
            // Issued one second beyond the furthest future time that ClockSkew tolerates.
            case "issued later": token.IssuedAt = (Now + LicenseValidator.ClockSkew).ToUnixTimeSeconds() + 1; text = Sign(token); break;
            case "expired": token.ExpiresAt = Now.ToUnixTimeSeconds(); text = Sign(token); break;
            case "module": token.Modules = new[] { "n" }; text = Sign(token); break;
        }
        var result = Validator(expiry, keys).Validate(text, Now, "m");
        Assert.False(result.IsValid());
        Assert.Equal(tokenAttached, result.Token != null);
        // Only cases failing at rollback or after it read the stored time, and no failing case may
        // write it.
        Assert.Equal(forgery == "rollback" || forgery == "issued later" || forgery == "expired" || forgery == "module", expiry.Reads > 0);
        Assert.Equal(0, expiry.Writes);
    }

    [Fact]
    public void SignedTokenRoundTrips()
    {
        ParsedToken parsed;
        Assert.True(TokenCodec.TryParse(Sign(Token()), out parsed));
        Assert.Equal(new[] { "m" }, parsed.Token().Modules);
        Assert.Equal(Token().ExpiresAt, parsed.Token().ExpiresAt);
        using (var key = EcdsaKeys.ImportPublicKey(Key.PublicKey))
            Assert.True(key.VerifyData(parsed.Payload(), parsed.Signature(), System.Security.Cryptography.HashAlgorithmName.SHA256));
    }

    [Theory]
    [InlineData("two segments")]
    [InlineData("four segments")]
    [InlineData("header")]
    [InlineData("payload base64")]
    [InlineData("payload type")]
    [InlineData("signature base64")]
    public void TokenCodecRejectsMalformedTokens(string fault)
    {
        // Each case breaks one part of a validly signed token: the segment count, the header, the
        // payload's Base64, the payload's JSON types or the signature's Base64.
        var parts = Sign(Token()).Split('.');
        switch (fault)
        {
            case "two segments": parts = new[] { parts[0], parts[1] }; break;
            case "four segments": parts = new[] { parts[0], parts[1], parts[2], parts[2] }; break;
            case "header": parts[0] = "X" + parts[0]; break;
            case "payload base64": parts[1] = "A"; break;
            // Valid unpadded Base64 of JSON in which modules is a number rather than an array, so
            // only the type check can reject it.
            case "payload type": parts[1] = Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes("{\"modules\":5}")).TrimEnd('='); break;
            case "signature base64": parts[2] = "A"; break;
        }
        ParsedToken parsed;
        Assert.False(TokenCodec.TryParse(string.Join(".", parts), out parsed));
    }
}
