using System.AutoUpdate.Interfaces;
using System.AutoUpdate.Library;

namespace System.AutoUpdate.Core
{
    /// <summary>
    /// Defines arguments for events triggered by transfer
    /// </summary>
    public class TransferEventArgs : EventArgs
    {
        /// <summary>
        /// Gets and sets transfered version info
        /// </summary>
        public UpdateVersionInfo Version { get; set; }

        /// <summary>
        /// Gets and sets source where the transfer comes from (if the source exists, otherwise null)
        /// </summary>
        public IUpdateSource Source { get; set; }

        /// <summary>
        /// Gets last transfered exception (null if the transfet doesn't end yet or completes without an error)
        /// </summary>
        public Exception Exception { get; set; }

        /// <summary>
        /// Gets last transfered data volume (in bytes)
        /// </summary>
        public Int64 TransferredBytes { get; set; }
    }
}
