/*
 * Concrete Vuforia webcam component, adding nothing to its base.
 */
namespace Vuforia
{
    using UnityEngine;

    public class WebCamBehaviour : WebCamAbstractBehaviour
    {
    }
}
