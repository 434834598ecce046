/*
 * Stops the found CoreController's animations when enabled and restarts them on touch or click.
 */
using UnityEngine;

public class AnimationController : MonoBehaviour
{
    private CoreController coreScript;
    private float touchTime;

    private void Awake()
    {
        coreScript = GameObject.Find("zController").GetComponent<CoreController>();
    }
    private void OnEnable()
    {
        coreScript.StopAnimations();
    }

    private void Update()
    {
        // A held touch calls this every frame, but a mouse press calls it only once.
        if (Input.touchCount > 0 || Input.GetMouseButtonDown(0))
        {
            coreScript.PlayAnimations();
        }
            
    }
}
