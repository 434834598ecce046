/*
 * Passes an NFC tag to the start screen's authentication flow. Once tagFound is set and tagID is
 * filled in, the next Update sends the tag on, clears the flag so it is handled only once, and
 * restores the prompt text.
 */
using UnityEngine;
using UnityEngine.UI;

public class NFCController : MonoBehaviour
{
    public string tagID;
    public Text tag_output_text;
    public bool tagFound;
    public StartScreenController startScreenController;


    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        if (tagFound)
        {
            NFCTagReceived(tagID);
        }
    }

    public void NFCTagReceived(string text)

    {
        Debug.Log(text);
        tag_output_text.text = "Processing card...";
        startScreenController.GetNFCTag(text);
        startScreenController.EnterAuthenticationMode(text);
        tagFound = false;
        tag_output_text.text = "Scan your Id card to log in...";
    }
}
