using System.Collections.Generic;

namespace Mirora.R3D.Common.Repositories
{
    /// <typeparam name="T"></typeparam>
    public interface ILoader<T>
    {
        /// <summary>
        /// Loads the object described by the specified repository info.
        /// </summary>
        /// <param name="info">The repository info.</param>
        T Load(RepositoryInfo info);
        /// <summary>
        /// Gets the elements of the repository.
        /// </summary>
        IEnumerable<RepositoryInfo> GetElements();
    }
}
