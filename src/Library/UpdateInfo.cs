using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.AutoUpdate.Tools;

namespace System.AutoUpdate.Library
{
    /// <summary>
    /// Represents transferable version repository
    /// </summary>
    public class UpdateInfo
    {
        /// <summary>
        /// Gets and sets available versions.
        /// </summary>
        public SortedSet<UpdateVersionInfo> AvailableVersions { get; protected set; }

        /// <summary>
        /// Gets number of available versions.
        /// </summary>
        public int Count { get { return AvailableVersions.Count; } }

        /// <summary>
        /// Gets summarized size of the update.
        /// </summary>
        public Int64 UpdateSize
        {
            // Sum of each version's FileSize. An empty set gives 0.
            get
            {
                long result = 0;
                foreach (UpdateVersionInfo uvi in AvailableVersions)
                    result += uvi.File.FileSize;

                return result;
            }
        }

        /// <summary>
        /// Gets and sets temporary directory for file transfers.
        /// </summary>
        public string TemporaryDirectory { get; set; }

        /// <summary>
        /// Gets and sets absolute application bootstrap path.
        /// </summary>
        public string ApplicationRoot { get; set; }

        /// <summary>
        /// Gets and sets active update package.
        /// </summary>
        public UpdatePackage UpdatePackage { get; set; }

        /// <summary>
        /// creates new update repository
        /// </summary>
        public UpdateInfo()
        {
            // The comparer decides ordering and duplicates. Versions it treats as equal are kept
            // only once.
            AvailableVersions = new SortedSet<UpdateVersionInfo>(new UpdateVersionInfoComparer());
            // Ends with a separator because UpdatePackage appends directory names by plain
            // concatenation.
            TemporaryDirectory = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + Path.DirectorySeparatorChar;
            // Also ends with a separator, for the same kind of concatenation.
            ApplicationRoot = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + Path.DirectorySeparatorChar;
        }
    }
}
