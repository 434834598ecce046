using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The notification lamp: lights with the most severe kind of message received since it was last
/// pressed (error over warning over information); pressing it opens the message window and puts
/// the lamp out.
/// </summary>
public class NotificationButton : MonoBehaviour
{
    public Image lamp;
    public Sprite offSprite;
    public Sprite infoSprite;
    public Sprite warningSprite;
    public Sprite errorSprite;

    private static NotificationButton _instance;

    public static NotificationButton Instance()
    {
        if (!_instance)
        {
            _instance = FindObjectOfType(typeof(NotificationButton)) as NotificationButton;
            if (!_instance)
                Debug.LogError("There needs to be one active NotificationButton script on a GameObject in your scene.");
        }

        return _instance;
    }

    void Start()
    {
        GetComponent<Button>().onClick.AddListener(() =>
        {
            lamp.sprite = offSprite;
            VCController.Instance().ShowVCMessageWindow();
        });
    }

    public void NewErrorMessage()
    {
        lamp.sprite = errorSprite;
    }

    public void NewWarningMessage()
    {
        if (lamp.sprite != errorSprite)
            lamp.sprite = warningSprite;
    }

    public void NewInfoMessage()
    {
        if (lamp.sprite != errorSprite && lamp.sprite != warningSprite)
            lamp.sprite = infoSprite;
    }
}
