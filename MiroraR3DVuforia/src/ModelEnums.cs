/// <summary>
/// Declares plain enums for mode, role, session type, shift and navigation, each numbered from
/// zero.
/// </summary>
public enum ModelMode
{
    /// <summary>
    /// Unknown is 0, so it is the default value.
    /// </summary>
    Unknown,
    VR,
    AR_IT,
    AR_OT,
    AR_FM
}

public enum Roles
{
    Worker,
    Trainee,
    Trainer,
    Supervisor
}

public enum SessionTypes
{
    Production,
    Training
}

public enum Shifts
{
    First,
    Second,
    Third
}

public enum UserNavigationActions
{
    Previous,
    Next,
    Pause,
    Resume,
    Abort
}
