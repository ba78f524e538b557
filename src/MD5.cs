/*
 * Hashes text to a lowercase hex MD5 digest.
 */
using System.Text;

namespace UpgradeAccout
{
    public class MD5
    {
        /// <summary>
        /// UTF-8文本的32位小写MD5
        /// </summary>
        public static string GetMD5_32(string str)
        {
            // The full name is needed because this class is itself named MD5; "x2" then turns each
            // of the 16 bytes into two digits, so 0x0A gives 0a and the result is 32 characters.
            using (var md5 = System.Security.Cryptography.MD5.Create())
            {
                StringBuilder sb = new StringBuilder(32);
                foreach (byte b in md5.ComputeHash(Encoding.UTF8.GetBytes(str)))
                {
                    sb.Append(b.ToString("x2"));
                }
                return sb.ToString();
            }
        }
    }
}
