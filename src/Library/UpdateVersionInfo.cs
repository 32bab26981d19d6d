using System.AutoUpdate.Tools;

namespace System.AutoUpdate.Library
{
    /// <summary>
    /// Specifies version information.
    /// </summary>
    public class UpdateVersionInfo
    {
        /// <summary>
        /// Shared by every instance. Replacing it changes how all local file names are built.
        /// </summary>
        public static UpdateFilenameBuilder FilenameBuilder { get; set; }

        static UpdateVersionInfo()
        {
            FilenameBuilder = new UpdateFilenameBuilder();
        }

        /// <summary>
        /// Gets a professional inofrmation about the version.
        /// </summary>
        public Version UpdateVersion { get; private set; }

        /// <summary>
        /// Gets and sets a release date of the version.
        /// </summary>
        public DateTime UpdateReleaseDate { get; set; }

        /// <summary>
        /// Gets and sets some notes to the version.
        /// </summary>
        public string Notes { get; set; }

        /// <summary>
        /// Gets and sets update file.
        /// </summary>
        public UpdateFile File { get; set; }

        /// <summary>
        /// Created version info.
        /// </summary>
        public UpdateVersionInfo(Version version, long versionSize, DateTime updateReleaseDate)
        {
            UpdateVersion = version;
            UpdateReleaseDate = updateReleaseDate;
            // File is always set here. Equals and GetHashCode depend on it being non-null.
            File = new UpdateFile {FileSize = versionSize};
        }

        #region Equals
        /// <summary>
        /// Built from the same three fields as Equals: version, release date and file size.
        /// </summary>
        public override int GetHashCode()
        {
            return UpdateVersion.GetHashCode() ^ UpdateReleaseDate.GetHashCode() ^ File.FileSize.GetHashCode();
        }
        public override bool Equals(object obj)
        {
            // The types must match exactly, so a subclass instance never equals a base instance
            // with the same values.
            return obj == null || obj.GetType() != GetType()
                ? false
                : (UpdateVersion.Equals(((UpdateVersionInfo)obj).UpdateVersion) &&
                  UpdateReleaseDate.Equals(((UpdateVersionInfo)obj).UpdateReleaseDate) &&
                  File.FileSize.Equals(((UpdateVersionInfo)obj).File.FileSize));
        }
        #endregion
    }
}
