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
                aes.GenerateIV();
                var plain = JsonSerializer.SerializeToUtf8Bytes(this);
                var cipher = aes.EncryptCbc(plain, aes.IV);
                var token = new byte[aes.IV.Length + cipher.Length];
                aes.IV.CopyTo(token, 0);
                cipher.CopyTo(token, aes.IV.Length);
                return Convert.ToBase64String(token).Replace('+', '-').Replace('/', '_').TrimEnd('=');
            }
        }
    }

    public static class IdentityRegistry
    {
        internal static Aes CreateAes()
        {
            var key = BaseDbContext.Configuration == null ? null : BaseDbContext.Configuration["Security:TokenKey"];
            if (string.IsNullOrEmpty(key))
                throw new InvalidOperationException("Security:TokenKey is not configured.");
            var aes = Aes.Create();
            aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(key));
            return aes;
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
                    var iv = new byte[16];
                    Array.Copy(bytes, iv, 16);
                    var plain = aes.DecryptCbc(new ReadOnlySpan<byte>(bytes, 16, bytes.Length - 16), iv);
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
