using System.Collections.Generic;

/// <summary>
/// A procedure of the content server's catalogue (procedures.json), as the JSON gives it; the
/// downloaded ones are kept in the same form as "localProcedures".
/// </summary>
[System.Serializable]
public class Procedure
{
    public string name;
    public string assetName;
    public string version;
    public string thumb;
    public string targetPlatform;
    public string serial;
    public bool telraVelEnabled;
}

/// <summary>
/// The catalogue: { "procedures": [ ... ] }.
/// </summary>
[System.Serializable]
public class Procedures
{
    public List<Procedure> procedures;
}

/// <summary>
/// A training session of sessions.json: its procedures are the asset names without their "A_"
/// prefix, played in order.
/// </summary>
[System.Serializable]
public class Session
{
    public string ID;
    public string Name;
    public string Image;
    public List<string> ProcedureIds;
}

/// <summary>
/// What a QR code's serial leads to: the procedure's asset name and version.
/// </summary>
public class procedureQRInfo
{
    public string procedureSerial;
    public string version;
    public string procedureId;

    public procedureQRInfo(string serial, string version, string assetName)
    {
        procedureSerial = serial;
        this.version = version;
        procedureId = assetName;
    }
}
