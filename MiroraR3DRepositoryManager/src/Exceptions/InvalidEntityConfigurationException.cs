/*
 * Base exception for configuration problems tied to one entity, carrying that entity's name.
 */
using System;

namespace Mirora.R3D.RepositoryManager.Exceptions
{
    public class InvalidEntityConfigurationException : Exception
    {
        #region Properties

        public string EntityName { get; private set; }

        #endregion Properties        

        #region Constructors
        /// <summary>
        /// Used when there is no underlying exception, such as a method whose URL is empty.
        /// </summary>
        public InvalidEntityConfigurationException(string message, string entityName) : this(message, entityName, null) {}
        public InvalidEntityConfigurationException(string message, string entityName, Exception innerException) : base(message, innerException)
        {
            EntityName = entityName;
        }
        #endregion Constructors
    }
}
