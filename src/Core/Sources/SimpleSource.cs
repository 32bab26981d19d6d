using System.Collections.Generic;
using System.AutoUpdate.Interfaces;
using System.AutoUpdate.Library;
using System.AutoUpdate.Exceptions;

namespace System.AutoUpdate.Core.Sources
{
    /// <summary>
    /// Represents virtual file source
    /// </summary>
    public abstract class SimpleSource : IUpdateSource
    {
        /// <summary>
        /// Gets and sets versions available in online repository.
        /// </summary>
        protected Dictionary<UpdateVersionInfo, Object> AvailableVersions { get; private set; }

        /// <summary>
        /// Gets custom version parser for this source
        /// </summary>
        public IVersionParser VersionParser { get; set; }

        /// <summary>
        /// Loads and parses online versions.
        /// Fills AvailableVersions collection.
        /// </summary>
        protected abstract void LoadVersions();

        /// <summary>
        /// Gets all available versions.
        /// </summary>
        /// <returns></returns>
        public List<UpdateVersionInfo> GetVersions()
        {
            // Returns a copy, so changing the list leaves AvailableVersions unchanged. The order
            // follows dictionary enumeration and is not sorted by version.
            return new List<UpdateVersionInfo>(AvailableVersions.Keys);
        }

        /// <summary>
        /// Starts transfer update file to local machine
        /// </summary>
        /// <param name="info">Version info</param>
        public abstract void Transfer(UpdateVersionInfo info);

        /// <summary>
        /// Checks file validity and compares hashes 
        /// </summary>
        /// <param name="info">Version info</param>
        /// <param name="online">if true get hash from online source, if false get hash from version info</param>
        /// <returns></returns>
        public abstract bool CheckSignature(UpdateVersionInfo info, Boolean online = false);

        /// <summary>
        /// Creates new update source
        /// </summary>
        protected SimpleSource()
        {
            // Starts empty, so GetVersions returns an empty list until LoadVersions fills it.
            AvailableVersions = new Dictionary<UpdateVersionInfo, Object>();
        }

        /// <summary>
        /// Returns true if file exsits in source
        /// </summary>
        /// <param name="info">version info</param>
        /// <returns></returns>
        public bool HasVersion(UpdateVersionInfo info)
        {
            // Lookup uses UpdateVersionInfo.Equals: version, release date and file size. An entry
            // with different notes or paths still counts as present.
            return AvailableVersions.ContainsKey(info);
        }

        /// <summary>
        /// Events without subscribers are skipped. Event types that are not handled are ignored.
        /// </summary>
        protected void TransferEvent(Core.TransferEvent eventType, object sender, TransferEventArgs eventArgs)
        {
            switch (eventType)
            {
                case Core.TransferEvent.Started:
                    if (TransferStarted != null)
                        TransferStarted(sender, eventArgs);
                    break;
                case Core.TransferEvent.Progress:
                    if (TransferProgressChanged != null)
                        TransferProgressChanged(sender, eventArgs);
                    break;
                case Core.TransferEvent.Completed:
                    if (TransferEnded != null)
                        TransferEnded(sender, eventArgs);
                    break;


            }
        }

        #region Events

        public event TransferEventHandler TransferStarted;
        public event TransferEventHandler TransferProgressChanged;
        public event TransferEventHandler TransferEnded;

        #endregion
    }
}
