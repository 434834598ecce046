/*
 * Drives a panel for adjusting the local position, rotation and scale of the model that
 * CoreController returns for a chosen ModelMode. UI callbacks pick the mode, the kind of change
 * (iActiveTM) and the axis. Move changes the cached vectors by a signed step, pushes all three to
 * CoreController.MoveCurrentModel and refreshes the text readouts. Awake finds the panel and its
 * texts, Start fetches sibling components, and while active is false every public method returns
 * early. The cached vectors are reloaded from the model when the mode changes or the panel opens,
 * so steps build on where the model stands.
 */
using UnityEngine;
using UnityEngine.UI;
public class MeshAligner : MonoBehaviour
{
    private UIController uiScript;
    private CoreController coreScript;
    private bool m_bInitialized;
    public Transform builtTM;
    /// <summary>
    /// Holds the enum's zero value until SelectModelMode sets it.
    /// </summary>
    private ModelMode m_ModelMode;
    private float m_Value;
    public GameObject fullscreenCanvas;
    private Text m_PX;
    private Text m_PY;
    private Text m_PZ;
    private Text m_RX;
    private Text m_RY;
    private Text m_RZ;
    private Text m_SX;
    private Text m_SY;
    private Text m_SZ;
    private Text m_DeltaValue;
    private GameObject m_MeshAlignerPanel;
    public bool active = true;
    /// <summary>
    /// -1 means no axis is chosen; Move then changes nothing but still pushes the cached values.
    /// </summary>
    private int iActiveAxis = -1;
    /// <summary>
    /// 0 turns by a quarter turn, 1 moves, 2 rotates by the step and 3 scales all axes; -1 means
    /// none is chosen.
    /// </summary>
    private int iActiveTM = -1;
    private Vector3 m_Rotation90 = new Vector3(0, 0, 0);
    /// <summary>
    /// Cached transform that Move edits and MoveCurrentModel receives; it starts as the identity.
    /// </summary>
    private Vector3 m_Position = new Vector3(0, 0, 0);
    private Vector3 m_Rotation = new Vector3(0, 0, 0);
    private Vector3 m_Scale = new Vector3(1, 1, 1);

    // Use this for initialization
    void Start()
    {
        // Both controllers are looked up on this same GameObject, so they must sit beside this
        // component.
        uiScript = GetComponent<UIController>();
        coreScript = GetComponent<CoreController>();
    }

    void Awake()
    {
        // Each lookup that comes back empty ends setup quietly and leaves the text fields unset.
        if (null == fullscreenCanvas)
        {
            return;
        }

        Transform foundFSPanel = fullscreenCanvas.transform.Find("MeshAlignerUI");
        if (null == foundFSPanel)
        {
            return;
        }

        m_MeshAlignerPanel = foundFSPanel.gameObject;
        if (null == m_MeshAlignerPanel)
        {
            return;
        }
        // Hidden before the active check, so the panel starts closed either way.
        m_MeshAlignerPanel.SetActive(false);
        if (active == false)
        {
            return;
        }
        // These child paths must exist under the panel; Find returns null for a missing one, and
        // calling GetComponent on it throws.
        m_PX = m_MeshAlignerPanel.transform.Find("Coords/PX").GetComponent<Text>();
        m_PY = m_MeshAlignerPanel.transform.Find("Coords/PY").GetComponent<Text>();
        m_PZ = m_MeshAlignerPanel.transform.Find("Coords/PZ").GetComponent<Text>();
        m_RX = m_MeshAlignerPanel.transform.Find("Coords/RX").GetComponent<Text>();
        m_RY = m_MeshAlignerPanel.transform.Find("Coords/RY").GetComponent<Text>();
        m_RZ = m_MeshAlignerPanel.transform.Find("Coords/RZ").GetComponent<Text>();
        m_SX = m_MeshAlignerPanel.transform.Find("Coords/SX").GetComponent<Text>();
        m_SY = m_MeshAlignerPanel.transform.Find("Coords/SY").GetComponent<Text>();
        m_SZ = m_MeshAlignerPanel.transform.Find("Coords/SZ").GetComponent<Text>();
        m_DeltaValue = m_MeshAlignerPanel.transform.Find("InputField/DeltaValue").GetComponent<Text>();
        // Seeds the step size that Move parses, in the device's number format as the readouts; with
        // 0.05 each press shifts position by 0.05, rotation by 0.05 degrees or scale by 0.05 on all
        // three axes.
        m_DeltaValue.text = 0.05f.ToString();
    }

    /// <summary>
    /// Returns the model to zero position and rotation and unit scale, then pushes and shows those
    /// values.
    /// </summary>
    public void ResetSelect()
    {
        if (active == false)
        {
            return;
        }

        m_Position.Set(0, 0, 0);
        m_Rotation.Set(0, 0, 0);
        m_Scale.Set(1, 1, 1);
        coreScript.MoveCurrentModel(m_ModelMode, m_Position, m_Rotation, m_Scale);
        UpdateCoords();
    }

    public void SelectModelMode(int iMode)
    {
        if (active == false)
        {
            return;
        }
        // The int comes from a UI callback and is cast without a range check.
        m_ModelMode = (ModelMode)iMode;
        TakeModelValues();
    }

    /// <summary>
    /// Steps start from where the selected mode's model stands, and the readouts show it.
    /// </summary>
    private void TakeModelValues()
    {
        // With no CoreController or no model, the cached vectors keep their values and only the
        // readouts refresh.
        GameObject model = null == coreScript ? null : coreScript.GetCurrentModel(m_ModelMode);
        if (null != model)
        {
            m_Position = model.transform.localPosition;
            m_Rotation = model.transform.localEulerAngles;
            m_Scale = model.transform.localScale;
        }
        UpdateCoords();
    }

    public void SelectAxis(int iAxis)
    {
        if (active == false)
        {
            return;
        }
        iActiveAxis = iAxis;
    }

    public void SelectTM(int iTM)
    {
        if (active == false)
        {
            return;
        }
        iActiveTM = iTM;
    }

    public void Move(int iDir)
    {
        if (active == false)
        {
            return;
        }
        if (null == coreScript)
        {
            return;
        }

        // Any positive iDir steps up; zero or negative steps down.
        float fDir = -1.0f;
        if (iDir > 0)
        {
            fDir = 1.0f;
        }

        // Parsed in the current culture on each press; text that does not parse throws before any
        // value changes. With 0.05 and iDir -1, each step is -0.05.
        float fStep = float.Parse(m_DeltaValue.text);
        float fPosStep = fDir * fStep;
        float fRotStep = fDir * fStep;
        float fSclStep = fDir * fStep;

        switch (iActiveTM)
        {
            // Quarter turns ignore the step size: rotation y 30 with iDir 1 becomes 120.
            case 0:
                switch (iActiveAxis)
                {
                    case 0:
                        m_Rotation.x += fDir * 90.0f;
                        break;
                    case 1:
                        m_Rotation.y += fDir * 90.0f;
                        break;
                    case 2:
                        m_Rotation.z += fDir * 90.0f;
                        break;
                }
                break;
            case 1:
                switch (iActiveAxis)
                {
                    case 0:
                        m_Position.x += fPosStep;
                        break;
                    case 1:
                        m_Position.y += fPosStep;
                        break;
                    case 2:
                        m_Position.z += fPosStep;
                        break;
                }
                break;
            case 2:
                switch (iActiveAxis)
                {
                    case 0:
                        m_Rotation.x += fRotStep;
                        break;
                    case 1:
                        m_Rotation.y += fRotStep;
                        break;
                    case 2:
                        m_Rotation.z += fRotStep;
                        break;
                }
                break;
            // Scale ignores the axis and changes all three by the step: 1 with a step of 0.05
            // becomes 1.05.
            case 3:
                m_Scale.x += fSclStep;
                m_Scale.y += fSclStep;
                m_Scale.z += fSclStep;
                break;
        }

        // All three vectors are sent even when only one changed, so the model takes the whole
        // cached transform.
        coreScript.MoveCurrentModel(m_ModelMode, m_Position, m_Rotation, m_Scale);
        UpdateCoords();
    }

    public void Save()
    {
        if (active == false)
        {
            return;
        }
        if (null == coreScript)
        {
            return;
        }

        // Saving is left to CoreController.
        coreScript.SaveCurrentModels();
    }

    private void UpdateCoords()
    {
        // Indexes 0, 1 and 2 are x, y and z; the numbers print in the current culture's format.
        m_PX.text = m_Position[0].ToString();
        m_PY.text = m_Position[1].ToString();
        m_PZ.text = m_Position[2].ToString();

        m_RX.text = m_Rotation[0].ToString();
        m_RY.text = m_Rotation[1].ToString();
        m_RZ.text = m_Rotation[2].ToString();

        m_SX.text = m_Scale[0].ToString();
        m_SY.text = m_Scale[1].ToString();
        m_SZ.text = m_Scale[2].ToString();
    }

    public void ToggleInfoPanel()
    {
        if (active == false)
        {
            return;
        }
        // Passes the state before toggling, so it is true when the panel is about to close.
        uiScript.SetFSDescription(m_MeshAlignerPanel.activeSelf);
        m_MeshAlignerPanel.SetActive(!m_MeshAlignerPanel.activeSelf);
        if (m_MeshAlignerPanel.activeSelf)
        {
            // Reloads values only when opening, so the readouts match the model shown.
            TakeModelValues();
        }
    }
}
