using System;

namespace Mirora.R3D.Common
{
    /// <summary>
    /// This class represents the base manager
    /// </summary>
    public abstract class BaseManager : IDisposable
    {
        /// <summary>
        /// Nonzero, so a MethodResult carrying this code reports IsSuccess as false.
        /// </summary>
        public const int MANAGER_NOT_INITIALIZED = -10;

        protected Repositories.RepositoryInfo repositoryInfo;

        /// <summary>
        /// These defaults hold until a derived class or a caller changes them. The repositoryInfo
        /// field stays null here.
        /// </summary>
        public BaseManager()
        {
            ProviderType = Repositories.ProviderTypes.FileSystem;
            Status = ManagerState.Unknown;
        }

        public abstract void Initialize();

        /// <summary>
        /// Gets the provider type
        /// </summary>
        /// <value>
        /// Provider type
        /// </value>
        public Repositories.ProviderTypes ProviderType { get; set; }

        /// <summary>
        /// Gets the staus
        /// </summary>
        /// <value>
        /// Staus of the manager
        /// </value>
        public ManagerState Status { get; set; }

        #region IDisposable Support
        private bool disposedValue = false; //To detect redundant calls

        /// <summary>
        /// Only records that disposal happened. Derived classes release their own resources in an
        /// override and then call this base.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                disposedValue = true;
            }
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            Dispose(true);
        }
        #endregion
    }
}
