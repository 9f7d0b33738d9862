/*
 * Hashes the UTF-8 bytes of a string with MD5 or SHA-1 and turns the digest into hex through Hex;
 * a null text makes GetBytes throw.
 */
using System.Security.Cryptography;
using System.Text;

namespace Renrilix.Partners.Api.Common.Secure
{
    /// <summary>
    /// Lower-case hex digests of UTF-8 text, as WebPay's signatures are.
    /// </summary>
    public static class Secure
    {
        public static string MD5(string text)
        {
            using (var md5 = System.Security.Cryptography.MD5.Create())
                return Hex(md5.ComputeHash(Encoding.UTF8.GetBytes(text)));
        }

        public static string ComputeSHA1Signature(string text)
        {
            using (var sha1 = SHA1.Create())
                return Hex(sha1.ComputeHash(Encoding.UTF8.GetBytes(text)));
        }

        private static string Hex(byte[] hash)
        {
            // Two characters per byte: a 16-byte MD5 digest gives 32 characters and a 20-byte
            // SHA-1 digest gives 40.
            var builder = new StringBuilder(hash.Length * 2);
            // "x2" pads each byte to two lower-case digits, so 0x0A becomes "0a" and not "a".
            foreach (var b in hash)
                builder.Append(b.ToString("x2"));
            return builder.ToString();
        }
    }
}
