using UnityEngine;

public class MiniGestureRecognizer : MonoBehaviour {

    /// <summary>
    /// Only the first touch is tracked; one event at most per continuous movement.
    /// </summary>
    private bool swiping = false;
    private bool eventSent = false;
    private Vector2 swipeStartPosition;
    private float swipeDistanceThreshold = 100f;
    public enum SwipeDirection {
        Up,
        Down,
        Right,
        Left
    }

    public delegate void SwipeHappened(SwipeDirection SwipeDirection);
    public event SwipeHappened onSwipe;

	// Update is called once per frame
	void Update () {
        if(Input.touchCount > 0) {
            // A frame where the finger does not move ends the gesture, so a pause mid-swipe starts
            // a new one from the current point.
            if(Input.GetTouch(0).deltaPosition.sqrMagnitude != 0) {
                // Something is moving.
                if (!swiping) {
                    swiping = true;
                    swipeStartPosition = Input.GetTouch(0).position;
                    // The first moving frame only records the start point and never fires.
                    return;
                }

                if (eventSent == false) {
                    if (onSwipe != null) {
                        // Check to see if we passed the distance threshold.
                        Vector2 delta = Input.GetTouch(0).position - swipeStartPosition;

                        // The movement must exceed 100 pixels; the direction is taken from the
                        // dominant axis, and ties count as vertical.
                        if (delta.magnitude > swipeDistanceThreshold) {
                            // Passed the threshold, determine if the swipe was up/down or left/right.
                            if (Mathf.Abs(delta.x) > Mathf.Abs(delta.y)) {
                                // Swiped right or left, determine which one.
                                if (delta.x > 0) {
                                    onSwipe.Invoke(SwipeDirection.Right);
                                } else {
                                    onSwipe.Invoke(SwipeDirection.Left);
                                }
                            } else {
                                // Swiped up or down, determine which one.
                                if (delta.y > 0) {
                                    onSwipe.Invoke(SwipeDirection.Up);
                                } else {
                                    onSwipe.Invoke(SwipeDirection.Down);
                                }
                            }
                            // No further events are sent until the finger stops moving, even if it
                            // keeps travelling.
                            eventSent = true;
                        }
                    }
                }
            }
            else {
                // Not moving.
                swiping = false;
                eventSent = false;
            }
        }
	}
}
