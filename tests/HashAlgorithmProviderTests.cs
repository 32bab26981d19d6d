/*
 * Checks HashAlgorithmProvider's file and text hashing against fixed digests of "abc" for each
 * supported algorithm. Each case also checks that both match functions accept the right digest and
 * reject the digest of different content.
 */
using System.AutoUpdate.Security;
using System.IO;
using Xunit;

namespace System.AutoUpdate.Tests
{
    public class HashAlgorithmProviderTests
    {
        // Digests of "abc" from coreutils and openssl.
        [Theory]
        [InlineData(HashAlgorithmType.Md5, "900150983CD24FB0D6963F7D28E17F72")]
        [InlineData(HashAlgorithmType.Sha1, "A9993E364706816ABA3E25717850C26C9CD0D89D")]
        [InlineData(HashAlgorithmType.Sha256, "BA7816BF8F01CFEA414140DE5DAE2223B00361A396177A9CB410FF61F20015AD")]
        [InlineData(HashAlgorithmType.Sha384, "CB00753F45A35E8BB5A03D699AC65007272C32AB0EDED1631A8B605A43FF5BED8086072BA1E7CC2358BAECA134C825A7")]
        [InlineData(HashAlgorithmType.Sha512, "DDAF35A193617ABACC417349AE20413112E6FA4E89A97EA20A9EEEE64B55D39A2192992A274FC1A836BA3C23A3FEEBBD454D4423643CE80E2A9AC94FA54CA49F")]
        [InlineData(HashAlgorithmType.Ripemd, "8EB208F7E05D987A9B044A8E98C6B087F15A0BFC")]
        public void FileAndTextHashesMatchKnownDigests(HashAlgorithmType type, string digest)
        {
            // A temp file lets the file and text paths hash the same three bytes.
            var file = Path.GetTempFileName();
            try
            {
                // WriteAllText writes UTF-8 without a byte order mark, so the file holds exactly
                // the bytes of "abc".
                File.WriteAllText(file, "abc");
                // Digests are compared as uppercase hex with no separators.
                Assert.Equal(digest, HashAlgorithmProvider.CalculateFileHash(file, type));
                Assert.Equal(digest, HashAlgorithmProvider.CalculateTextHash("abc", type));
                Assert.True(HashAlgorithmProvider.HashFileMatch(file, digest, type));
                Assert.True(HashAlgorithmProvider.HashTextMatch("abc", digest, type));
                // The wrong digest is taken from the provider itself, for "abd", so both sides of
                // the mismatch use one format.
                Assert.False(HashAlgorithmProvider.HashFileMatch(file, HashAlgorithmProvider.CalculateTextHash("abd", type), type));
                Assert.False(HashAlgorithmProvider.HashTextMatch("abd", digest, type));
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
