/*
 * Contract for turning a version string from a source into a Version.
 */
namespace System.AutoUpdate.Interfaces
{
    public interface IVersionParser
    {
        Version Parse(string versionString);
    }
}
