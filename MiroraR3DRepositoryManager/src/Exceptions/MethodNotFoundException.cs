/*
 * Raised when an entity has no method for the requested action, or none whose declared parameters
 * are all supplied.
 */
using System;
using Mirora.R3D.RepositoryManager.Cidem;

namespace Mirora.R3D.RepositoryManager.Exceptions
{
    public class MethodNotFoundException : InvalidEntityConfigurationException
    {
        #region Properties

        const string MESSAGE = "No method found for the requested operation";
        /// <summary>
        /// A public field, not a property, holding the action that found no method.
        /// </summary>
        public Actions RequestedOperation;

        #endregion Properties

        #region Constructors

        public MethodNotFoundException(string entityName, Actions requestedOperation, Exception innerException) : base(MESSAGE, entityName, innerException)
        {
            RequestedOperation = requestedOperation;
        }

        #endregion Constructors
    }
}
