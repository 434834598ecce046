namespace Mirora.R3D.Common
{
    /// <summary>
    /// Represents a method's result
    /// </summary>
    public class MethodResult
    {
        /// <summary>
        /// Return code of the method's result
        /// </summary>
        public int ReturnCode = 0; // NOSONAR

        /// <summary>
        /// Return message of method's result
        /// </summary>
        public string ReturnMessage = ""; // NOSONAR

        /// <summary>
        /// Initializes a new instance of the <see cref="MethodResult"/> class.
        /// </summary>
        public MethodResult()
        {
            ReturnCode = 0;
            ReturnMessage = string.Empty;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MethodResult"/> class.
        /// </summary>
        /// <param name="returnCode">The return code.</param>
        /// <param name="returnMessage">Return message</param>
        public MethodResult(int returnCode, string returnMessage)
        {
            // The message is stored as given, null included.
            ReturnCode = returnCode;
            ReturnMessage = returnMessage;
        }

        /// <summary>
        /// Gets a value indicating whether this result is a success.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is success; otherwise, <c>false</c>.
        /// </value>
        public virtual bool IsSuccess
        {
            get
            {
                // Only zero counts as success. Any other code, negative ones included, is a
                // failure. Derived classes may redefine this.
                return ReturnCode == 0;
            }
        }
    }
}
