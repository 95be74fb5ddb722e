/*
 * Sends Google Analytics interface events when main-menu buttons are pressed. Start caches the
 * GoogleAnalyticsV4 instance once, and each public handler builds an event in the "Interface
 * Events" category and logs it. A handler does nothing if no instance was found at Start.
 */
using UnityEngine;

public class MainMenuAnalytics : MonoBehaviour {
	private GoogleAnalyticsV4 googleAnalytics;

	// Use this for initialization
	void Start () {
		googleAnalytics = GoogleAnalyticsV4.getInstance();
	}
	
	// Update is called once per frame
	void Update () 
	{

	}


	public void MainMenuScanClicked(){

		if (googleAnalytics != null) {
			googleAnalytics.LogEvent(new EventHitBuilder ()
				.SetEventCategory ("Interface Events")
				.SetEventAction ("Main Menu To Scan"));	
		}
	

	}

	public void MainMenuPlaylistsClicked(){

		if (googleAnalytics != null) {
			googleAnalytics.LogEvent (new EventHitBuilder ()
				.SetEventCategory ("Interface Events")
				.SetEventAction ("Main Menu To Playlist"));	
		}

	}

	public void ScanSelector(string selection){

		if (googleAnalytics != null) {
			// The caller's string is appended as is, so a selection of "X" is logged with the
			// action "Selected X".
			googleAnalytics.LogEvent(new EventHitBuilder ()	
				.SetEventCategory ("Interface Events")
				.SetEventAction ("Selected " + selection));
		}

	}

}
