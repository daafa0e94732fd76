/*
 * Turns an AppIdentity into an opaque token and back. Encrypt serializes the identity to JSON,
 * seals it with AES-GCM under a key derived from the Security:TokenKey setting, and packs nonce,
 * tag and ciphertext into URL-safe Base64. GetIdentityByAuthToken reverses each step and returns
 * null for any token it cannot decode, size-check or verify. Both sides rely on the same
 * NonceSize, TagSize and byte order, so a change to one needs the same change in the other.
 */
namespace Ellano.Security.Principal
{
    using System;
    using System.IO;
    using System.Security.Cryptography;
    using System.Text;
    using System.Text.Json;
    using Ellano.Data;

    public class AppIdentity
    {
        public AppIdentity()
        {
        }

        public AppIdentity(string name, long tenantId)
        {
            Name = name;
            TenantId = tenantId;
        }

        public string Name { get; set; }
        public long TenantId { get; set; }
        public long UserId { get; set; }
        public long SourceId { get; set; }

        public string Encrypt()
        {
            using (var aes = IdentityRegistry.CreateAes())
            {
                var plain = JsonSerializer.SerializeToUtf8Bytes(this);
                // Layout: a 12-byte nonce, then a 16-byte tag, then ciphertext as long as the
                // JSON. For example, 100 bytes of JSON give a 128-byte token.
                var token = new byte[IdentityRegistry.NonceSize + IdentityRegistry.TagSize + plain.Length];
                var nonce = token.AsSpan(0, IdentityRegistry.NonceSize);
                // A fresh random nonce on each call, so encrypting the same identity twice gives
                // two different tokens.
                RandomNumberGenerator.Fill(nonce);
                aes.Encrypt(nonce, plain, token.AsSpan(IdentityRegistry.NonceSize + IdentityRegistry.TagSize), token.AsSpan(IdentityRegistry.NonceSize, IdentityRegistry.TagSize));
                // Swaps '+' and '/' for '-' and '_' and drops the '=' padding so the token fits in
                // a URL. GetIdentityByAuthToken undoes this.
                return Convert.ToBase64String(token).Replace('+', '-').Replace('/', '_').TrimEnd('=');
            }
        }
    }

    public static class IdentityRegistry
    {
        internal const int NonceSize = 12;
        internal const int TagSize = 16;

        internal static AesGcm CreateAes()
        {
            // A missing configuration or an empty key throws here rather than building a cipher.
            var key = BaseDbContext.Configuration == null ? null : BaseDbContext.Configuration["Security:TokenKey"];
            if (string.IsNullOrEmpty(key))
                throw new InvalidOperationException("Security:TokenKey is not configured.");
            // SHA-256 turns a key string of any length into the 32 bytes that AES-256 needs.
            return new AesGcm(SHA256.HashData(Encoding.UTF8.GetBytes(key)), TagSize);
        }

        public static AppIdentity GetIdentityByAuthToken(string token)
        {
            if (string.IsNullOrEmpty(token))
                return null;
            try
            {
                var base64 = token.Replace('-', '+').Replace('_', '/');
                // Restores the '=' padding. For a length of 22, (4 - 22 % 4) % 4 = 2 pad
                // characters are added. For a multiple of 4, the outer % 4 gives 0.
                var bytes = Convert.FromBase64String(base64.PadRight(base64.Length + (4 - base64.Length % 4) % 4, '='));
                using (var aes = CreateAes())
                {
                    // A token shorter than 28 bytes gives a negative length, which throws
                    // ArgumentOutOfRangeException. That is an ArgumentException, so the catch
                    // below turns it into null.
                    var cipher = new ReadOnlySpan<byte>(bytes, NonceSize + TagSize, bytes.Length - NonceSize - TagSize);
                    var plain = new byte[cipher.Length];
                    // Decrypt checks the tag. A changed byte or a different key throws a
                    // CryptographicException, which the catch turns into null.
                    aes.Decrypt(new ReadOnlySpan<byte>(bytes, 0, NonceSize), cipher, new ReadOnlySpan<byte>(bytes, NonceSize, TagSize), plain);
                    // Bytes that are not valid AppIdentity JSON throw JsonException, and the JSON
                    // literal null deserializes to null.
                    return JsonSerializer.Deserialize<AppIdentity>(plain);
                }
            }
            catch (Exception ex) when (ex is FormatException || ex is CryptographicException || ex is ArgumentException || ex is JsonException)
            {
                return null;
            }
        }
    }
}
