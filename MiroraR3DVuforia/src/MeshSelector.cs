/*
 * Steps through the direct children of a model one at a time. The chosen child gets the SelMat
 * material and is shown alone, and an info panel shows its name, a description and either a sprite
 * from Resources/Images named after it or a default sprite. LoadSelectableMeshes must run first to
 * collect the children and clear the selection. SelectMesh puts back the previous child's material
 * from prevMat before moving, so only one child carries the highlight. ResetSelect clears the
 * selection, hides the info panel and shows every child again.
 */
using UnityEngine;
using UnityEngine.UI;

public class MeshSelector : MonoBehaviour
{
    private UIController uiScript;
    private CoreController coreScript;
    private bool m_bInitialized;

    private GameObject currentModel;
    /// <summary>
    /// Null when no model is loaded or the model has no children.
    /// </summary>
    private GameObject[] models_selectableMeshes;
    private GameObject[] arModels_selectableMeshes;
    private GameObject advLabel;
    private Material selMat;
    /// <summary>
    /// Original material of the highlighted child, put back when the selection moves or clears.
    /// </summary>
    private Material prevMat;
    /// <summary>
    /// -1 means nothing is selected; any other value is an index into models_selectableMeshes.
    /// </summary>
    private int models_selected = -1;
    public GameObject fullscreenCanvas;
    private Text selectionText;
    private Text selectionDesc;
    private GameObject infoPanel;
    private Image infoImage;
    private Sprite defImage;
    public bool active = true;

    // Use this for initialization
    void Start()
    {
        uiScript = GetComponent<UIController>();
        coreScript = GetComponent<CoreController>();
    }

    void Awake()
    {
        if (null == fullscreenCanvas)
        {
            return;
        }

        Transform foundFSPanel = fullscreenCanvas.transform.Find("MeshSelectorUI");
        if (null == foundFSPanel)
        {
            return;
        }

        GameObject FSPanel = foundFSPanel.gameObject;
        if (null == FSPanel)
        {
            return;
        }
        // Hidden before the active check, so the panel starts closed either way.
        FSPanel.SetActive(false);
        if (active == false)
        {
            return;
        }

        infoPanel = FSPanel.transform.Find("InfoPanel").gameObject;
        infoImage = FSPanel.transform.Find("InfoPanel/SelectedImage").GetComponent<Image>();
        selectionText = FSPanel.transform.Find("InfoPanel/SelectedText").GetComponent<Text>();
        selectionDesc = FSPanel.transform.Find("InfoPanel/SelectedDesc").GetComponent<Text>();
        // Resources.Load returns null when the asset is not found.
        selMat = Resources.Load("Materials/SelMat", typeof(Material)) as Material;
        defImage = Resources.Load<Sprite>("Images/DefInfoImage");
    }

    public void LoadSelectableMeshes(GameObject MeshToSelect)
    {
        if (active == false)
        {
            return;
        }
        if (null == MeshToSelect)
        {
            return;
        }

        currentModel = MeshToSelect;

        // Cleared first, so a model without children keeps no array or index from the previous
        // model.
        models_selectableMeshes = null;
        models_selected = -1;
        // Only direct children are collected; deeper descendants stay with their parent.
        if (currentModel && currentModel.transform.childCount != 0)
        {
            int count = currentModel.transform.childCount;

            if (count > 0)
            {
                models_selectableMeshes = new GameObject[count];
                for (int i = 0; i < count; i++)
                {
                    models_selectableMeshes[i] = currentModel.transform.GetChild(i).gameObject;
                }
            }
        }
    }

    /// <summary>
    /// -2 clears the selection, 1 steps forward and any other value steps back.
    /// </summary>
    public void SelectMesh(int iRelSel)
    {

        if (active == false)
        {
            return;
        }
        if (null == uiScript)
        {
            return;
        }

        if (null == currentModel)
        {
            return;
        }

        if (models_selectableMeshes == null)
        {
            models_selected = -1;
            return;
        }

        // Puts back the material saved when this index was selected, before the index changes.
        if (models_selected != -1)
        {
            models_selectableMeshes[models_selected].GetComponent<Renderer>().material = prevMat;
        }
        // Clearing removes the highlight but leaves visibility as it was; ResetSelect then shows
        // all parts.
        if (iRelSel == -2)
        {
            models_selected = -1;
            return;
        }

        // Only 1 steps forward; every other value steps back. Adding Length before the modulo
        // keeps the index non-negative, so with 4 meshes going back from 0 or from -1 gives 3, and
        // from -1 forward gives 0.
        if (iRelSel == 1)
        {
            models_selected = (models_selected + 1) % models_selectableMeshes.Length;
        }
        else
        {
            models_selected = ((models_selected < 0 ? 0 : models_selected) - 1 + models_selectableMeshes.Length) % models_selectableMeshes.Length; ;
        }

        GameObject selected = models_selectableMeshes[models_selected];
        Renderer selectedRenderer = selected.GetComponent<Renderer>();
        // Stored so the next move or clear can restore this child's look.
        prevMat = selectedRenderer.material;
        selectedRenderer.material = selMat;

        // Shows only the selected child, so one part is viewed alone.
        foreach (var mesh in models_selectableMeshes)
        {
            if (selected == mesh)
            {
                mesh.SetActive(true);
            }
            else
            {
                mesh.SetActive(false);
            }
        }

        SetInfoPanel(selected.name);
    }

    public void ResetSelect()
    {

        if (active == false)
        {
            return;
        }

        // Leaves the highlight in place when uiScript or currentModel is null, since SelectMesh
        // returns early then.
        SelectMesh(-2);
        infoPanel.SetActive(false);
        SetInfoPanel(string.Empty);

        // Shows all parts again after a single-part view, when LoadSelectableMeshes has filled the
        // array.
        if (models_selectableMeshes != null)
        foreach (var mesh in models_selectableMeshes)
        {
            mesh.SetActive(true);
        }
    }

    public void SelectUp()
    {

        if (active == false)
        {
            return;
        }

        SelectMesh(1);
    }

    public void SelectDown()
    {

        if (active == false)
        {
            return;
        }

        SelectMesh(-1);
    }

    public void ToggleInfoPanel()
    {
        if (active == false)
        {
            return;
        }

        if (null == infoPanel)
        {
            return;
        }

        infoPanel.SetActive(!infoPanel.activeSelf);

    }
    public void SetInfoPanel(string selmesh)
    {
        if (active == false)
        {
            return;
        }

        // Null or empty input shows No selection and hides the description and image.
        if (string.IsNullOrEmpty(selmesh))
        {
            selectionText.text = "No selection";
            selectionDesc.gameObject.SetActive(false);
            infoImage.gameObject.SetActive(false);
            return;
        }
        selectionText.text = selmesh;
        selectionDesc.gameObject.SetActive(true);

        //in case there exist some image for this selected mesh, else use a default image
        Sprite selimage = Resources.Load<Sprite>("Images/" + selmesh);
        if (infoImage)
        {
            if (selimage)
            {
                infoImage.sprite = selimage;
            }
            else
            {
                infoImage.sprite = defImage;
            }
        }
        infoImage.gameObject.SetActive(true);
    }
}
