/*
 * Fills a new buffer of the given length with cryptographically strong random bytes; length 0
 * gives an empty array.
 */
using System.Security.Cryptography;

namespace UpgradeAccout
{
    public class RandomBuilder
    {
        public static byte[] BuilderRandomBytes(int length)
        {
            byte[] bytes = new byte[length];
            using (var rng = new RNGCryptoServiceProvider())
            {
                rng.GetBytes(bytes);
            }
            return bytes;
        }
    }
}
