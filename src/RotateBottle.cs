using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using static PlaylistsDataHolder;

public class RotateBottle : MonoBehaviour
{
    public Vector3 pivotRotIfFrench;
    public Material leftMaterial;
    public Material rightMaterial;
    public GameObject canvas;


    public List<GameObject> playlistPlaneList = new List<GameObject>();

    private bool should_wait;

    private MenuController menuCont;

    public GoogleAnalyticsV4 googleAnalytics;
    
    //Keep track of these components within Here
    private Renderer leftPanelRenderer;
    private Renderer rightPanelRenderer;
    private Collider leftPanelCollider;
    private Collider rightPanelCollider;

    //Used for toggling the fade in/out functions
    private bool albumArtActive;

    //Default parameters
    //Left and Right Panel position and rotation
    public Vector3 defaultLeftPanelParentPos = new Vector3(-0.1f, 1f, -0.35f);
    public Vector3 defaultRightPanelParentPos = new Vector3(0.25f, 1f, 0.165f);
    public Vector3 defaultLeftPanelParentRot = new Vector3(-0.1f, 1f, -0.35f);
    public Vector3 defaultRightPanelParentRot = new Vector3(0.25f, 1f, 0.165f);
    public Vector3 defaultPanelsScale = Vector3.zero;

    //Play
    public Vector3 defaultPlayPausePos = new Vector3(0.98f, 1.08f, -0.7f);
    public Vector3 defaultPlayPauseRot = new Vector3(0, 0, 0);

    public Vector3 defaultPlayPauseScale = new Vector3(0.98f, 1.08f, -0.7f);

    void Awake()
    {
        // menuCont stays null when no MenuController exists in the scene. The skip coroutines use
        // it.
        menuCont = FindObjectOfType<MenuController>();
    }

	// Use this for initialization
    void Start() 
    {
        should_wait = false;
        // This replaces any instance assigned in the inspector.
        googleAnalytics = GoogleAnalyticsV4.getInstance();
    }


    void Update()
    {
        // All per-frame work is skipped for macBox, and during the 2-second wait after a skip.
        if (CLVuforiaManager.instance.getBottleType() != eBottleType.macBox && !should_wait)
        {
            //Show the canvas 'Next' and 'Previous' Buttons
            var t = CLVuforiaManager.Instance.getTrackables(false);
            // The canvas is shown as soon as any trackable is reported. It is never hidden here.
            if (t.Count() > 0 && canvas != null)
            {
              canvas.SetActive(true);  
            }


            // Panels react only while a playlist is active. The canvas check above runs first
            // regardless.
            if (!SpotifyManager.Instance.playlistActive)
                return;


            RaycastHit hit;
            // The ray goes from the camera along its own forward axis, so the panel straight ahead
            // is selected. Only the nearest hit is checked, by object name.
            Vector3 forward = Camera.main.gameObject.transform.TransformDirection(Vector3.forward);

            // Perform collision detection
            if (Physics.Raycast(Camera.main.gameObject.transform.position, forward, out hit, Mathf.Infinity))
            {
                //When raycast collides then perform and action
                if (hit.collider.gameObject.name.Equals("AlbumPanel_GLeft"))
                {
                    //Stop the current track
					SpotifyManager.Instance.getCurrentPlaylist().stopTrack();
                    //Play the previous chronological track
                    StartCoroutine(PlayPrevSongAndWait());
                    // The flag is set after StartCoroutine, but the coroutine has already skipped
                    // the track by then, because it runs up to its first yield within this call.
                    // The flag then blocks a new skip every frame while the gaze stays on the
                    // panel, until the coroutine clears it 2 s later.
                    should_wait = true;
                }
                else if (hit.collider.gameObject.name.Equals("AlbumPanel_GRight"))
                {
                    //Stop the current track
					SpotifyManager.Instance.getCurrentPlaylist().stopTrack();

                    //Play the next chronological track
                    StartCoroutine(PlayNextSongAndWait());
                    should_wait = true;
                }
            }

            //Show the previous and next album art on the panels
            var tracks = SpotifyManager.Instance.getCurrentPlaylist().trackList;
            if (tracks != null)
            {
                //Determine previous index
                int last = SpotifyManager.Instance.getCurrentPlaylistPosition() - 1;
                // The neighbours wrap around the playlist. With 5 tracks at position 0, the
                // previous index is 4 and the next is 1. At position 4, the previous is 3 and the
                // next is 0.
                if (last < 0)
                {
                    last = tracks.Count - 1;
                }

                //determine next index
                int next = SpotifyManager.Instance.getCurrentPlaylistPosition() + 1;
                if (next >= tracks.Count)
                {
                    next = 0;
                }

                //Determine the previous texture
                leftMaterial.SetTexture("_MainTex", tracks[last].albumArt);

                //Determine the next texture
                rightMaterial.SetTexture("_MainTex", tracks[next].albumArt);
            }
        }
    }

    /*
     * Stops all running coroutines and resets the visibility of the left and right panels.
     */
    public void ResetUI()
    {
		// This stops the fades and the skip coroutines on this component only. Coroutines started
		// on scanSBCont keep running. A stopped skip can't end its wait, so the wait ends here.
		StopAllCoroutines();
		should_wait = false;
		
		leftMaterial.SetFloat("_PercentVisible",1);
		// These values match the end state of FadeOutAlbumArt: left fully visible, right hidden.
		rightMaterial.SetFloat("_PercentVisible",0);
    }

    private IEnumerator FadeInAlbumArt()
    {
        StopCoroutine("FadeOutAlbumArt");

        albumArtActive = true;

        float timeToTakeLerp = 0.75f;
        float timeLerpStarted = Time.time; //currently saved time (in seconds)
        float timeSinceStarted = 0f;

        float percentComplete = timeSinceStarted / timeToTakeLerp;

        float leftmatVisibility = leftMaterial.GetFloat("_PercentVisible");
        // The loop stops once percentComplete passes 1, so the last value written inside it can be
        // below 1. The assignments after the loop set the exact end values.
        while (percentComplete <= 1.0f)
        {
            //Set the Texture's Vector3, "_PercentVisible" (UV-cookie pattern that shows the artwork),
            //    slowly over time
            leftMaterial.SetFloat("_PercentVisible", leftmatVisibility - percentComplete);
            rightMaterial.SetFloat("_PercentVisible", percentComplete);

            //perform this code every frame
            timeSinceStarted = Time.time - timeLerpStarted; //check how much time has passed since we last ran this code,
                                                            //  time-a-gogo

            percentComplete = timeSinceStarted / timeToTakeLerp; //How much time has passed/The total time

            yield return null;
        }

        leftMaterial.SetFloat("_PercentVisible", 0);
        rightMaterial.SetFloat("_PercentVisible", 1);
    }

    //This method fades the left panel in and the right panel out
    private IEnumerator FadeOutAlbumArt()
    {
        StopCoroutine("FadeInAlbumArt");

        albumArtActive = false;

        float timeToTakeLerp = 0.75f;
        float timeLerpStarted = Time.time; //currently saved time (in seconds)
        float timeSinceStarted = 0f;

        float percentComplete = timeSinceStarted / timeToTakeLerp;

        float rightmatVisibility = rightMaterial.GetFloat("_PercentVisible");

        while (percentComplete <= 1.0f)
        {
            leftMaterial.SetFloat("_PercentVisible", percentComplete);
            rightMaterial.SetFloat("_PercentVisible", rightmatVisibility - percentComplete);

            //perform this code every frame
            timeSinceStarted = Time.time - timeLerpStarted; //check how much time has passed since we last ran this code,
                                                            //  time-a-gogo

            percentComplete = timeSinceStarted / timeToTakeLerp; //How much time has passed/The total time

            yield return null;
        }

        leftMaterial.SetFloat("_PercentVisible", 1);
        rightMaterial.SetFloat("_PercentVisible", 0);
    }

    private IEnumerator PlayNextSongAndWait()
    {
        //PLAY NEXT TRACK
    	//Play the next song in Chronology
    	SpotifyManager.Instance.getCurrentPlaylist().stopTrack();
    	// The skip runs before the track text and covers are refreshed, so they read the new
    	// playlist position.
    	SpotifyManager.Instance.skipForward();
        menuCont.scanSBCont.SetCurrentTrackText();
        menuCont.scanSBCont.StartCoroutine("BringInFullTracksButton");

        var tracks = SpotifyManager.Instance.getCurrentPlaylist().trackList;

        //Determine previous index
        int last = SpotifyManager.Instance.getCurrentPlaylistPosition() - 1;
        if (last < 0)
        {
            last = tracks.Count - 1;
        }

        //determine next index
        int next = SpotifyManager.Instance.getCurrentPlaylistPosition() + 1;
        if (next >= tracks.Count)
        {
            next = 0;
        }

        //Determine the previous texture
        leftMaterial.SetTexture("_MainTex", tracks[last].albumArt);

        //Determine the next texture
        rightMaterial.SetTexture("_MainTex", tracks[next].albumArt);


        // Gaze selection stays blocked for 2 s after the skip, and the analytics event is only
        // sent once this wait ends.
        yield return new WaitForSeconds(2.0f);

        should_wait = false;

        //GOOGLE ANALYTICS
        if (googleAnalytics != null)
        {
            // The action text tells next skips from previous skips. Both use the same category.
            googleAnalytics.LogEvent(new EventHitBuilder()
                .SetEventCategory("Interface Events")
                .SetEventAction("Twist to Shuffle Play Next"));
        }
    }

    //This is the coroutine that will be run when looking at the left album panel
    private IEnumerator PlayPrevSongAndWait()
    {
        //PLAY PREVIOUS TRACK
        //Play the previous song in Chronology
        SpotifyManager.Instance.getCurrentPlaylist().stopTrack();
    	SpotifyManager.Instance.skipBackward();
        menuCont.scanSBCont.SetCurrentTrackText();
        menuCont.scanSBCont.StartCoroutine("BringInFullTracksButton");
        var tracks = SpotifyManager.Instance.getCurrentPlaylist().trackList;

        //Determine previous index
        int last = SpotifyManager.Instance.getCurrentPlaylistPosition() - 1;
        if (last < 0)
        {
            last = tracks.Count - 1;
        }

        //determine next index
        int next = SpotifyManager.Instance.getCurrentPlaylistPosition() + 1;
        if (next >= tracks.Count)
        {
            next = 0;
        }

        //Determine the previous texture
        leftMaterial.SetTexture("_MainTex", tracks[last].albumArt);

        //Determine the next texture
        rightMaterial.SetTexture("_MainTex", tracks[next].albumArt);


        yield return new WaitForSeconds(2.0f);

        should_wait = false;

        //GOOGLE ANALYTICS
        if (googleAnalytics != null)
        {
            googleAnalytics.LogEvent(new EventHitBuilder()
                .SetEventCategory("Interface Events")
                .SetEventAction("Twist to Shuffle Play Last"));
        }
    }

    public void ToggleColliders(bool active)
    {
        // Passing true includes colliders on inactive children, so they are switched too.
        Collider[] collid = GetComponentsInChildren<Collider>(true);

        foreach (Collider c in collid)
        {
            c.enabled = active;
        }
    }
}
