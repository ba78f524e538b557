/*
 * Encrypts with a bare public key through the framework provider. It reverses private-key
 * encryption by hand with BigInteger.ModPow, checking and stripping the block padding itself.
 * ToBigInteger converts between the two byte orders.
 */
using System;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Security.Cryptography;

namespace UpgradeAccout
{
    public class RSA
    {
        /// <summary>
        /// 公钥加密（PKCS#1 v1.5）
        /// </summary>
        public static byte[] EncryptByPublicKey(byte[] data, byte[] modulus, byte[] exponent)
        {
            using (var rsa = new RSACryptoServiceProvider())
            {
                rsa.ImportParameters(new RSAParameters { Modulus = modulus, Exponent = exponent });
                // Passing false picks the v1.5 padding instead of OAEP; data longer than the
                // modulus length minus 11 bytes throws CryptographicException.
                return rsa.Encrypt(data, false);
            }
        }

        /// <summary>
        /// 公钥解密私钥加密的内容，按密钥长度分块，每块去掉PKCS#1类型1的填充
        /// </summary>
        public static byte[] DecryptByPublicKey(byte[] data, byte[] modulus, byte[] exponent)
        {
            int blockSize = modulus.Length;
            if (data.Length == 0 || data.Length % blockSize != 0)
            {
                throw new CryptographicException("密文长度不是密钥长度的整数倍");
            }
            BigInteger n = ToBigInteger(modulus);
            BigInteger e = ToBigInteger(exponent);
            using (var output = new MemoryStream())
            {
                for (int offset = 0; offset < data.Length; offset += blockSize)
                {
                    byte[] block = new byte[blockSize];
                    Array.Copy(data, offset, block, 0, blockSize);
                    // ToByteArray is little-endian, so the result is reversed; dropping leading
                    // zeros also drops the sign byte BigInteger may add.
                    byte[] plain = BigInteger.ModPow(ToBigInteger(block), e, n).ToByteArray().Reverse().SkipWhile(b => b == 0).ToArray();
                    // 去掉前导0后应为 01 FF..FF 00 数据
                    int sep = Array.IndexOf(plain, (byte)0);
                    // sep is the index of the first 00, and is -1 when there is none; sep < 9
                    // demands at least eight FF bytes. Example: 01, eight FFs, 00, 41 42 gives sep
                    // 9, passes, and writes 41 42.
                    if (plain.Length == 0 || plain[0] != 1 || sep < 9 || plain.Skip(1).Take(sep - 1).Any(b => b != 0xFF))
                    {
                        throw new CryptographicException("填充错误");
                    }
                    output.Write(plain, sep + 1, plain.Length - sep - 1);
                }
                return output.ToArray();
            }
        }

        private static BigInteger ToBigInteger(byte[] bigEndian)
        {
            // Reversal gives the little-endian order BigInteger reads, and the extra 0 byte keeps
            // a set top bit from making the value negative: big-endian 80 becomes 80 00, which is
            // 128, not -128.
            return new BigInteger(bigEndian.Reverse().Concat(new byte[] { 0 }).ToArray());
        }
    }
}
