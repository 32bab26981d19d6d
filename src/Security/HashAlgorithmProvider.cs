/*
 * Computes file or text digests with the algorithm chosen by HashAlgorithmType and compares them
 * with expected hashes. Each digest is returned as uppercase hex without separators. Both
 * calculators choose the algorithm with the same switch, hash the bytes (the file stream or the
 * UTF-8 text), dispose the algorithm and convert the result. The match methods compare that string
 * with ordinal, case-sensitive equality, so an expected hash must be uppercase to match. The
 * UpdateVersionInfo overload takes the path, hash and type from the version's File.
 */
using System;
using System.AutoUpdate.Library;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace System.AutoUpdate.Security
{
    public static class HashAlgorithmProvider
    {
        public static bool HashFileMatch(string filename, string hash, HashAlgorithmType type)
        {
            return CalculateFileHash(filename, type) == hash;
        }
        public static bool HashTextMatch(string text, string hash, HashAlgorithmType type)
        {
            return CalculateTextHash(text, type) == hash;
        }
        public static bool HashFileMatch(UpdateVersionInfo version)
        {
            return HashFileMatch(version.File.AbsoluteLocalPath, version.File.Hash, version.File.HashType);
        }
        public static string CalculateFileHash(string filename, HashAlgorithmType type)
        {
            HashAlgorithm hash = null;
            // A type outside the six cases leaves hash null.
            switch (type)
            {
                case HashAlgorithmType.Md5:
                    hash = new MD5CryptoServiceProvider();
                    break;
                case HashAlgorithmType.Sha1:
                    hash = new SHA1CryptoServiceProvider();
                    break;
                case HashAlgorithmType.Sha256:
                    hash = new SHA256CryptoServiceProvider();
                    break;
                case HashAlgorithmType.Sha384:
                    hash = new SHA384CryptoServiceProvider();
                    break;
                case HashAlgorithmType.Sha512:
                    hash = new SHA512CryptoServiceProvider();
                    break;
                case HashAlgorithmType.Ripemd:
                    hash = new RIPEMD160Managed();
                    break;
            }

            // A using block accepts a null algorithm, but the file is still opened, so a missing
            // file throws even for an unknown type. For an unknown type that opens, the method
            // falls through to the empty result.
            using (hash)
            using (var fs = new FileStream(filename, FileMode.Open, FileAccess.Read))
            {
                if (hash != null)
                {
                    // ComputeHash reads the stream from its current position to the end.
                    var data = hash.ComputeHash(fs);
                    return ByteArrayToHexString(data);
                }
            }

            return "";
        }
        public static string CalculateTextHash(string text, HashAlgorithmType type)
        {
            HashAlgorithm hash = null;
            switch (type)
            {
                case HashAlgorithmType.Md5:
                    hash = new MD5CryptoServiceProvider();
                    break;
                case HashAlgorithmType.Sha1:
                    hash = new SHA1CryptoServiceProvider();
                    break;
                case HashAlgorithmType.Sha256:
                    hash = new SHA256CryptoServiceProvider();
                    break;
                case HashAlgorithmType.Sha384:
                    hash = new SHA384CryptoServiceProvider();
                    break;
                case HashAlgorithmType.Sha512:
                    hash = new SHA512CryptoServiceProvider();
                    break;
                case HashAlgorithmType.Ripemd:
                    hash = new RIPEMD160Managed();
                    break;
            }

            // An unknown type returns an empty string; a null text throws from GetBytes.
            if (hash != null)
            {
                // The text is encoded as UTF-8 before hashing, so a given string gives the same
                // digest on every machine.
                var data = hash.ComputeHash(Encoding.UTF8.GetBytes(text));
                hash.Dispose();
                return ByteArrayToHexString(data);
            }

            return "";
        }
        private static string ByteArrayToHexString(byte[] bytes)
        {
            // BitConverter turns bytes 0x0A and 0xFF into "0A-FF", and removing the dashes gives
            // "0AFF", already in uppercase.
            return BitConverter.ToString(bytes).Replace("-", "");
        }
    }
}
