using UnityEngine;
using UnityEngine.Events;

public class TapHandler : MonoBehaviour
{
    public UnityEvent OnTap;  // Event to be called on tapping (Inspector window usable)

    private bool DEBUG = false;

    /// <summary>
    /// Only a single touch counts, and only its Ended phase fires, so the tap is reported when the
    /// finger lifts. A second finger on screen suppresses it.
    /// </summary>
    void Update()
    {
        // Track a single touch as a direction control.
        if (Input.touchCount == 1)
        {
            Touch touch = Input.GetTouch(0);

            // Handle finger movements based on touch phase.
            switch (touch.phase)
            {
                // touch just ended
                case TouchPhase.Ended:
                    if (DEBUG) {
                        DebugConsole.Log("touched");
                    }
                    // Cast a ray into the scene as if it was from the camera, through the touch point into the scene
                    RaycastHit hit;
                    Vector3 touchPoint = touch.position;
                    // Viewport rays take 0..1 coordinates, so the touch pixel position is divided
                    // by the screen size. For example, x 540 on a 1080-wide screen gives 0.5.
                    Ray ray = Camera.main.ViewportPointToRay(new Vector3(touchPoint.x / Screen.width, touchPoint.y / Screen.height, 0));
                    if (Physics.Raycast(ray, out hit, Mathf.Infinity)) {
                        // If the touch ray hit an object
                        if (DEBUG) {
                            DebugConsole.Log("raycasted");
                        }
                        // Physics.Raycast reports the closest hit, so any collider in front of the
                        // CastPlane object blocks the tap.
                        if (hit.collider.gameObject.CompareTag("CastPlane")) {
                            if (DEBUG) {
                                DebugConsole.Log("hit!");
                            }
                            // If the object has the CastPlane tag 
                            OnTap.Invoke();
                        }
                    }
                    break;
            }
        }
    }
}
