/*
 * Raised when an entity name does not match exactly one configured entity; it keeps the name and
 * the underlying lookup error.
 */
using System;

namespace Mirora.R3D.RepositoryManager.Exceptions
{
    public class EntityNotFoundException : InvalidEntityConfigurationException
    {
        #region Properties

        private const string MESSAGE = "Entity not found in configuration";

        #endregion Properties

        #region Constructors        
        public EntityNotFoundException(string entityName, Exception innerException) : base(MESSAGE, entityName, innerException) { }
        #endregion Constructors
    }
}
