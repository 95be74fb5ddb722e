using UnityEngine;

public class TapPlayButton : MonoBehaviour
{
    private MenuController menuCont;  // Reference to the Menu Controller class
    public GoogleAnalyticsV4 googleAnalytics;  // Reference to the Google Analytics manager
    private SpotifyPlaylist spotifyPlaylist;  // Reference to the current playlist
    public bool initialPlay = true;

    /// <summary>
    /// Runs functions at start.
    /// </summary>
    void Start()
    {
        menuCont = FindObjectOfType<MenuController>();
        googleAnalytics = GoogleAnalyticsV4.getInstance();
        spotifyPlaylist = SpotifyManager.Instance.getCurrentPlaylist();
        // While initialPlay is true the playlist starts paused. The first Play tap then starts the
        // track instead of unpausing it.
        SpotifyManager.Instance.getCurrentPlaylist().isPaused = initialPlay;
    }

    /// <summary>
    /// Runs functions each frame.
    /// </summary>
    void Update()
    {
        // If tapped and the side menu is not available for input and the app is in track selection state
        if (Input.GetMouseButtonDown(0) && !menuCont.IsSideMenuActive() && 
            menuCont.GetCurrentState() == MenuController.MenuStates.SingleBottle) {

            // Taps are ignored while the side menu is active or outside the SingleBottle state.
            RaycastHit hit;
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);  // Cast a ray from the tap area
            if (Physics.Raycast(ray, out hit, Mathf.Infinity)) {  // If the cast hits something
                // Report events to Google Analytics
                if (googleAnalytics != null) {
                    // This is logged for every raycast hit, whichever object was struck and before
                    // the button name is checked.
                    googleAnalytics.LogEvent(new EventHitBuilder()
                                            .SetEventCategory("Interface Events")
                                            .SetEventAction("Play / Pause pressed"));
                }
                // If the tapped button was Play
                if (hit.collider.gameObject.name == "PlayPlane") {
                    // Only the first Play tap starts playback from the cached playlist's current
                    // position. Later taps only unpause.
                    if (initialPlay) {
                        initialPlay = false;
                        // The coroutine is started by its string name on SpotifyManager, so
                        // renaming playTrack is not caught at compile time.
                        SpotifyManager.Instance.StartCoroutine("playTrack", spotifyPlaylist.currentPosition);
                        if(CLVuforiaManager.instance.getBottleType() != PlaylistsDataHolder.eBottleType.macBox){
                            // Call BringInTwistCTA
                            ScanAndSingleBottleController.Instance.CallBringInTwistCTA();
                        }else{
                            ScanAndSingleBottleController.Instance.StartCoroutine("YieldForFullTracksButton");
                        }
                    } else {
                        SpotifyManager.Instance.unpauseTrack();
                    }

                    menuCont.playlistDetailsCont.SetPauseButtonActive();  // Change button appearance

                } else if (hit.collider.gameObject.name == "PausePlane") {  // If the tapped button was Pause

                    SpotifyManager.Instance.pauseTrack();
                    menuCont.playlistDetailsCont.SetPlayButtonActive();  // Change button appearance

                } else if (hit.collider.gameObject.name == "NextPlane") {  // If the tapped button was Next track

                    SpotifyManager.Instance.skipForward();
                    menuCont.scanSBCont.SetCurrentTrackText();
                    menuCont.scanSBCont.StartCoroutine("BringInFullTracksButton");

                } else if (hit.collider.gameObject.name == "PreviousPlane") {  // If the tapped button was Previous track

                    SpotifyManager.Instance.skipBackward();
                    menuCont.scanSBCont.SetCurrentTrackText();
                    menuCont.scanSBCont.StartCoroutine("BringInFullTracksButton");

                }
            }
        }
    }
}
