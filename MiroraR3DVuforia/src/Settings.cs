/*
 * Keeps the user's display preferences in ARTool_Settings.cfg under persistentDataPath: eight
 * content-type switches, a default choice index and a lighting switch. Awake looks up the settings
 * canvas controls, turns every switch on and sets the index to 0. EnableSettings reloads the file
 * and mirrors the values onto the toggles and dropdown before showing the canvas. DisableSettings
 * copies the controls back, saves, and shows txtMsgRiavvio for two seconds before closing the
 * canvas.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Xml.Serialization;
using System.IO;
using Newtonsoft.Json;
using AssetBundles;

using Newtonsoft.Json.Linq;
using Mirora.R3D.Core.Plugin;

public class Settings : MonoBehaviour
{

    /// <summary>
    /// Both are fetched in Start from the same GameObject, and Save does nothing while coreScript
    /// is missing.
    /// </summary>
    private UIController uiScript;
    private CoreController coreScript;

    public bool bObjects;
    public bool bText;
    public bool bImages;
    public bool bVideos;	
    public bool bDocuments;	
    public bool bAudios;
    public bool bVR;
    public bool bAR;

    /// <summary>
    /// An index into the ddDefault dropdown, copied to and from its value.
    /// </summary>
    public int iDefault;

    public bool bLightingSet;

    private bool m_bInitialized = false;
    /// <summary>
    /// The format version that Save writes first. Load reads the lighting flag only when the stored
    /// version is 2.
    /// </summary>
    private int iCurrVer = 2;

    public GameObject settingsCanvas;

    Dropdown ddDefault;
    Toggle tgObjects;
    Toggle tgText;
    Toggle tgImages;  
    Toggle tgVideos;
    Toggle tgDocuments;
    Toggle tgAudios;
    Toggle tgVR;
    Toggle tgAR;

    Text txtMsgRiavvio;

    Toggle tgLightingSet;

    void Start()
    {
        uiScript = GetComponent<UIController>();
        coreScript = GetComponent<CoreController>();
    }

    /// <summary>
    /// Awake runs before Start, so the controls and defaults are in place before coreScript is
    /// fetched. These defaults hold until Load or DisableSettings replaces them.
    /// </summary>
    void Awake()
    {
        GetTheComponents();

        bObjects    = true;
        bText       = true;
        bImages     = true;
        bVideos     = true;
        bDocuments  = true;   
        bAudios     = true;
        bVR         = true;
        bAR         = true;

        iDefault = 0;

        bLightingSet = true;

        // Needs txtMsgRiavvio from GetTheComponents, which assigns it only when settingsCanvas is
        // set.
        txtMsgRiavvio.gameObject.SetActive(false);
    }

    /// <summary>
    /// Paths are relative to settingsCanvas, which must contain Background with these child names
    /// plus a MsgRiavvio child. Find returns null for a missing name, and that line then throws.
    /// </summary>
    public void GetTheComponents()
    {
        if (null == settingsCanvas)
            return;

        ddDefault = settingsCanvas.transform.Find("Background/ddDefault").GetComponent<Dropdown>();
        tgObjects = settingsCanvas.transform.Find("Background/ToggleObjects").GetComponent<Toggle>();
        tgText = settingsCanvas.transform.Find("Background/ToggleText").GetComponent<Toggle>();
        tgImages = settingsCanvas.transform.Find("Background/ToggleImages").GetComponent<Toggle>();
        tgVideos = settingsCanvas.transform.Find("Background/ToggleVideos").GetComponent<Toggle>();
        tgDocuments = settingsCanvas.transform.Find("Background/ToggleDocuments").GetComponent<Toggle>();
        tgAudios = settingsCanvas.transform.Find("Background/ToggleAudios").GetComponent<Toggle>();
        tgVR = settingsCanvas.transform.Find("Background/ToggleVR").GetComponent<Toggle>();
        tgAR = settingsCanvas.transform.Find("Background/ToggleAR").GetComponent<Toggle>();
        txtMsgRiavvio = settingsCanvas.transform.Find("MsgRiavvio").GetComponent<Text>();

        tgLightingSet = settingsCanvas.transform.Find("Background/ToggleLighting").GetComponent<Toggle>();
    }    

    public void Load()
    {
        // The same path that Save writes.
        string sFilePath = Application.persistentDataPath + "/ARTool_Settings.cfg";

        // With no file, every switch is on and the index is 0, matching Awake.
        if (!File.Exists(sFilePath))
        {
            bObjects        = true;
            bText           = true;
            bImages         = true;
            bVideos         = true;
            bDocuments      = true;
            bAudios         = true;
            bVR             = true;
            bAR             = true;

            iDefault = 0;

            bLightingSet = true;
        }
        else
        {
            // The layout, in order: an Int32 version, eight one-byte Booleans in the field order
            // below, an Int32 default index and, in version 2, one Boolean for lighting. A version
            // 2 file is therefore 4 + 8 + 4 + 1 = 17 bytes.
            using (BinaryReader reader = new BinaryReader(File.Open(sFilePath, FileMode.Open)))
            {
                int iVers = reader.ReadInt32();

                bObjects    = reader.ReadBoolean();
                bText       = reader.ReadBoolean();
                bImages     = reader.ReadBoolean();
                bVideos     = reader.ReadBoolean();
                bDocuments  = reader.ReadBoolean();
                bAudios     = reader.ReadBoolean();
                bVR         = reader.ReadBoolean();
                bAR         = reader.ReadBoolean();

                iDefault = reader.ReadInt32();

                // Any other version is treated as having no lighting byte, so lighting falls back
                // to on.
                if(iVers == 2)
                    bLightingSet = reader.ReadBoolean();
                else
                    bLightingSet = true;
            }
        }
    }

    public void Save()
    {
        // Returns without writing when Start has not yet run or found no CoreController on this
        // GameObject.
        if (null == coreScript)
            return;

        string sFilePath = Application.persistentDataPath + "/ARTool_Settings.cfg";

        // FileMode.Create replaces any existing file, so the file on disk always has the layout of
        // iCurrVer.
        using (BinaryWriter writer = new BinaryWriter(File.Open(sFilePath, FileMode.Create)))
        {
            writer.Write(iCurrVer);

            writer.Write(bObjects);
            writer.Write(bText);
            writer.Write(bImages);
            writer.Write(bVideos);
            writer.Write(bDocuments);
            writer.Write(bAudios);
            writer.Write(bVR);
            writer.Write(bAR);

            writer.Write(iDefault);

            writer.Write(bLightingSet);

            writer.Flush();
        }
    }


    public void EnableSettings()
    {
        // Loading first makes the toggles show what is on disk, replacing field values that were
        // changed without saving.
        Load();

        tgObjects.isOn = bObjects;
        tgText.isOn = bText;
        tgImages.isOn = bImages;
        tgVideos.isOn = bVideos;
        tgDocuments.isOn = bDocuments;
        tgAudios.isOn = bAudios;
        tgVR.isOn = bVR;
        tgAR.isOn = bAR;

        ddDefault.value = iDefault;

        tgLightingSet.isOn = bLightingSet;

        settingsCanvas.SetActive(true);
    }

    public void DisableSettings()
    {
        bObjects = tgObjects.isOn;
        bText = tgText.isOn;
        bImages = tgImages.isOn;
        bVideos = tgVideos.isOn;
        bDocuments = tgDocuments.isOn;
        bAudios = tgAudios.isOn;
        bVR = tgVR.isOn;
        bAR = tgAR.isOn;

        iDefault = ddDefault.value;

        bLightingSet = tgLightingSet.isOn;

        // The fields are taken from the controls before Save, so the file receives the user's
        // choices.
        Save();

        StartCoroutine(SetRestartMsgAndClose());
    }

    /// <summary>
    /// The canvas is hidden only after the wait, so txtMsgRiavvio stays visible on it for two
    /// seconds of scaled game time, as counted by WaitForSeconds.
    /// </summary>
    IEnumerator SetRestartMsgAndClose()
    {
        txtMsgRiavvio.gameObject.SetActive(true);

        yield return new WaitForSeconds(2f);

        txtMsgRiavvio.gameObject.SetActive(false);

        settingsCanvas.SetActive(false);
    }
}
