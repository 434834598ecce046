/*
 * Raised when the HTTP call for an entity fails. The message holds the response text returned by
 * that call, and the entity name and action are kept alongside it.
 */
using System;
using Mirora.R3D.RepositoryManager.Cidem;

namespace Mirora.R3D.RepositoryManager.Exceptions
{
    public class InvalidRequestException : Exception
    {
        #region Properties

        public string EntityName { get; private set; }
        public Actions Operation { get; private set; }

        #endregion Properties        

        #region Constructors
        public InvalidRequestException(string message, string entityName, Actions operation) : base(message)
        {
            EntityName = entityName;
            Operation = operation;
        }
        #endregion Constructors
    }
}
