using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Mirora.R3D.Common;
using Mirora.R3D.TraceManagement;

/// <summary>
/// Records the user's work sessions (a training session, or one procedure outside training) as
/// "Session" events of the main audit; a stopped session's XML is saved to the repository as an
/// audit event.
/// </summary>
public class AuditController
{
    private static AuditController _instance;
    private string m_SessionEventId;

    /// <summary>
    /// The one AuditController; the first call starts the trace manager (its main audit "Audit")
    /// unless the app has started it already.
    /// </summary>
    public static AuditController Instance()
    {
        if (_instance == null)
        {
            MethodResult result = TraceManager.Instance.Initialize(new Dictionary<string, string> { { "mainAuditName", "Audit" }, { "mainErrorName", "Log" } });
            if (!result.IsSuccess && result.ReturnCode != (int)ErrorCode.PLUGIN_ALREADY_INITIALIZED)
            {
                CoreController.R3DMsgHandler("AuditController trace manager not started: " + result.ReturnMessage);
            }
            _instance = new AuditController();
        }
        return _instance;
    }

    /// <summary>
    /// Opens a session event with the user, the kind of session, its name and the start time; a
    /// session still open is stopped first.
    /// </summary>
    public void StartSession(LoginInfo loginInfo, string name)
    {
        if (m_SessionEventId != null)
        {
            StopSession();
        }
        string eventId;
        if (!TraceManager.Instance.MainAudit.StartEvent("Session", true, out eventId).IsSuccess)
        {
            CoreController.R3DMsgHandler("AuditController session not started: " + name);
            return;
        }
        m_SessionEventId = eventId;
        TraceInfo("User", loginInfo.UserData.UserGameId);
        TraceInfo("SessionType", loginInfo.SessionType.ToString());
        TraceInfo("Name", name);
        TraceInfo("Start", DateTime.Now.ToString("o"));
    }

    /// <summary>
    /// Adds an entry to the open session; nothing without one.
    /// </summary>
    public void TraceInfo(string name, string message)
    {
        if (m_SessionEventId != null)
        {
            TraceManager.Instance.MainAudit.TraceEventInfo(m_SessionEventId, name, message ?? string.Empty);
        }
    }

    /// <summary>
    /// Closes the open session with its stop time and saves its XML through the repository.
    /// </summary>
    public void StopSession()
    {
        if (m_SessionEventId == null)
        {
            return;
        }
        TraceInfo("Stop", DateTime.Now.ToString("o"));
        TraceManager.Instance.MainAudit.StopEvent(m_SessionEventId);
        m_SessionEventId = null;
        string auditXml;
        if (TraceManager.Instance.MainAudit.GetAuditXml(out auditXml).IsSuccess)
        {
            XElement session = XDocument.Parse(auditXml).Root.Elements("Session").Last();
            RepositoryController.Instance().SaveAuditFile(session.ToString(SaveOptions.DisableFormatting));
        }
    }
}
