/*
 * Moves this UI element to a preset anchored position on tall portrait screens, checking 9:16
 * (aspect at most 0.57) before 9:15 (at most 0.6).
 */
using UnityEngine;

public class RatioAdjustment : MonoBehaviour {

    public bool allow9x16;
    public bool allow9x15;

    public Vector2 Ratio_9x16 = Vector3.zero;
    public Vector2 Ratio_9x15 = Vector3.zero;

    // Use this for initialization
    void Start () {

        if (allow9x16 && Camera.main.aspect <= 0.57f)
            GetComponent<RectTransform>().anchoredPosition = Ratio_9x16;
        else if (allow9x15 && Camera.main.aspect <= 0.6f)
            GetComponent<RectTransform>().anchoredPosition = Ratio_9x15;
    }
}
