/*
 * Concrete Vuforia video background component on a camera, adding nothing to its base.
 */
namespace Vuforia
{
    using UnityEngine;

    [RequireComponent(typeof(Camera))]
    public class VideoBackgroundBehaviour : VideoBackgroundAbstractBehaviour
    {
    }
}
