/*
 * Round-trips AES encryption through files and byte buffers with a fixed key and IV, and checks
 * Base64 encoding and decoding in plain and URL-safe forms.
 */
using System.IO;
using System.Text;
using Carbon.Core;
using Xunit;

namespace Carbon.Core.Tests
{
    public class CryptoTests
    {
        /// <summary>
        /// 32 bytes, the AES-256 key length. The IV below is 16 bytes, one AES block.
        /// </summary>
        private static readonly byte[] kKey = Encoding.ASCII.GetBytes("0123456789abcdef0123456789abcdef");
        private static readonly byte[] kIV = Encoding.ASCII.GetBytes("fedcba9876543210");

        [Fact]
        public void AesFileAndBufferRoundTripRestoreTheContent()
        {
            string dir = Directory.CreateTempSubdirectory().FullName;
            string plain = Path.Combine(dir, "plain.txt");
            string secret = Path.Combine(dir, "secret.bin");
            string back = Path.Combine(dir, "back.txt");
            File.WriteAllText(plain, "carbon core");

            Crypto.EncryptFileAES(plain, secret, kKey, kIV);
            Assert.NotEqual(File.ReadAllBytes(plain), File.ReadAllBytes(secret));
            Crypto.DecryptFileAES(secret, back, kKey, kIV);

            Assert.Equal("carbon core", File.ReadAllText(back));
            // Decrypting into a byte array, whether from the file or from a buffer, gives the same
            // UTF-8 text as decrypting to a file.
            Assert.Equal("carbon core", Encoding.UTF8.GetString(Crypto.DecryptFileAES(secret, kKey, kIV)));
            Assert.Equal("carbon core", Encoding.UTF8.GetString(Crypto.DecryptBufferAES(File.ReadAllBytes(secret), kKey, kIV)));
            Directory.Delete(dir, true);
        }

        [Fact]
        public void Base64RoundTripsTextAndUrlForms()
        {
            // The input includes +, / and ?, which both forms must restore unchanged.
            Assert.Equal("a+b/c?", Base64.Decode(Base64.Encode("a+b/c?")));
            Assert.Equal("a+b/c?", Base64.DecodeURL(Base64.EncodeURL("a+b/c?")));
        }
    }
}
