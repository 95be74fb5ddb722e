using UnityEngine;

namespace Vuforia
{
    /// <summary>
    /// A CloudRecoBehaviour component wraps CloudRecoAbstractBehaviour defined in the Vuforia Unity Extension.
    /// It provides the cloud recognition functionality when using a device camera to scan target images or
    /// objects in the cloud.
    /// Read the user guide to get an understanding of the prerequisites for using
    /// cloud recognition.
    /// </summary>
    [AddComponentMenu("Vuforia/CloudReco/CloudReco")]
    public class CloudRecoBehaviour : CloudRecoAbstractBehaviour
    {
    }
}
