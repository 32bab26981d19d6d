using System.AutoUpdate.Library;

namespace System.AutoUpdate.Core
{
    /// <summary>
    /// Defines arguments for events triggered by operation
    /// </summary>
    public class OperationEventArgs : EventArgs
    {
        /// <summary>
        /// Gets and sets exception which operation threw (null if nothing was thrown)
        /// </summary>
        public Exception Exception { get; set; }

        /// <summary>
        /// Gets and sets update info
        /// </summary>
        public UpdateInfo UpdateInfo { get; set; }

        /// <summary>
        /// Gets and sets current progress
        /// </summary>
        public int Progress { get; set; }
    }
}
