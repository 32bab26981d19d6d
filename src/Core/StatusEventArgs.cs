namespace System.AutoUpdate.Core
{
    /// <summary>
    /// Defines arguments for events triggered by sources
    /// </summary>
    public class StatusEventArgs : EventArgs
    {
        /// <summary>
        /// Gets and sets the exception encapsulated in the event
        /// </summary>
        public Exception Exception { get; set; }
    }
}
