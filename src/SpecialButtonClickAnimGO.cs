/*
 * Adds a press animation to a game object in one of two modes. With onclick set, Update raycasts
 * from the mouse against physics colliders: a press on this object shrinks it to shrinkFactor, a
 * release on it grows it to growFactor and back. Without onclick, each enable plays a short
 * shrink-and-return pulse. For example, originalSize 1 gives 0.95 and 1.05.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class SpecialButtonClickAnimGO : MonoBehaviour {

    private EventTrigger trigger;
    private GameObject item;
    private Vector3 originalSize;
    public Vector3 targetSize;
    public float shrinkFactor = 0.95f;
    public float growFactor = 1.05f;
    private bool isDown = false;
	public bool onclick = false;

    void Awake ()
    {
        trigger = GetComponent<EventTrigger>();
        item = gameObject;
        // The scale at Awake is the rest size all animations return to.
        originalSize = item.transform.localScale;
        targetSize = originalSize;
        } 

    public void Update()
    {
        RaycastHit hit = new RaycastHit();
        Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);

        if (Input.GetMouseButtonDown(0) && onclick == true)
        {
            if (Physics.Raycast(ray, out hit, Mathf.Infinity))
            {
                if (hit.collider.gameObject == this.gameObject)
                {
                    OnPointerDown();
                }
            }
        }
        else if (Input.GetMouseButtonUp(0) && onclick == true) {
            // A release only counts after a press on this object; releasing over another collider
            // clears isDown without animating, and releasing over empty space leaves it set.
            if (Physics.Raycast(ray, out hit, Mathf.Infinity))
            {
                if (isDown == true)
                {
                    if (hit.collider.gameObject == this.gameObject)
                    {
                        OnPointerUp();
                    }
                    isDown = false;
                }
            }
        }
    }

    void OnEnable()
    {
        if (onclick)
            return;

        LeanTween.cancel(item);
        // The rest size recorded in Awake is restored, so enabling mid-tween doesn't keep a
        // shrunken size.
        targetSize = originalSize;
        item.transform.localScale = originalSize;

        LeanTween.scale(item, new Vector3(originalSize.x * shrinkFactor, originalSize.y * shrinkFactor, originalSize.z * shrinkFactor), 0.1f).setEase(LeanTweenType.easeOutExpo).setOnComplete(delegate () {
            LeanTween.scale(item, originalSize, 0.1f).setEase(LeanTweenType.easeInBounce);
        });

        

    }

	public void OnPointerDown()
    {
        targetSize = item.transform.localScale;
        LeanTween.cancel(item);
        // Shrinking is measured from originalSize, not the current scale, so repeated presses do
        // not keep shrinking.
        LeanTween.scale(item, new Vector3(originalSize.x * shrinkFactor, originalSize.y * shrinkFactor, originalSize.z * shrinkFactor), 0.1f).setEase(LeanTweenType.easeOutExpo);
        isDown = true;
    }

    public void OnPointerUp()
    {
        LeanTween.cancel(item);
        LeanTween.scale(item, new Vector3(originalSize.x * growFactor, originalSize.y * growFactor, originalSize.z * growFactor), 0.1f).setEase(LeanTweenType.easeOutBounce).setOnComplete(delegate () {
			LeanTween.scale(item, originalSize, 0.1f).setEase(LeanTweenType.easeInBounce);
            // isDown is cleared only after the settle tween starts.
            isDown = false;
        });
        
    }
}
