using System.AutoUpdate.Core;
using System.AutoUpdate.Library;
using System.Collections.Generic;

namespace System.AutoUpdate.Interfaces
{
    /// <summary>
    /// Lists available versions and fetches their files; VersionParser turns version strings into
    /// Version values.
    /// </summary>
    public interface IUpdateSource
    {
        IVersionParser VersionParser { get; set; }

        event TransferEventHandler TransferStarted;
        event TransferEventHandler TransferProgressChanged;
        event TransferEventHandler TransferEnded;

        List<UpdateVersionInfo> GetVersions();
        bool HasVersion(UpdateVersionInfo info);

        /// <summary>
        /// In TextWebSource this returns before the download finishes, so TransferEnded carries the
        /// outcome.
        /// </summary>
        void Transfer(UpdateVersionInfo info);

        /// <summary>
        /// Returns true if the remote and local hash sums from the File match. If the online flag is raised the
        /// local and remote files will be compared. Make sure, the remote and local file are the same however when using this.
        /// </summary>
        /// <param name="online">Compares remote and local file and return true if remote and local file match to the given hash (default: false)</param>
        bool CheckSignature(UpdateVersionInfo info, bool online = false);
    }
}
