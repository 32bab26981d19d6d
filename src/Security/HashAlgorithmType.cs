/*
 * Hash algorithm names, parsed by exact name from each version feed entry.
 */
namespace System.AutoUpdate.Security
{
    public enum HashAlgorithmType
    {
        Md5, Sha1, Sha256, Sha384, Sha512, Ripemd
    }
}
