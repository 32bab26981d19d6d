/*
 * Default parser; the Version constructor throws on strings such as "1" or "v1.2".
 */
using System.AutoUpdate.Interfaces;

namespace System.AutoUpdate.Tools
{
    public class UpdateVersionParser : IVersionParser
    {
        public Version Parse(string versionString)
        {
            return new Version(versionString);
        }
    }
}
