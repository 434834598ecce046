/*
 * Holds one action's data in public, Unity-serialized fields with no behaviour: data set name,
 * main text, preconditions, three object groups, and text, image, video, audio and document media.
 */
using UnityEngine;
using UnityEngine.Networking;

public class ActionAROP : MonoBehaviour
{
    public string dataSet;
    public string mainText;
    public string[] preconds;

    /// <summary>
    /// Each object group spreads names, amounts, textures, thumbnails and Base64 strings over
    /// separate arrays; nothing here keeps their lengths matched.
    /// </summary>
    public string[] objectName;
    public int[] objectAmount;
    public Texture2D[] objects;
    public Texture2D[] objectThumbs;
    public string[] objectsBase64;

    public string[] objectToName;
    public int[] objectToAmount;
    public Texture2D[] objectsTo;
    public Texture2D[] objectToThumbs;
    public string[] objectsToBase64;

    public string[] objectWithName;
    public int[] objectWithAmount;
    public Texture2D[] objectsWith;
    public Texture2D[] objectWithThumbs;
    public string[] objectsWithBase64;

    public string[] texts;

    public Texture2D[] images;
    public Texture2D[] imageThumbs;
    public string[] imagesBase64;

    public TextAsset[] videos;
    public Texture2D[] videoThumbs;
    public string[] videosBase64;

    public AudioClip[] audios;
    public string[] audiosBase64;

    public TextAsset[] docs;
}
