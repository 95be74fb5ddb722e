/*
 * Drives the scan and single-bottle screens with LeanTween and coroutines. Start records where
 * each scan element and the full tracks button rest, and the position tweens and resets move them
 * back to those recorded spots, so Start has to run before Animate, ResetScanMenuNoMusic or the
 * button coroutines. Update polls the menu state every frame to show or hide the scan hint. The
 * full tracks button arrives through a delayed chain of coroutines that SetAsIfAnimationsFinished
 * can cut short, and CLVuforiaManager stops every coroutine on this object when the single-bottle
 * screen is left.
 */
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Drives the scan screen (its elements coming in, the hint that follows tracking) and the
/// single-bottle screen (the current track, the full tracks button and the twist hint).
/// </summary>
public class ScanAndSingleBottleController : MonoBehaviour
{
    /// <summary>
    /// Set in Awake; CLVuforiaManager reaches this object through it to stop its coroutines.
    /// </summary>
    public static ScanAndSingleBottleController Instance { get; private set; }

    public MenuController menuCont;
    public RectTransform[] scanElements;
    public GameObject scanHint;
    public GameObject singleBottleScreen;
    public Text trackText;
    public Text artistText;
    public RectTransform fullTracksButton;
    public RectTransform twistCTA;
    public float fullTracksButtonDelay = 3f;
    public string frenchCherryTitle;
    public string frenchVanillaTitle;

    public const int cherryEqualizerID = 444444;
    public const int vanillaEqualizerID = 555555;
    /// <summary>
    /// Rest positions, one per scan element in the same order, recorded in Start.
    /// </summary>
    private Vector3[] scanElementPositions;
    private Vector3 fullTracksButtonPosition;

    void Awake()
    {
        Instance = this;
    }

    void Start()
    {
        // Read before any tween moves the elements, so these are their laid-out positions.
        scanElementPositions = scanElements.Select(e => e.anchoredPosition3D).ToArray();
        fullTracksButtonPosition = fullTracksButton.anchoredPosition3D;
        // Both start hidden; the button coroutines and CallBringInTwistCTA show them later.
        fullTracksButton.gameObject.SetActive(false);
        twistCTA.gameObject.SetActive(false);
    }

    void Update()
    {
        OnTrackablesUpdated();
    }

    /// <summary>
    /// The scan screen's elements rise into place one after another.
    /// </summary>
    public void Animate()
    {
        for (int i = 0; i < scanElements.Length; i++)
        {
            // Cancelling first keeps a tween from an earlier call from fighting the new one when
            // Animate runs again mid-animation.
            LeanTween.cancel(scanElements[i].gameObject);
            scanElements[i].anchoredPosition3D = scanElementPositions[i] + new Vector3(0, -200, 0);
            // Element i waits 0.1·i seconds: with two elements the second starts at 0.1 s and
            // lands at 0.6 s, overshooting slightly through easeOutBack.
            LeanTween.move(scanElements[i], scanElementPositions[i], 0.5f).setEase(LeanTweenType.easeOutBack).setDelay(0.1f * i);
        }
    }

    public void ResetScanMenuNoMusic()
    {
        SpotifyManager.Instance.stopTrack();
        // This also stops a pending full tracks button chain, so the button does not come back in
        // after the reset.
        StopAllCoroutines();
        for (int i = 0; i < scanElements.Length; i++)
        {
            LeanTween.cancel(scanElements[i].gameObject);
            scanElements[i].anchoredPosition3D = scanElementPositions[i];
        }
        LeanTween.cancel(fullTracksButton.gameObject);
        fullTracksButton.gameObject.SetActive(false);
        twistCTA.gameObject.SetActive(false);
    }

    /// <summary>
    /// The scan hint shows on the scan screen while no target is tracked; the single-bottle screen
    /// shows once the menu is in that state.
    /// </summary>
    public void OnTrackablesUpdated()
    {
        MenuController.MenuStates state = menuCont.GetCurrentState();
        // Uses getTrackables(false), so a target held only by extended tracking counts as lost and
        // the hint shows again.
        scanHint.SetActive(state == MenuController.MenuStates.TargetScreen && !CLVuforiaManager.Instance.getTrackables(false).Any());
        if (state == MenuController.MenuStates.SingleBottle)
        {
            // Only switches the screen on; nothing here hides it.
            singleBottleScreen.SetActive(true);
        }
    }

    public void SetCurrentTrackText()
    {
        trackText.text = SpotifyManager.Instance.getCurrentTrackSongTitle().ToUpper();
        artistText.text = SpotifyManager.Instance.getCurrentTrackArtist().ToUpper();
    }

    public IEnumerator BringInFullTracksButton()
    {
        // A button already shown is left alone, so a repeated call neither replays the tween nor
        // waits.
        if (!fullTracksButton.gameObject.activeSelf)
        {
            fullTracksButton.gameObject.SetActive(true);
            fullTracksButton.anchoredPosition3D = fullTracksButtonPosition + new Vector3(0, -300, 0);
            LTDescr tween = LeanTween.move(fullTracksButton, fullTracksButtonPosition, 0.5f).setEase(LeanTweenType.easeOutBack);
            // Waiting for the tween's length lets a caller that yields on this coroutine resume
            // once the button has landed.
            yield return new WaitForSeconds(tween.time);
        }
    }

    public IEnumerator YieldForFullTracksButton()
    {
        yield return new WaitForSeconds(fullTracksButtonDelay);
        // Started by name so that SetAsIfAnimationsFinished can stop it with the name-based
        // StopCoroutine, which reaches only coroutines started by name.
        yield return StartCoroutine("BringInFullTracksButton");
    }

    public void SetAsIfAnimationsFinished()
    {
        StopCoroutine("YieldForFullTracksButton");
        StopCoroutine("BringInFullTracksButton");
        // Cancels a tween already under way before snapping the button to its rest position.
        LeanTween.cancel(fullTracksButton.gameObject);
        fullTracksButton.gameObject.SetActive(true);
        fullTracksButton.anchoredPosition3D = fullTracksButtonPosition;
    }

    public void CallBringInTwistCTA()
    {
        twistCTA.gameObject.SetActive(true);
        // The zero-length tween makes it transparent at once; the 0.01 s delay lets the 0.5 s fade
        // to opaque start from there.
        LeanTween.alpha(twistCTA, 0f, 0f);
        LeanTween.alpha(twistCTA, 1f, 0.5f).setDelay(0.01f);
    }

    /// <summary>
    /// A playlist opened from the list has no bottle to twist, and its full tracks button is
    /// already in place.
    /// </summary>
    public void SetAnchoredUIBasedOnUserClickedPlaylist()
    {
        twistCTA.gameObject.SetActive(false);
        SetAsIfAnimationsFinished();
    }

    public string CheckToModifyFrenchCherryVanilla(string playlistName)
    {
        // The names are looked up by the two fixed IDs on each call; any other name comes back
        // unchanged.
        if (playlistName == PlaylistsDataHolder.instance.getPlaylistData(cherryEqualizerID).name)
        {
            return frenchCherryTitle;
        }
        if (playlistName == PlaylistsDataHolder.instance.getPlaylistData(vanillaEqualizerID).name)
        {
            return frenchVanillaTitle;
        }
        return playlistName;
    }
}
