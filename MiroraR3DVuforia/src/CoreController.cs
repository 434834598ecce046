using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Mirora.R3D.Common;
using Mirora.R3D.Core.Repositories.FileSystem;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;
using CoreAction = Mirora.R3D.Core.OperativeProcedure.Action;
using CoreProcedure = Mirora.R3D.Core.OperativeProcedure.Procedure;
using DescriptiveLayerType = Mirora.R3D.Core.OperativeProcedure.DescriptiveLayerType;

/// <summary>
/// The app's core, on the "zController" object where the other scripts look for it: the model
/// shown in each mode, its placement kept across starts in ModelPlacements.json, and its
/// animations.
/// </summary>
public class CoreController : MonoBehaviour
{
    /// <summary>
    /// The model shown in each mode, indexed by ModelMode; an empty slot has no model.
    /// </summary>
    public GameObject[] currentModels = new GameObject[5];

    /// <summary>
    /// The logged-in user and the session; loginInfo is the same value.
    /// </summary>
    public LoginInfo LoginInfo = new LoginInfo();

    public LoginInfo loginInfo
    {
        get { return LoginInfo; }
        set { LoginInfo = value; }
    }

    /// <summary>
    /// The supervisor's server (https), the inspector's value.
    /// </summary>
    public string apiURL;

    /// <summary>
    /// Placements by "mode/model name", as the last move or the saved file left them.
    /// </summary>
    private Dictionary<string, ModelPlacement> m_Placements = new Dictionary<string, ModelPlacement>();

    [Serializable]
    public class ModelPlacement
    {
        public Vector3 position;
        public Vector3 rotation;
        public Vector3 scale;
    }

    void Start()
    {
        string sFilePath = PlacementsPath();
        if (File.Exists(sFilePath))
        {
            try
            {
                m_Placements = JsonConvert.DeserializeObject<Dictionary<string, ModelPlacement>>(File.ReadAllText(sFilePath)) ?? m_Placements;
            }
            catch (JsonException e)
            {
                R3DMsgHandler("CoreController model placements not read: " + e.Message);
            }
        }
        foreach (ModelMode mode in Enum.GetValues(typeof(ModelMode)))
        {
            ApplySavedPlacement(mode);
        }
        // The audit (the trace manager, through AuditController) and the view channel, configured
        // by Config/ViewChannel.xml in persistentDataPath, start with the app.
        AuditController.Instance();
        string vcConfigPath = Path.Combine(Application.persistentDataPath, "Config", "ViewChannel.xml");
        if (File.Exists(vcConfigPath))
        {
            VCController.Instance().Initialize(File.ReadAllText(vcConfigPath));
        }
        else
        {
            R3DMsgHandler("CoreController no view channel configuration " + vcConfigPath);
        }
    }

    /// <summary>
    /// The view channel closes with the app, and the audit is written to Audit.xml in
    /// persistentDataPath.
    /// </summary>
    void OnApplicationQuit()
    {
        VCController.Instance().Dispose();
        Mirora.R3D.TraceManagement.TraceManager.Instance.MainAudit.Flush(Application.persistentDataPath);
    }

    private static string PlacementsPath()
    {
        return Path.Combine(Application.persistentDataPath, "ModelPlacements.json");
    }

    public GameObject GetCurrentModel(ModelMode mode)
    {
        int i = (int)mode;
        return (i >= 0 && i < currentModels.Length) ? currentModels[i] : null;
    }

    /// <summary>
    /// Puts the mode's model where it was saved; a model never saved stays as it is.
    /// </summary>
    public void ApplySavedPlacement(ModelMode mode)
    {
        GameObject model = GetCurrentModel(mode);
        ModelPlacement placement;
        if (null != model && m_Placements.TryGetValue(mode + "/" + model.name, out placement))
        {
            SetPlacement(model, placement);
        }
    }

    private static void SetPlacement(GameObject model, ModelPlacement placement)
    {
        model.transform.localPosition = placement.position;
        model.transform.localEulerAngles = placement.rotation;
        model.transform.localScale = placement.scale;
    }

    /// <summary>
    /// Places the mode's model at the given local position, rotation (degrees) and scale; these
    /// are what SaveCurrentModels keeps. Nothing happens when the mode shows no model.
    /// </summary>
    public void MoveCurrentModel(ModelMode mode, Vector3 position, Vector3 rotation, Vector3 scale)
    {
        GameObject model = GetCurrentModel(mode);
        if (null == model)
        {
            return;
        }
        ModelPlacement placement = new ModelPlacement { position = position, rotation = rotation, scale = scale };
        m_Placements[mode + "/" + model.name] = placement;
        SetPlacement(model, placement);
    }

    /// <summary>
    /// Writes the placements of the models, so the next start shows them where they are now.
    /// </summary>
    public void SaveCurrentModels()
    {
        File.WriteAllText(PlacementsPath(), JsonConvert.SerializeObject(m_Placements, Formatting.Indented));
        R3DMsgHandler("CoreController model placements saved");
    }

    /// <summary>
    /// The procedure being played (Core's, read from the opened bundle), its actions in the order
    /// of its operations and steps, and the one shown.
    /// </summary>
    private CoreProcedure m_Procedure;
    private List<CoreAction> m_Actions = new List<CoreAction>();
    private int m_ActionIndex = -1;
    private bool m_Paused;

    /// <summary>
    /// Reads AssetBundleController.currentXML (Core's procedure format) into a procedure, lists
    /// its actions and shows the first one on the procedure canvas.
    /// </summary>
    public void InstantiateProcedure()
    {
        string xml = GetComponent<AssetBundleController>().currentXML;
        using (StreamReader reader = new StreamReader(new MemoryStream(Encoding.UTF8.GetBytes(xml))))
        {
            m_Procedure = (CoreProcedure)new FileProcedureSerializer().Deserialize(reader);
        }
        m_Actions = m_Procedure.Operations.SelectMany(o => o.Steps).SelectMany(s => s.Actions).ToList();
        m_Paused = false;
        R3DMsgHandler("CoreController procedure " + m_Procedure.Info.Name + " with " + m_Actions.Count + " actions");
        AuditController.Instance().TraceInfo("Procedure", m_Procedure.Info.Name);
        ShowAction(0);
    }

    /// <summary>
    /// Moves through the open procedure: Next after its last action ends it as completed, Abort
    /// ends it at once; while paused only Resume and Abort act.
    /// </summary>
    public void Navigate(UserNavigationActions action)
    {
        if (null == m_Procedure || (m_Paused && action != UserNavigationActions.Resume && action != UserNavigationActions.Abort))
        {
            return;
        }
        switch (action)
        {
            case UserNavigationActions.Previous:
                if (m_ActionIndex > 0)
                {
                    ShowAction(m_ActionIndex - 1);
                }
                break;
            case UserNavigationActions.Next:
                if (m_ActionIndex < m_Actions.Count - 1)
                {
                    ShowAction(m_ActionIndex + 1);
                }
                else
                {
                    EndProcedure("Completed");
                }
                break;
            case UserNavigationActions.Pause:
            case UserNavigationActions.Resume:
                m_Paused = action == UserNavigationActions.Pause;
                AuditController.Instance().TraceInfo(action.ToString(), m_Procedure.Info.Name);
                ProcedurePart("Paused").SetActive(m_Paused);
                break;
            case UserNavigationActions.Abort:
                EndProcedure("Aborted");
                break;
        }
    }

    /// <summary>
    /// Shows the action at index with its operation, step, texts and place in the procedure.
    /// </summary>
    private void ShowAction(int index)
    {
        m_ActionIndex = index;
        CoreAction action = index < m_Actions.Count ? m_Actions[index] : null;
        var place = m_Procedure.Operations.SelectMany(o => o.Steps.Select(s => new { Operation = o, Step = s })).FirstOrDefault(x => x.Step.Actions.Contains(action));
        ProcedurePart("Paused").SetActive(false);
        ProcedureText("Title", m_Procedure.Info.Name);
        ProcedureText("Operation", null == place ? string.Empty : place.Operation.Info.Name);
        ProcedureText("Step", null == place ? string.Empty : place.Step.Info.Name);
        ProcedureText("Action", null == action ? string.Empty : action.Info.Name);
        ProcedureText("Description", null != action && action.DescriptiveLayers.DescriptiveLayersKeys.Contains(DescriptiveLayerType.Textual)
            ? string.Join(" ", action.DescriptiveLayers[DescriptiveLayerType.Textual].Select(l => l.Value)) : string.Empty);
        ProcedureText("Progress", Math.Min(index + 1, m_Actions.Count) + "/" + m_Actions.Count);
        if (null != action)
        {
            AuditController.Instance().TraceInfo("Action", action.Info.Name);
        }
        CheckPrecondition(action);
    }

    /// <summary>
    /// Records how the procedure ended, closes its canvas and hands back to the catalogue, which
    /// plays the session's next procedure or shows the carousel.
    /// </summary>
    private void EndProcedure(string how)
    {
        R3DMsgHandler("CoreController procedure " + m_Procedure.Info.Name + " " + how.ToLower());
        AuditController.Instance().TraceInfo(how, m_Procedure.Info.Name);
        m_Procedure = null;
        m_Actions.Clear();
        m_ActionIndex = -1;
        CheckPrecondition(null);
        GetComponent<UIController>().CloseProcedure();
        GetComponent<AssetBundleController>().Reset();
    }

    private GameObject ProcedurePart(string path)
    {
        return GetComponent<UIController>().procedureCanvas.transform.Find(path).gameObject;
    }

    private void ProcedureText(string path, string text)
    {
        ProcedurePart(path).GetComponent<Text>().text = text;
    }

    /// <summary>
    /// This tablet's id: the MQTT controllers take only the messages "tabletId_..." meant for it.
    /// </summary>
    public string tabletId;

    /// <summary>
    /// A command for the open procedure from the remote control (set by MQTTController2): a
    /// UserNavigationActions name, carried out in the next frame.
    /// </summary>
    public string remoteCommand;
    public bool remoteCommandFound;

    /// <summary>
    /// The MQTT controller that follows the device an action's precondition names.
    /// </summary>
    public MQTTController2 mqttController;

    /// <summary>
    /// The shown action's device precondition as MQTTController2 checks each device value: the
    /// operator's code (0 "&gt;=", 1 "&lt;", 2 "==", -1 when there is none) and the value compared with.
    /// </summary>
    public int conditionOperator = -1;
    public float currentConditionToCheck;
    private static readonly string[] ConditionOperators = { ">=", "<", "==" };

    void Update()
    {
        if (remoteCommandFound)
        {
            remoteCommandFound = false;
            UserNavigationActions action;
            if (Enum.TryParse(remoteCommand, out action))
            {
                Navigate(action);
            }
            else
            {
                R3DMsgHandler("CoreController remote command not known: " + remoteCommand);
            }
        }
    }

    /// <summary>
    /// An action whose precondition (Common's Condition text, e.g. "D_pressure &gt;= M_2.5 W_True")
    /// compares a device with a value shows the precondition canvas instead of the navigation
    /// canvas and subscribes to the device, until MQTTController2 receives a value that meets it;
    /// any other action shows the navigation canvas.
    /// </summary>
    private void CheckPrecondition(CoreAction action)
    {
        if (null == mqttController)
        {
            return;
        }
        string text = null == action ? null : action.Info.PreConditions;
        Condition condition = null;
        float value = 0;
        int op = !string.IsNullOrEmpty(text) && Condition.TryParse(text, out condition) ? Array.IndexOf(ConditionOperators, condition.Operator.Symbol) : -1;
        if (op >= 0 && condition.LeftOperand.Type == ValuesSourceType.DataProvider && condition.RightOperand.Type == ValuesSourceType.Manual
            && float.TryParse(condition.RightOperand.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
        {
            conditionOperator = op;
            currentConditionToCheck = value;
            string device = condition.LeftOperand.ClearKey;
            R3DMsgHandler("CoreController precondition " + text);
            mqttController.SetConditionDescription(device + " " + condition.Operator.Symbol + " " + condition.RightOperand.Value);
            mqttController.navigationCanvas.SetActive(false);
            mqttController.preconditionCanvas.SetActive(true);
            mqttController.SubToDeviceTopic(device);
            return;
        }
        if (!string.IsNullOrEmpty(text))
        {
            R3DMsgHandler("CoreController precondition not checked: " + text);
        }
        conditionOperator = -1;
        mqttController.deviceValueReceived = false;
        if (mqttController.preconditionCanvas.activeSelf)
        {
            mqttController.preconditionCanvas.SetActive(false);
            mqttController.navigationCanvas.SetActive(true);
        }
    }

    public void StopAnimations()
    {
        foreach (Animation animation in ModelAnimations())
        {
            animation.Stop();
        }
    }

    public void PlayAnimations()
    {
        foreach (Animation animation in ModelAnimations())
        {
            animation.Play();
        }
    }

    private List<Animation> ModelAnimations()
    {
        List<Animation> animations = new List<Animation>();
        foreach (GameObject model in currentModels)
        {
            if (null != model)
            {
                animations.AddRange(model.transform.GetComponentsInChildren<Animation>(true));
            }
        }
        return animations;
    }

    /// <summary>
    /// Writes to the log and appends to VT_Log.txt in persistentDataPath.
    /// </summary>
    public static void R3DMsgHandler(string Msg)
    {
        Debug.Log("VT_LOG: " + Msg);
        string logLine = "\r\nVT_LOG " + string.Format("{0}: {1}", DateTime.Now.ToShortTimeString(), Msg) + Environment.NewLine;
        File.AppendAllText(Path.Combine(Application.persistentDataPath, "VT_Log.txt"), logLine);
    }
}
