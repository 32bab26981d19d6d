namespace System.AutoUpdate.Exceptions
{
    /// <summary>
    /// Represents that errors occur during the transfer.
    /// </summary>
    public class TransferException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the TransferException class.
        /// </summary>
        public TransferException() { }

        /// <summary>
        /// Initializes a new instance of the TransferException class with a specified error message
        /// </summary>
        public TransferException(string message) : base(message) { }

        /// <summary>
        /// Initializes a new instance of the TransferException class with a specified error message and a reference 
        /// to the inner exception that is the cause of this exception
        /// </summary>
        public TransferException(string message, Exception innerException) : base(message, innerException) { }

    }
}
