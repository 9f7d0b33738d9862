using System;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Microsoft.IdentityModel.Tokens;

namespace Renrilix.Partners.Domain.DbStore.Jwt
{
    /// <summary>
    /// The RSA public key that signs the tokens of one audience, kept in the jwt_audience table.
    /// </summary>
    public class KeyService
    {
        private readonly string _connectionString;
        private readonly string _audience;

        public KeyService(string connectionString, string audience)
        {
            _connectionString = connectionString;
            _audience = audience;
        }

        public SecurityKey RsaKey { get; private set; }

        /// <summary>
        /// Loads the audience's key; without a row RsaKey stays null and false is answered.
        /// </summary>
        public Task<bool> ReadRsaKeyAsync()
        {
            var key = PgStore.Single(_connectionString, "select rsa_modulus, rsa_exponent from jwt_audience where audience = @_audience",
                new { _audience }, r => new RSAParameters
                {
                    Modulus = FromHex(r.Get<string>("rsa_modulus")),
                    Exponent = FromHex(r.Get<string>("rsa_exponent"))
                });
            if (key.Modulus != null)
                RsaKey = new RsaSecurityKey(key);
            return Task.FromResult(RsaKey != null);
        }

        private static byte[] FromHex(string hex)
        {
            if (string.IsNullOrWhiteSpace(hex))
                return null;
            hex = hex.Trim();
            if (hex.Length % 2 == 1)
                hex = "0" + hex;
            var bytes = new byte[hex.Length / 2];
            for (var i = 0; i < bytes.Length; i++)
                bytes[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            return bytes;
        }
    }
}
