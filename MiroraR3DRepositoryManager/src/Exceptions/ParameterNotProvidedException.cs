/*
 * Signals a missing required parameter, keeping its name and building a message that includes it.
 */
using System;

namespace Mirora.R3D.RepositoryManager.Exceptions
{
    public class ParameterNotProvidedException : Exception
    {
        /// <summary>
        /// For example, the name "Path" yields "Parameter Path is requested and not provided."
        /// </summary>
        private const string MESSAGE_STUB = "Parameter {0} is requested and not provided.";

        public string ParameterName { get; private set; }

        /// <summary>
        /// Passes a null inner exception on to the full constructor.
        /// </summary>
        public ParameterNotProvidedException(string parameterName) : this(parameterName, null) { }

        public ParameterNotProvidedException(string parameterName, Exception innerException) : base(string.Format(MESSAGE_STUB, parameterName), innerException) 
        {
            ParameterName = parameterName;
        }
    }
}
