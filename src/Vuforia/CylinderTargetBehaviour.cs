using UnityEngine;

namespace Vuforia
{
    /// <summary>
    /// A CylinderTargetBehaviour component wraps CylinderTargetAbstractBehaviour defined in the Vuforia Unity Extension.
    /// It provides the CylinderTarget functionality when using a device camera to create a cylindrical
    /// target which can alter its displayed content from a predefined triggering image.
    /// </summary>
    [AddComponentMenu("Vuforia/Targets/CylinderTarget")]
    public class CylinderTargetBehaviour : CylinderTargetAbstractBehaviour
    {
    }
}
