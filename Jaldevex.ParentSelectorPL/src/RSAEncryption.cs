using System;
using System.Collections.Generic;
using System.Numerics;
using System.Security.Cryptography;
using System.Xml;

namespace Jaldevex.ParentSelectorPL
{
    /// <summary>
    /// RSA with a public key alone: reads the key from its XML form and undoes an encryption
    /// made with the private key (PKCS#1 type 1 padding), one modulus-sized block at a time.
    /// </summary>
    public class RSAEncryption
    {
        BigInteger modulus;
        BigInteger exponent;
        int blockSize;

        /// <summary>
        /// Reads the Modulus and Exponent (base64, big-endian) of an RSAKeyValue document.
        /// </summary>
        public void LoadPublicFromXml(string publicKeyXml)
        {
            XmlDocument key = new XmlDocument();
            key.LoadXml(publicKeyXml);
            byte[] modulusBytes = Convert.FromBase64String(key.DocumentElement["Modulus"].InnerText);
            blockSize = modulusBytes.Length;
            modulus = ToBigInteger(modulusBytes);
            exponent = ToBigInteger(Convert.FromBase64String(key.DocumentElement["Exponent"].InnerText));
        }

        /// <summary>
        /// Computes c^e mod n for each block and strips its padding; throws a
        /// CryptographicException for input that is not such blocks.
        /// </summary>
        public byte[] PublicDecryption(byte[] cipherText)
        {
            if (cipherText.Length == 0 || cipherText.Length % blockSize != 0)
            {
                throw new CryptographicException("The data is not a whole number of key-sized blocks.");
            }
            List<byte> plainText = new List<byte>();
            for (int offset = 0; offset < cipherText.Length; offset += blockSize)
            {
                byte[] block = new byte[blockSize];
                Array.Copy(cipherText, offset, block, 0, blockSize);
                BigInteger value = ToBigInteger(block);
                if (value >= modulus)
                {
                    throw new CryptographicException("A block is larger than the modulus.");
                }
                plainText.AddRange(RemovePadding(ToBytes(BigInteger.ModPow(value, exponent, modulus), blockSize)));
            }
            return plainText.ToArray();
        }

        /// <summary>
        /// A type 1 block reads 00 01, at least eight FF bytes, 00, then the data.
        /// </summary>
        static byte[] RemovePadding(byte[] block)
        {
            int index = 2;
            while (index < block.Length && block[index] == 0xFF)
            {
                index++;
            }
            if (block[0] != 0 || block[1] != 1 || index < 10 || index == block.Length || block[index] != 0)
            {
                throw new CryptographicException("A block does not hold PKCS#1 type 1 padding.");
            }
            byte[] data = new byte[block.Length - index - 1];
            Array.Copy(block, index + 1, data, 0, data.Length);
            return data;
        }

        static BigInteger ToBigInteger(byte[] bigEndian)
        {
            // BigInteger reads little-endian two's complement: reverse and add a zero sign byte.
            byte[] littleEndian = new byte[bigEndian.Length + 1];
            for (int i = 0; i < bigEndian.Length; i++)
            {
                littleEndian[i] = bigEndian[bigEndian.Length - 1 - i];
            }
            return new BigInteger(littleEndian);
        }

        static byte[] ToBytes(BigInteger value, int length)
        {
            byte[] littleEndian = value.ToByteArray();
            byte[] bigEndian = new byte[length];
            for (int i = 0; i < length && i < littleEndian.Length; i++)
            {
                bigEndian[length - 1 - i] = littleEndian[i];
            }
            return bigEndian;
        }
    }
}
