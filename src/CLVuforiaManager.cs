using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Vuforia;

/// <summary>
/// The AR hub: learns which bottle is tracked from the targets' handlers, turns a detected
/// equalizer ID into an unlocked playlist that starts loading, and starts and ends scanning as the
/// screens change.
/// </summary>
public class CLVuforiaManager : MonoBehaviour
{
    public delegate void PlaylistDetectedCB(int equalizerID);
    public event PlaylistDetectedCB onPlaylistDetected;
    public event Action onBottleThemeChanged;

    public bool frenchEnabled;
    public Language overrideScanLanguage = Language.English;
    public bool isCapturingData;
    public DynamicDataSetLoader dataSetLoader;

    private static CLVuforiaManager sInstance;
    public static CLVuforiaManager Instance { get { return sInstance; } }
    public static CLVuforiaManager instance { get { return sInstance; } }

    // Targets in the order their handlers reported them, and the bottle type of each one's scan
    // quad.
    private List<string> reportedTargets = new List<string>();
    private Dictionary<string, PlaylistsDataHolder.eBottleType> targetBottleTypes = new Dictionary<string, PlaylistsDataHolder.eBottleType>();

    void Awake()
    {
        sInstance = this;
        frenchEnabled = Application.systemLanguage == SystemLanguage.French;
    }

    void Start()
    {
        foreach (CLTrackableEventHandler handler in FindObjectsOfType<CLTrackableEventHandler>())
        {
            ScanTarget scanTarget = handler.GetComponentInChildren<ScanTarget>(true);
            TrackableBehaviour target = handler.GetComponent<TrackableBehaviour>();
            if (scanTarget != null && target != null)
            {
                targetBottleTypes[target.TrackableName] = scanTarget.bottleType;
                handler.onObjectTracked += OnObjectTracked;
            }
        }
        dataSetLoader.LoadDataSet(dataSetLoader.gameObject);
    }

    void OnObjectTracked(string trackableName)
    {
        reportedTargets.Remove(trackableName);
        reportedTargets.Add(trackableName);
    }

    /// <summary>
    /// The targets tracked now; extended tracking counts only when asked for.
    /// </summary>
    public IEnumerable<TrackableBehaviour> getTrackables(bool includeExtendedTracking)
    {
        return TrackerManager.Instance.GetStateManager().GetTrackableBehaviours().Where(t =>
            t.CurrentStatus == TrackableBehaviour.Status.TRACKED ||
            t.CurrentStatus == TrackableBehaviour.Status.DETECTED ||
            (includeExtendedTracking && t.CurrentStatus == TrackableBehaviour.Status.EXTENDED_TRACKED)).ToList();
    }

    /// <summary>
    /// The bottle type of the most recently reported target that is still tracked, else none.
    /// </summary>
    public PlaylistsDataHolder.eBottleType getBottleType()
    {
        List<string> tracked = getTrackables(true).Select(t => t.TrackableName).ToList();
        for (int i = reportedTargets.Count - 1; i >= 0; i--)
        {
            if (tracked.Contains(reportedTargets[i]))
            {
                return targetBottleTypes[reportedTargets[i]];
            }
        }
        return PlaylistsDataHolder.eBottleType.none;
    }

    public void postPlayListDetection(int equalizerID)
    {
        postPlayListDetection(equalizerID, null);
    }

    /// <summary>
    /// Unlocks the playlist, tells the listeners, stops capturing and starts loading it; its
    /// activation callback then moves the menu on.
    /// </summary>
    public void postPlayListDetection(int equalizerID, GameObject targetQuad)
    {
        isCapturingData = false;
        SpotifyManager.Instance.setPlaylistUnlocked(equalizerID);
        if (onPlaylistDetected != null)
        {
            onPlaylistDetected(equalizerID);
        }
        if (onBottleThemeChanged != null)
        {
            onBottleThemeChanged();
        }
        SpotifyManager.Instance.StartCoroutine("activatePlaylist", equalizerID);
    }

    /// <summary>
    /// Green for a sprite bottle, red for the others, after the latest unlocked playlist.
    /// </summary>
    public Color32 latestUnlockedBottleThemeColor()
    {
        List<int> unlocked = SpotifyManager.Instance.getUnlockedPlaylists();
        if (unlocked.Count > 0)
        {
            int equalizerID = unlocked[unlocked.Count - 1];
            PlaylistsDataHolder.PlaylistData data = PlaylistsDataHolder.instance.getPlaylistData(equalizerID);
            if (data.playListID >= 0 && data.bottleType(equalizerID) == PlaylistsDataHolder.eBottleType.sprite)
            {
                return new Color32(23, 160, 83, 255);
            }
        }
        return new Color32(228, 30, 43, 255);
    }

    public void prepareForTargetScreen()
    {
        isCapturingData = true;
        dataSetLoader.activateDataSet(dataSetLoader.dataSetName);
    }

    public void leavingTargetScreen()
    {
        isCapturingData = false;
        dataSetLoader.deactivateDataSet(dataSetLoader.dataSetName);
    }

    /// <summary>
    /// Ends the single-bottle screen's pending button and hint animations.
    /// </summary>
    public void leavingSingleBottleScreen()
    {
        ScanAndSingleBottleController.Instance.StopAllCoroutines();
    }
}
