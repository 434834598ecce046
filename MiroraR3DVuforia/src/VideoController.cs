/*
 * Requires an AudioSource and AudioListener; Start caches the AudioSource and the Image of the
 * parent's PlayPauseButton child, then calls PlayDefault.
 */
using UnityEngine;
using UnityEngine.UI;
[RequireComponent(typeof(AudioSource))]
[RequireComponent(typeof(AudioListener))]
public class VideoController : MonoBehaviour
{
    public Sprite playIcon, pauseIcon, replayIcon;
    AudioSource audio;
    Image playPauseButton;
    AudioListener listener;

    void Start()
    {
      GetComponents();
      PlayDefault();
    }
    void GetComponents()
    {
       audio = GetComponent<AudioSource>();
       // The parent must have a child named PlayPauseButton carrying an Image.
       playPauseButton = transform.parent.Find("PlayPauseButton").GetComponent<Image>();
    }
    void PlayDefault()
    {    
    }
    void Update()
    {
    }  
    public void StopAll()
    {
    }
    public void TogglePlayPause()
    {
    }
    public void RePlay()
    {
    }
}
