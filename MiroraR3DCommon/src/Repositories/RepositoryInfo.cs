using System;

namespace Mirora.R3D.Common.Repositories
{
    /// <summary>
    /// Represents the info of Repository.
    /// </summary>
    public class RepositoryInfo
    {
        /// <summary>
        /// Gets or sets the type of the provider.
        /// </summary>
        /// <value>
        /// The type of the provider.
        /// </value>
        public ProviderTypes ProviderType { get; set; }

        /// <summary>
        /// Gets or sets the creation date.
        /// </summary>
        /// <value>
        /// The creation date.
        /// </value>
        public DateTime CreationDate { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        /// <value>
        /// The identifier.
        /// </value>
        public string ID { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="RepositoryInfo"/> class.
        /// </summary>
        public RepositoryInfo()
        {
            // Unknown is set explicitly. The other members keep language defaults: CreationDate is
            // DateTime.MinValue, and Name and ID are null. BaseManager starts with FileSystem
            // instead.
            ProviderType = ProviderTypes.Unknown;
        }
    }
}
