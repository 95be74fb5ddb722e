/*
 * Shows one of several silhouette images over a shared parent with an animated fade and scale.
 * SetSilhouette must come first: it hides them all, then prepares the chosen one invisible and its
 * parent scaled to 0.9. ShowCurrentSilhouette fades it to showOpacity while the parent springs to
 * full size; HideCurrentSilhouette fades it out, then deactivates and forgets it.
 */
using UnityEngine;

public class SilhouetteSetter : MonoBehaviour {

    public RectTransform[] silhouettes;
    private RectTransform current;
    private RectTransform parentRect;
    public float showOpacity = 0.4f;

    void Awake()
    {
        parentRect = GetComponent<RectTransform>();
    }

    public void SetSilhouette(int id)
    {
        /// hides everything first before setting it
        foreach (RectTransform item in silhouettes)
        {
            LeanTween.cancel(item.gameObject);
            item.gameObject.SetActive(false);
        }

        // An id past the end leaves every silhouette hidden without changing current.
        if (id < silhouettes.Length)
        {
            current = silhouettes[id];
            LeanTween.cancel(current.gameObject);
            LeanTween.cancel(parentRect.gameObject);
            // Zero-duration tweens set the start state at once: fully transparent and 90% scale.
            LeanTween.alpha(current, 0f, 0f);
            LeanTween.scale(parentRect, new Vector2(0.9f, 0.9f), 0f);
            current.gameObject.SetActive(true);
        }
    }

    public void ShowCurrentSilhouette()
    {
        if (current != null)
        {
            LeanTween.cancel(current.gameObject);
            LeanTween.cancel(parentRect.gameObject);
            LeanTween.alpha(current, showOpacity, 0.5f).setEase(LeanTweenType.easeOutBack);
            LeanTween.scale(parentRect, Vector2.one, 0.5f).setEase(LeanTweenType.easeOutBack).setOnComplete(delegate () {
                // Snaps the scale to exactly 1 after the overshooting ease.
                parentRect.localScale = Vector2.one;
            });
        }
    }

    public void HideCurrentSilhouette()
    {
        if (current != null)
        {
            LeanTween.cancel(current.gameObject);
            LeanTween.cancel(parentRect.gameObject);
            // current is cleared only when the fade ends, so Show called during the fade can still
            // bring it back.
            LeanTween.alpha(current, 0f, 0.15f).setOnComplete(delegate () {
                current.gameObject.SetActive(false);
                current = null;
            });
        }
    }
}
