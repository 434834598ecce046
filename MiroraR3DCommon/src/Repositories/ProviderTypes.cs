namespace Mirora.R3D.Common.Repositories
{
    /// <summary>
    /// Types of providers available on R3D repositories library.
    /// </summary>
    public enum ProviderTypes : short
    {
        /// <summary>
        /// Stored as short. default(ProviderTypes) is DB (0), not Unknown.
        /// </summary>
        Unknown = -1,
        DB = 0,
        FileSystem = 1,
        Service = 2,
        SQLite = 3,
    }

}
