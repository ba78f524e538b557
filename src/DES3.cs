/*
 * Encrypts a whole buffer with Triple DES in one TransformFinalBlock call.
 */
using System.Security.Cryptography;

namespace UpgradeAccout
{
    public class DES3
    {
        /// <summary>
        /// 3DES加密（ECB，PKCS7填充），key为24字节
        /// </summary>
        public static byte[] Encrypt(byte[] data, byte[] key)
        {
            using (var des = new TripleDESCryptoServiceProvider())
            {
                // The Key setter accepts only 16- or 24-byte keys and throws
                // CryptographicException for other sizes or a known weak key.
                des.Key = key;
                des.Mode = CipherMode.ECB;
                des.Padding = PaddingMode.PKCS7;
                using (ICryptoTransform encryptor = des.CreateEncryptor())
                {
                    return encryptor.TransformFinalBlock(data, 0, data.Length);
                }
            }
        }
    }
}
