namespace System.AutoUpdate.Library
{
    /// <summary>
    /// Provides methods for creating and parsing the names of update versions.
    /// </summary>
    public class UpdateFilenameBuilder
    {
        /// <summary>
        /// Creates a new instance of the class UpdateFilenameBuilder.
        /// </summary>
        public UpdateFilenameBuilder()
        {
        }

        public void Parse(string filename)
        {

        }

        /// <summary>
        /// Creates the filename for the version info.
        /// </summary>
        /// <param name="version"> Version info.</param>
        /// <returns> Filename.</returns>
        public string Build(UpdateVersionInfo version)
        {
            // Month and day are not zero-padded. Version 1.2 released on the 7th of March gives
            // "updatepkg-1.2-<year>-3-7-0".
            return "updatepkg-" + version.UpdateVersion + "-" + version.UpdateReleaseDate.Year + "-" +
                   version.UpdateReleaseDate.Month + "-" + version.UpdateReleaseDate.Day + "-0";
        }

        /// <summary>
        /// Creates the filename for the version info with a copy number.
        /// </summary>
        /// <param name="version">Version info.</param>
        /// <param name="copy">Copy number.</param>
        /// <returns>Filename.</returns>
        public string Build(UpdateVersionInfo version, int copy)
        {
            // Same name with the given copy number. Copy 2 ends in "-3-7-2" for the same release.
            return "updatepkg-" + version.UpdateVersion + "-" + version.UpdateReleaseDate.Year + "-" +
                  version.UpdateReleaseDate.Month + "-" + version.UpdateReleaseDate.Day + "-" + copy;
        }

    }
}
