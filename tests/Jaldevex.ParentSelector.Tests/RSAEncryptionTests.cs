using System;
using System.Collections.Generic;
using System.Numerics;
using System.Security.Cryptography;
using System.Text;
using Jaldevex.ParentSelectorPL;
using Xunit;

namespace Jaldevex.ParentSelector.Tests
{
    /// <summary>
    /// The license keys' RSA, with a key pair of the test's own (no key of the product's is made).
    /// </summary>
    public class RSAEncryptionTests
    {
        readonly RSAParameters key;
        readonly RSAEncryption rsa = new RSAEncryption();

        public RSAEncryptionTests()
        {
            using (RSACryptoServiceProvider pair = new RSACryptoServiceProvider(1024))
            {
                key = pair.ExportParameters(true);
                rsa.LoadPublicFromXml(pair.ToXmlString(false));
            }
        }

        [Fact]
        public void PublicDecryptionReversesPrivateEncryptionBlockByBlock()
        {
            // Longer than one block holds (128 - 11 bytes), so it takes two.
            byte[] message = Encoding.UTF8.GetBytes("Farm;ff7d0a304d6148d3b35021a29777f9b0;250;x;01/01/2026;12/31/2027;" + new string('#', 80));

            Assert.Equal(message, rsa.PublicDecryption(PrivateEncryption(message)));
        }

        [Fact]
        public void PublicDecryptionRejectsWhatIsNoSuchBlock()
        {
            Assert.Throws<CryptographicException>(delegate { rsa.PublicDecryption(Encoding.UTF8.GetBytes("hello world")); });
            // A whole block, but its value carries no type 1 padding.
            byte[] unpadded = ToBytes(BigInteger.ModPow(12345, ToBigInteger(key.D), ToBigInteger(key.Modulus)), key.Modulus.Length);
            Assert.Throws<CryptographicException>(delegate { rsa.PublicDecryption(unpadded); });
        }

        byte[] PrivateEncryption(byte[] message)
        {
            int size = key.Modulus.Length;
            List<byte> cipher = new List<byte>();
            for (int offset = 0; offset < message.Length; offset += size - 11)
            {
                int length = Math.Min(size - 11, message.Length - offset);
                byte[] block = new byte[size];
                block[1] = 1;
                for (int i = 2; i < size - length - 1; i++)
                {
                    block[i] = 0xFF;
                }
                Array.Copy(message, offset, block, size - length, length);
                cipher.AddRange(ToBytes(BigInteger.ModPow(ToBigInteger(block), ToBigInteger(key.D), ToBigInteger(key.Modulus)), size));
            }
            return cipher.ToArray();
        }

        static BigInteger ToBigInteger(byte[] bigEndian)
        {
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
