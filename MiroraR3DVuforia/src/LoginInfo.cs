/// <summary>
/// Who is logged in and in which kind of session: CoreController.LoginInfo.
/// </summary>
[System.Serializable]
public class LoginInfo
{
    public SessionTypes SessionType;
    public bool IsTelravelSupport;
    public TrainingInfo TrainingInfo = new TrainingInfo();
    public UserData UserData = new UserData();
}

[System.Serializable]
public class TrainingInfo
{
    public string TrainingSessionName;
}

[System.Serializable]
public class UserData
{
    /// <summary>
    /// The user's id on the gamification and remote-assistance services.
    /// </summary>
    public string UserGameId;
}
