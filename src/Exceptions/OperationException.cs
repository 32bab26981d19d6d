namespace System.AutoUpdate.Exceptions
{
    /// <summary>
    /// Represents that errors occur during the package operation.
    /// </summary>
    public class OperationException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the OperationException class.
        /// </summary>
        public OperationException() { }

        /// <summary>
        /// Initializes a new instance of the OperationException class with a specified error message
        /// </summary>
        public OperationException(string message) : base(message) { }

        /// <summary>
        /// Initializes a new instance of the OperationException class with a specified error message and a reference 
        /// to the inner exception that is the cause of this exception
        /// </summary>
        public OperationException(string message, Exception innerException) : base(message, innerException) { }

    }
}
