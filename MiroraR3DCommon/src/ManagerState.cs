namespace Mirora.R3D.Common
{
    /// <summary>
    /// Enumerator for the state of the Manager
    /// </summary>
    public enum ManagerState : short
    {
        /// <summary>
        /// Stored as short. default(ManagerState) is Initialized (0), not Unknown.
        /// </summary>
        Unknown = -1,
        /// <summary>
        /// Any plugin belonging to a manager should start in an "initialize" state
        /// </summary>
        Initialized = 0,

        /// <summary>
        /// Plugin on "active" state does all its work
        /// </summary>
        Active = 1,

        /// <summary>
        /// Plugin on "Stand By" state stops it's working
        /// </summary>
        StandBy = 2,

        /// <summary>
        /// Plugin on "Deactivated" state should do nothing, and it needs to be deleted
        /// </summary>
        Deactivated = 3,

        /// <summary>
        /// Plugin on "failed" state has a problem
        /// </summary>
        Failed=4,

        /// <summary>
        /// The manager has not been initialized
        /// </summary>
        NotInitialized = 5,

        /// <summary>
        /// The manager's initialization was aborted by an error
        /// </summary>
        Abort = 6,

        /// <summary>
        /// The manager is ready
        /// </summary>
        Ok = 7
    }
}
