/*
 * Colours the scan button, the playlist top view and the wave with the latest unlocked bottle
 * theme colour, and recolours them whenever CLVuforiaManager raises onBottleThemeChanged.
 */
using UnityEngine;

public class SingleBottleTheme : MonoBehaviour {

    [SerializeField]
    private GameObject scanBottleBottomButton;
    [SerializeField]
    private GameObject playlistDetailTopView;
    [SerializeField]
    private GameObject playlistWave;

    // Use this for initialization
    void Start () {
        // Unsubscribed in OnDestroy, so a destroyed instance leaves the event's list.
        CLVuforiaManager.Instance.onBottleThemeChanged += OnBottleThemeChanged;

        // Applies the colour once at start, since the event only fires on later changes.
        OnBottleThemeChanged();
	}

    void OnDestroy()
    {
        CLVuforiaManager.Instance.onBottleThemeChanged -= OnBottleThemeChanged;
    }

    void OnBottleThemeChanged()
    {
        Color32 tempBottleColor = CLVuforiaManager.Instance.latestUnlockedBottleThemeColor();
        scanBottleBottomButton.GetComponent<CanvasRenderer>().SetColor(tempBottleColor);
        playlistDetailTopView.GetComponent<CanvasRenderer>().SetColor(tempBottleColor);
        playlistWave.GetComponent<CanvasRenderer>().SetColor(tempBottleColor);
    }
}
