using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Jaldevex.ParentSelectorPL;
using Xunit;

namespace Jaldevex.ParentSelector.Tests
{
    /// <summary>
    /// The license keys' RSA, with a key pair of the test's own (no key of the product's is made).
    /// A PKCS#1 v1.5 signature is a private-key encryption of the hash's DigestInfo with type 1
    /// padding, so the framework's signing makes the blocks.
    /// </summary>
    public class RSAEncryptionTests
    {
        // DigestInfo of SHA-1, which precedes the 20-byte hash in a signed block.
        static readonly byte[] Sha1DigestInfo = { 0x30, 0x21, 0x30, 0x09, 0x06, 0x05, 0x2B, 0x0E, 0x03, 0x02, 0x1A, 0x05, 0x00, 0x04, 0x14 };

        readonly RSACryptoServiceProvider pair = new RSACryptoServiceProvider(1024);
        readonly RSAEncryption rsa = new RSAEncryption();

        public RSAEncryptionTests()
        {
            rsa.LoadPublicFromXml(pair.ToXmlString(false));
        }

        [Fact]
        public void PublicDecryptionReversesPrivateEncryptionBlockByBlock()
        {
            byte[] first = Hash("Farm;ff7d0a304d6148d3b35021a29777f9b0");
            byte[] second = Hash("Server;817e2a10531a4a8cb64252d840607e4d");

            byte[] plainText = rsa.PublicDecryption(Sign(first).Concat(Sign(second)).ToArray());

            Assert.Equal(Sha1DigestInfo.Concat(first).Concat(Sha1DigestInfo).Concat(second).ToArray(), plainText);
        }

        [Fact]
        public void PublicDecryptionRejectsWhatIsNoSuchBlock()
        {
            Assert.Throws<CryptographicException>(delegate { rsa.PublicDecryption(Encoding.UTF8.GetBytes("hello world")); });
            // A whole block below the modulus whose value carries no type 1 padding.
            byte[] unpadded = new byte[128];
            unpadded[127] = 2;
            Assert.Throws<CryptographicException>(delegate { rsa.PublicDecryption(unpadded); });
        }

        static byte[] Hash(string text)
        {
            using (SHA1 sha1 = SHA1.Create())
            {
                return sha1.ComputeHash(Encoding.UTF8.GetBytes(text));
            }
        }

        byte[] Sign(byte[] hash)
        {
            return pair.SignHash(hash, CryptoConfig.MapNameToOID("SHA1"));
        }
    }
}
