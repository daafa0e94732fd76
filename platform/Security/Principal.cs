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
                var token = new byte[12 + 16 + plain.Length];
                RandomNumberGenerator.Fill(token.AsSpan(0, 12));
                aes.Encrypt(token.AsSpan(0, 12), plain, token.AsSpan(28), token.AsSpan(12, 16));
                return Convert.ToBase64String(token).Replace('+', '-').Replace('/', '_').TrimEnd('=');
            }
        }
    }

    public static class IdentityRegistry
    {
        internal static AesGcm CreateAes()
        {
            var key = BaseDbContext.Configuration == null ? null : BaseDbContext.Configuration["Security:TokenKey"];
            if (string.IsNullOrEmpty(key))
                throw new InvalidOperationException("Security:TokenKey is not configured.");
            return new AesGcm(SHA256.HashData(Encoding.UTF8.GetBytes(key)), 16);
        }

        public static AppIdentity GetIdentityByAuthToken(string token)
        {
            if (string.IsNullOrEmpty(token))
                return null;
            try
            {
                var base64 = token.Replace('-', '+').Replace('_', '/');
                var bytes = Convert.FromBase64String(base64.PadRight(base64.Length + (4 - base64.Length % 4) % 4, '='));
                using (var aes = CreateAes())
                {
                    var cipher = new ReadOnlySpan<byte>(bytes, 28, bytes.Length - 28);
                    var plain = new byte[cipher.Length];
                    aes.Decrypt(new ReadOnlySpan<byte>(bytes, 0, 12), cipher, new ReadOnlySpan<byte>(bytes, 12, 16), plain);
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
