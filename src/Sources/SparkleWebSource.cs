/*
 * Internal class with no members besides an empty parameterless constructor.
 */
namespace System.AutoUpdate.Sources
{
    internal class SparkleWebSource
    {
        public SparkleWebSource()
        {
        }
    }
}
