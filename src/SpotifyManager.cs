/*
 * Keeps one shared manager that builds and tears down a playlist object per ID, forwards playback
 * commands to whichever playlist is current, and raises events for activation, deactivation and
 * track play. Start fills a map with an empty entry for each playlist ID from the data holder, and
 * activatePlaylist relies on that map: it adds a child object that downloads its tracks, stores it
 * under the ID and marks it current. Deactivation reports listening time, stops the track,
 * destroys the object and its art textures, and sets the current ID back to -1. Unlocked playlist
 * IDs persist as an int array in PlayerPrefs, and each newly unlocked one is logged to analytics.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;
using System.Linq;

public class SpotifyManager : MonoBehaviour
{
	/// <summary>
	/// Raised with the playlist and true once all its tracks are retrieved, and with false when the
	/// page download fails or the ID cannot be activated (then the playlist may be null).
	/// </summary>
	public delegate void PLActivationCB (SpotifyPlaylist playList, bool success);

	public event PLActivationCB activationCB;

	public delegate void PLDeactivationCB(SpotifyPlaylist playList, bool success);

	public event PLDeactivationCB deactivationCB;

	/// <summary>
	/// Raised through trackPlayCB and trackPlayOverCB, which only forward to subscribers.
	/// </summary>
	public delegate void TRPlayCB(bool success);

	public event TRPlayCB playCB;

	public delegate void TRPlayOverCB();

	public event TRPlayOverCB playOverCB;

	/// <summary>
	/// One entry per ID listed by the data holder; an entry's playlistObject is null until that
	/// playlist is activated and again after it is deactivated.
	/// </summary>
	private Dictionary<int, PlaylistMap> playlistMap;
	/// <summary>
	/// -1 while no playlist is current; the getters check ContainsKey on this ID before reading the
	/// map.
	/// </summary>
	private int currentPlaylistID = -1;
	public ArtSize albumArtSize = ArtSize.MEDIUM;
	public bool doNotDestroy;
	/// <summary>
	/// Number of download attempts SpotifyPlaylist makes for a playlist page; at 0 no request is
	/// made and activation reports failure.
	/// </summary>
	public int httpAttemptMaximum = 2;
	/// <summary>
	/// Set at the end of Start; until then activation and deactivation only report failure.
	/// </summary>
	private bool mapBuilt;
	public bool playlistActive;

	/// <summary>
	/// Seconds the skip controls stay locked after a skip; at 60 frames per second, 0.25 is about
	/// 15 frames.
	/// </summary>
	private float lockControlsTime = 0.25f;
	public const string PLAYLISTKEY = "playlists";
	/// <summary>
	/// Marker key; once present, the one-time wipe in Awake is skipped on later launches.
	/// </summary>
	private const string HASUPGRADEDKEY = "hasUpgradedTo2017";
	
	public MenuController menuCont;

	/// <summary>
	/// Fill amounts are set each frame by the playing playlist to the ratio of track position to
	/// duration.
	/// </summary>
	public List<Image> trackProgessBars;

	public GoogleAnalyticsV4 googleAnalytics;

	/// <summary>
	/// Accumulated listening time in ticks of 100 ns; playlistStartTime holds the tick at which the
	/// current stretch began.
	/// </summary>
	private long playlistTotalTime;
	private long playlistStartTime = -1;
	private bool playlistTimeOn = false;

	private bool lockControls = false;
	private float lockControlsCount = 0.0f;
	
	private static SpotifyManager instance = null;
	
	public static SpotifyManager Instance {
		get { return instance; }
	}
	
	private void Awake()
	{
		// A second instance destroys its own GameObject and stops here, so the static reference
		// keeps the live manager.
		if (instance != null && instance != this) {
			Destroy(this.gameObject);
			return;
		}
		instance = this;

		// This is here to upgrade playlist modifcations to 2017, playlists will be wiped, and all unlocked playlists will be brand new.
		// This is functinoally redundant, but if devs have changed their playlist URLs in 2016 the PlaylistsDataHolder.instance.getPlaylistData(playlistID)
		// will refuse to return playlists that do not have their old URL. By adding this in there is no way that the upgrade back to 2017 fails 
		// with crappy data.
		if(!PlayerPrefs.HasKey(HASUPGRADEDKEY)){
			// Only the unlocked-ID list is removed; the marker is written right after so this runs
			// once per install.
			PlayerPrefs.DeleteKey(PLAYLISTKEY);
			PlayerPrefs.SetString(HASUPGRADEDKEY, "TRUE");
		}

		if (doNotDestroy) {
			// Passing the component keeps its whole GameObject alive across scene loads.
			DontDestroyOnLoad(this);
		}
	}
	
	private void Start()
	{
		// Entries start empty; activatePlaylist fills them, and getSpotifyPlaylist indexes the map
		// directly.
		playlistMap = new Dictionary<int, PlaylistMap>();
		List<int> allPlaylistsIDs = PlaylistsDataHolder.instance.getAllPlaylistIDs();
		foreach (int playlistID in allPlaylistsIDs) {
			playlistMap.Add(playlistID, new PlaylistMap());
		}
		
		mapBuilt = true;
	}

	public SpotifyPlaylist getSpotifyPlaylist(int playListID) {
		// The ID must be one from the data holder; an unknown ID throws KeyNotFoundException, and
		// an ID not yet activated gives null.
		return playlistMap [playListID].playlistObject;
	}
	/// <summary>
	/// These helpers raise the events only when a handler is attached, since an event with no
	/// subscribers is null.
	/// </summary>
	public void activatePlaylistCB(SpotifyPlaylist playList, bool success) {
		if (activationCB != null) {
			activationCB (playList, success);	
		}
	}
	public void deactivatePlaylistCB(SpotifyPlaylist playList, bool success) {
		if (deactivationCB != null) {
			deactivationCB (playList, success);
		}
	}
	public void trackPlayCB(bool success) {
		if (playCB != null) {
			playCB (success);
		}
	}
	public void trackPlayOverCB() {
		if (playOverCB != null) {
			playOverCB ();
		}
	}

	
	/// <summary>
	/// On pause the elapsed stretch is added; on resume only the start tick is reset, so background
	/// time is not counted. Example: 30 s of play, pause adds 30 s, ten minutes in the background,
	/// resume restarts the stretch and those minutes are left out.
	/// </summary>
	public void OnApplicationPause(bool pauseStatus) {
		if (playlistTimeOn) {
			if (pauseStatus == true) {
				playlistTotalTime += System.DateTime.Now.Ticks - playlistStartTime;
			}
			playlistStartTime = System.DateTime.Now.Ticks;
		}
	}

	/// <summary>
	/// Reports the listening total once more before the app exits.
	/// </summary>
	public void OnApplicationQuit() {
		if (playlistTimeOn) {
			updatePlaylistTimeOn (false);
		}
	}

	public void updatePlaylistTimeOn(bool isOn) {
		// Reads the current playlist's name for the event labels, so this must run before the
		// playlist is destroyed. While none is current yet (still loading), nothing is reported.
		if (playlistTimeOn && getCurrentPlaylist() != null) {
			// The value is sent in whole seconds: 905,000,000 ticks is 90.5 s, which the long cast
			// truncates to 90.
			playlistTotalTime += System.DateTime.Now.Ticks - playlistStartTime;
			GoogleAnalyticsV4 googleAnalytics = GoogleAnalyticsV4.getInstance();
			if(googleAnalytics != null){
				googleAnalytics.LogEvent((new EventHitBuilder()).SetEventCategory("Time Spent on Playlist")
				                                                                  .SetEventAction("Playlist = " + getCurrentPlaylistName()).SetEventValue((long)System.TimeSpan.FromTicks(playlistTotalTime).TotalSeconds));
			}

			/// Firebase logging for playlist duration
			Firebase.Analytics.Parameter[] FirebaseParameters = {
				new Firebase.Analytics.Parameter("Playlist_Name", getCurrentPlaylistName()),
				new Firebase.Analytics.Parameter(Firebase.Analytics.FirebaseAnalytics.ParameterValue, (long)System.TimeSpan.FromTicks(playlistTotalTime).TotalSeconds)
			};
			Firebase.Analytics.FirebaseAnalytics.LogEvent("Time_Spent_on_Playlist", FirebaseParameters); 
			/// End Firebase logging

		}
		// Resets in every case, so the next stretch starts now from zero; isOn decides whether the
		// next call reports anything.
		playlistStartTime = System.DateTime.Now.Ticks;
		playlistTotalTime = 0;
		playlistTimeOn = isOn;
	}

	/// <summary>
	/// Only one playlist object exists at a time: an active one is deactivated, by coroutine name
	/// with forced set to true, before the new one is built.
	/// </summary>
	public IEnumerator activatePlaylist(int playlistID) {
		
		if (playlistActive) {
			yield return StartCoroutine("deactivatePlaylist",true);
		}
		// Timing starts before loading finishes; while no playlist is current,
		// updatePlaylistTimeOn reports nothing.
		updatePlaylistTimeOn (true);
		
		if (mapBuilt) {
			GameObject playlistObject = new GameObject();
			playlistObject.name = "SpotifyPlaylist";
			playlistObject.AddComponent<SpotifyPlaylist>();
			playlistObject.transform.parent = this.gameObject.transform;
			PlaylistsDataHolder.PlaylistData playListData = PlaylistsDataHolder.instance.getPlaylistData(playlistID);
			// A negative ID from the data holder means the ID is not usable; nothing is stored,
			// the new GameObject is destroyed and the failure is reported.
			if( playListData.playListID >= 0)
			{
				// Waits for the page download and track object creation; track loading completes
				// later and is signalled by the playlist's Update through activatePlaylistCB.
				yield return StartCoroutine(playlistObject.GetComponent<SpotifyPlaylist>().activatePlaylistAsync(playlistID));
				playlistMap[playlistID].playlistObject = playlistObject.GetComponent<SpotifyPlaylist>();
				currentPlaylistID = playlistID;
				playlistActive = true;
			}
			else
			{
				Destroy(playlistObject);
				activatePlaylistCB(null,false);
			}
		}
		else {
			// Reached when Start has not yet built the map.
			activatePlaylistCB(null,false);	
		}

	}

	/// <summary>
	/// forced lets the teardown run even when playlistActive is false.
	/// </summary>
	public IEnumerator deactivatePlaylist(bool forced) {
		if (mapBuilt) {
			if (playlistActive || forced) {
				// Reports the listening time under this playlist's name while it can still be read.
				updatePlaylistTimeOn (false);
				stopTrack ();

				SpotifyPlaylist playListToRemove = null;
				// With no current playlist nothing is destroyed, and the event is still raised
				// with null and true.
				if (playlistMap.ContainsKey(currentPlaylistID))
				{
					playListToRemove = playlistMap [currentPlaylistID].playlistObject;
					for (int i = 0; i < playListToRemove.trackList.Count; i++) {	
						// The album art textures are not children of the track objects, so they
						// are destroyed separately here.
						DestroyImmediate(playListToRemove.trackList[i].albumArt);
					}
					foreach (Transform child in playListToRemove.transform) {
						Destroy(child.gameObject);
					}
					Destroy (playListToRemove.gameObject);
					playlistMap[currentPlaylistID].playlistObject = null;
				}
				
				currentPlaylistID = -1;
				playlistActive = false;
				// Destroy takes effect at the end of the frame, so handlers can still read the
				// removed playlist.
				deactivatePlaylistCB(playListToRemove,true);
				yield break;
			}
		}
		// Reached only when the map is not built, or no playlist is active and forced is false.
		Resources.UnloadUnusedAssets();
		deactivatePlaylistCB(null,false);	
	}

	public void CheckToActivateFullTracks(){
		// In the SingleBottle state the scan controller plays its button animation; otherwise it
		// is set straight to its finished state.
		if (menuCont.GetCurrentState () == MenuController.MenuStates.SingleBottle) {
			menuCont.scanSBCont.StartCoroutine ("BringInFullTracksButton");
		} else {
			menuCont.scanSBCont.SetAsIfAnimationsFinished ();
		}
	}

	public void UpdateInfoToCurrentTrack(){
		menuCont.playlistDetailsCont.SetTrackDetails ();
		menuCont.scanSBCont.SetCurrentTrackText ();
	}

	/// <summary>
	/// Returns null when no playlist is current or the current entry has been cleared.
	/// </summary>
	public SpotifyPlaylist getCurrentPlaylist() {
		if (playlistMap.ContainsKey(currentPlaylistID))
		{
			return playlistMap[currentPlaylistID].playlistObject;
		}
		return null;
	}

	public SpotifyTrack getCurrentTrack() {
		if (playlistMap.ContainsKey(currentPlaylistID))
		{
			return playlistMap[currentPlaylistID].playlistObject.getCurrentTrack();
		}
		return null;
	}

	/// <summary>
	/// The getters from here to the playback methods use the current playlist without a null check,
	/// so they need an active playlist and a position inside its track list.
	/// </summary>
	public string getCurrentPlaylistName() {
		return getCurrentPlaylist().getPlayListName();
	}

	public int getCurrentPlaylistLength() {
		return getCurrentPlaylist().playlistLength;
	}

	public int getCurrentPlaylistPosition() {
		return getCurrentPlaylist().currentPosition;
	}

	public string getTrackSongTitle(int position) {
		return getCurrentPlaylist().getTrack(position).songTitle;
	}
	
	public string getTrackArtist(int position) {
		return getCurrentPlaylist().getTrack(position).artistName;
	}
	
	public string getTrackAlbumTitle(int position) {
		return getCurrentPlaylist().getTrack(position).albumTitle;
	}
	
	public Texture2D getTrackAlbumArt(int position) {
		return getCurrentPlaylist().getTrack(position).albumArt;
	}
	
	public int getTrackLengthMS(int position) {
		return getCurrentPlaylist().getTrack(position).songDurationMS;
	}
	
	public string getTrackPreviewURL(int position) {
		return getCurrentPlaylist().getTrack(position).previewURL;
	}
	
	public float getTrackPosition(int position) {
		return getCurrentPlaylist().getTrack(position).getPosition();
	}

	public string getCurrentTrackSongTitle() {	
		return getCurrentPlaylist().getCurrentTrack().songTitle;
	}
	
	public string getCurrentTrackArtist() {	
		return getCurrentPlaylist().getCurrentTrack().artistName;
	}
	
	public string getCurrentTrackAlbumTitle() {	
		return getCurrentPlaylist().getCurrentTrack().albumTitle;
	}

	/// <summary>
	/// Unlike its neighbours, this getter returns null when no playlist is current.
	/// </summary>
	public Texture2D getCurrentTrackAlbumArt() {	
		if (playlistMap.ContainsKey(currentPlaylistID))
		{
			return playlistMap[currentPlaylistID].playlistObject.getCurrentTrack().albumArt;
		}
		return null;
	}
	
	public int getCurrentTrackLengthMS() {	
		return getCurrentPlaylist().getCurrentTrack().songDurationMS;
	}
	
	public string getCurrentTrackPreviewURL() {	
		return getCurrentPlaylist().getCurrentTrack().previewURL;
	}
	
	public float getCurrentTrackPosition(){
		return getCurrentPlaylist().getCurrentTrack().getPosition();
	}

	public IEnumerator playTrack(int position) {
		if (getCurrentPlaylist() != null) {
			getCurrentPlaylist().playTrack(position);
		}
		// Yields one frame after the play call so it can be run with StartCoroutine.
		yield return null;
	}

	public IEnumerator playCurrentTrack() {
		if (getCurrentPlaylist() != null) {
			getCurrentPlaylist().playCurrentTrack();
		}
		yield return null;
	}

	public void stopTrack() {
		if (getCurrentPlaylist() != null) {
			getCurrentPlaylist().stopTrack();
		}
	}

	/// <summary>
	/// A playlist that is not paused (for example stopped) restarts the current track from the
	/// beginning; a paused one resumes.
	/// </summary>
	public void unpauseTrack(){
		SpotifyPlaylist cPlaylist = getCurrentPlaylist ();
		if (cPlaylist != null) {
			if(!cPlaylist.isPaused){
				cPlaylist.playCurrentTrack();
			}else{
				cPlaylist.unpauseTrack ();		
			}
		}
	}
	
	public void pauseTrack() {
		if (getCurrentPlaylist() != null) {
			getCurrentPlaylist().pauseTrack();
		}
	}

	/// <summary>
	/// Taps within lockControlsTime of a skip are ignored; Update clears the lock.
	/// </summary>
	public void skipForward() {
		if (!lockControls && getCurrentPlaylist() != null) {
			getCurrentPlaylist().stopTrack ();
			getCurrentPlaylist().skipForward();
			lockControls = true;
		}
	}

	public void skipBackward() {
		if (!lockControls && getCurrentPlaylist() != null) {
			getCurrentPlaylist().stopTrack ();
			getCurrentPlaylist().skipBackward();
			lockControls = true;
		}
	}

	/// <summary>
	/// Returns an empty list when nothing has been unlocked yet.
	/// </summary>
	public List<int> getUnlockedPlaylists() {
		if (PlayerPrefs.HasKey (PLAYLISTKEY)) {
			int[] playlistPref = PlayerPrefsX.GetIntArray (PLAYLISTKEY);
			return playlistPref.ToList ();
		}
		return new List<int>();
	}

	/// <summary>
	/// Appends only IDs not already stored, so a repeated unlock changes nothing and logs nothing.
	/// When the key is absent this is the first scan ever, which adds a first-scan event on top of
	/// the scan event.
	/// </summary>
	public void setPlaylistUnlocked(int playlistID) {
		bool addPlaylist = false;
		bool isTotallyFirstScan = false;

		if (PlayerPrefs.HasKey (PLAYLISTKEY)) {
			int[] playlistPref = PlayerPrefsX.GetIntArray (PLAYLISTKEY);
			List<int> newPlaylist = playlistPref.ToList ();
			if (!newPlaylist.Contains (playlistID)) {
				newPlaylist.Add(playlistID);
				playlistPref = newPlaylist.ToArray ();
				PlayerPrefsX.SetIntArray(PLAYLISTKEY, playlistPref);
				addPlaylist = true;
			}
		} else {
			int[] newPlaylist = new int[1] { playlistID };
			PlayerPrefsX.SetIntArray(PLAYLISTKEY, newPlaylist);
			isTotallyFirstScan = true;
			addPlaylist = true;
		}

		if (addPlaylist) {
			googleAnalytics = GoogleAnalyticsV4.getInstance();
			PlaylistsDataHolder.PlaylistData data = PlaylistsDataHolder.instance.getPlaylistData(playlistID);
			string playlistName = data.name;
			PlaylistsDataHolder.eBottleType bottleType = data.bottleType(playlistID);
			string bottleName = PlaylistsDataHolder.instance.convertBottleTypeToActualName(bottleType);

			if(isTotallyFirstScan){
				if(googleAnalytics != null){
					googleAnalytics.LogEvent((new EventHitBuilder()).SetEventCategory("First Bottle Scanned")
					                                                                  .SetEventAction("BottleType = " + bottleName)
					                                                                  .SetEventLabel("Playlist = " + playlistName + " " + playlistID));
				}

				/// Firebase logging for the first scan with the app
				Firebase.Analytics.Parameter[] FirebaseParameters = {
					new Firebase.Analytics.Parameter("Playlist_Name", playlistName),
					new Firebase.Analytics.Parameter("Bottletype", bottleName)
				};
				Firebase.Analytics.FirebaseAnalytics.LogEvent("First_Scan", FirebaseParameters); 
				/// End Firebase logging

			}
			if(googleAnalytics != null){
				googleAnalytics.LogEvent((new EventHitBuilder()).SetEventCategory("Bottle Scanned")
				                                                                  .SetEventAction("BottleType = " + bottleName)
				                                                                  .SetEventLabel("Playlist = " + playlistName + " " + playlistID));
			} 

			/// Firebase logging for the scanning
			Firebase.Analytics.Parameter[] scanParameters = {
				new Firebase.Analytics.Parameter("Playlist_Name", playlistName),
				new Firebase.Analytics.Parameter("Bottletype", bottleName)
			};
			Firebase.Analytics.FirebaseAnalytics.LogEvent("Scan", scanParameters); 
			/// End Firebase logging

			MediaMathController mMController = MediaMathController.getInstance();
			// Sent once per newly unlocked playlist, with the URL-escaped playlist name appended
			// to the built request.
			mMController.sendMediaMathRequest(mMController.createMediaMathRequest( "1154493" ) + "v4=" + WWW.EscapeURL(playlistName));
		}
		
	}

	/// <summary>
	/// Counts frame time while locked and clears the lock once lockControlsTime is reached.
	/// </summary>
	private void Update () {
		if (lockControls) {
			lockControlsCount += Time.deltaTime;
			if (lockControlsCount >= lockControlsTime) {
				lockControls = false;
				lockControlsCount = 0;
			}
		}
		
	}
}
