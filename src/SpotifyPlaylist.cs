/*
 * Downloads one playlist page, collects the distinct track IDs linked in it, and creates a child
 * track object per ID that loads itself. The manager starts this through activatePlaylistAsync;
 * tracksRetrieved changes through incrementRetrieved and decrementRetrieved, and once it equals
 * playlistLength, Update reports success once through the manager. While playing, Update also
 * fills the manager's progress bars. Playback calls keep currentPosition, isPlaying and isPaused
 * in step, and skips wrap around at both ends of the list.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Text.RegularExpressions;

public class SpotifyPlaylist : MonoBehaviour
{
	public List<SpotifyTrack> trackList;
	public int currentPosition;
	private bool mIsPlaying;
	/// <summary>
	/// -1 until addTracks runs, so the completion check cannot match the starting count of 0; a
	/// page with no track links sets it to 0 and success is reported next frame with an empty list.
	/// </summary>
	public int playlistLength = -1;
	private List<string> trackIDs;

	public bool isPlaying {
		get
		{
			return mIsPlaying;
		}
	}
	public bool allRetrieved;
	public int tracksRetrieved;
	private int pRetrieved;

	private int playListID;
	/// <summary>
	/// Guards the skip methods so a skip started inside another skip is ignored.
	/// </summary>
	private bool mutex = false;
	public bool isPaused = false;
	/// <summary>
	/// Set when skipping while paused, so unpause plays the new track from the start instead of
	/// resuming the old one.
	/// </summary>
	private bool trackChanged = false;

	// Use this for initialization
	private void Start()
	{
		trackIDs = new List<string>();
	}
	
	public int getPlayListID() {
		return playListID;
	}

	public string getPlayListName() {
		return PlaylistsDataHolder.instance.getPlaylistData(playListID).name;
	}

	public string getPlayListURL() {
		return PlaylistsDataHolder.instance.getPlaylistData(playListID).urlAddress;
	}


	public void incrementRetrieved()
	{
		tracksRetrieved++;
	}
	
	public void decrementRetrieved()
	{
		tracksRetrieved--;
	}

	public void activatePlaylist(int playlistID_Input) {
		playListID = playlistID_Input;
		StartCoroutine(parsePlayListTracks());
	}
	
	public IEnumerator activatePlaylistAsync(int playlistID_Input) {
		playListID = playlistID_Input;
		yield return StartCoroutine(parsePlayListTracks());
	}

	// Update is called once per frame
	private void Update()
	{
		if (tracksRetrieved != pRetrieved) {
			pRetrieved = tracksRetrieved;
		}
		// allRetrieved makes this fire once per playlist.
		if (tracksRetrieved == playlistLength && !allRetrieved) {
			playlistLength = trackList.Count;
			allRetrieved = true;
			SpotifyManager.Instance.activatePlaylistCB(this, true);
		}
		if (isPlaying) {
			SpotifyTrack tempTrack = getCurrentTrack();
			// Ratio of position to duration: 15 of 30 fills the bars to 0.5.
			float songPos = tempTrack.getPosition()/tempTrack.getTrackDuration();
			for(int i = 0;i<SpotifyManager.Instance.trackProgessBars.Count;i++){
				SpotifyManager.Instance.trackProgessBars[i].fillAmount = songPos;
			}
		}
	}
	
	public void addTracks(List<string> trackIDs) {
		// Set before any track loads, giving the count that tracksRetrieved must reach.
		playlistLength = trackIDs.Count;

		trackList = new List<SpotifyTrack>();
		for (int x = 0;x<trackIDs.Count;x++) {
			GameObject trackObject = new GameObject();
			trackObject.name = "SpotifyTrack";
			trackObject.AddComponent<SpotifyTrack>();
			trackObject.transform.parent = this.gameObject.transform;
			SpotifyTrack track = trackObject.GetComponent<SpotifyTrack>();
			// Each track loads in a coroutine run by this playlist, so loading proceeds alongside
			// the loop.
			StartCoroutine(track.activateTrack(trackIDs[x]));
			addTrack(track);
		}
	}

	public void addTrack(SpotifyTrack track) {
		trackList.Add(track);
	}

	public SpotifyTrack getCurrentTrack() {
		return trackList[currentPosition];
	}

	public SpotifyTrack getTrack(int position) {
		return trackList[position];
	}
	
	public void setCurrentTrack(int pos) {
		stopTrack ();
		currentPosition = pos;
	}

	public void playTrack(int position) {
		if (isPlaying) {
			stopTrack();
		}
		SpotifyPlaylist cPlaylist = SpotifyManager.Instance.getCurrentPlaylist();
		// Stops whichever playlist the manager holds as current when it is not this one, so only
		// one plays.
		if (cPlaylist != this) {
			cPlaylist.stopTrack();
		}
		mIsPlaying = true;
		isPaused = false;
		trackList [position].Play ();
		currentPosition = position;
	}

	public void playCurrentTrack() {
		playTrack(currentPosition);
	}
	
	public void stopTrack() {
		if (isPlaying) {
			// Stops any pending preview setup before stopping the audio.
			trackList[currentPosition].stopSetupPreviewStreamAndPlay();
			trackList [currentPosition].Stop ();	
		}
		mIsPlaying = false;
	}

	public void Reset() {
		isPaused = true;
		mIsPlaying = false;
	}
	
	public void skipForward() {
		if (!mutex) {
			mutex = true;
			stopTrack ();
			// Wraps: with 5 tracks, forward from index 4 goes to 0.
			if (currentPosition < (trackList.Count - 1)) {
				if(!isPaused){
					playTrack (currentPosition + 1);
				}else{
					// While paused, only the position moves; playback waits for unpause.
					setCurrentTrack (currentPosition + 1);
					trackChanged = true;
				}
			} else {
				if(!isPaused){
					playTrack (0);
				}else{
					setCurrentTrack (0);
					trackChanged = true;
				}
			}
			mutex = false;
		}
	}
	
	public void skipBackward() {
		if (!mutex) {
			mutex = true;
			stopTrack ();
			if (currentPosition > 0) {
				if(!isPaused){
					playTrack (currentPosition - 1);
				}else{
					setCurrentTrack (currentPosition - 1);
					trackChanged = true;
				}
			} else {
				if(!isPaused){
					// Backward from index 0 goes to the last track.
					playTrack (trackList.Count - 1);
				}else{
					setCurrentTrack (trackList.Count - 1);					
					trackChanged = true;
				}
			}
			mutex = false;
		}
	}

	public void unpauseTrack(){
		isPaused = false;
		if (trackChanged){
			playCurrentTrack ();
			trackChanged = false;
		} else {
			// Same track as before the pause, so playback resumes where it stopped.
			trackList [currentPosition].UnPause();			
		}
	}

	public void pauseTrack() {
		isPaused = true;
		trackList[currentPosition].Pause ();
	}

	
	// Parse the Spotify playlist page to find all of the tracks, and add them by ID to the playlist
	private IEnumerator parsePlayListTracks() {
		bool httpFailure = true;

		WWW www = null;
		// With httpAttemptMaximum at 2, up to two requests are made 0.1 s apart; an error or empty
		// text counts as a failed attempt.
		for (int i = 0; i<SpotifyManager.Instance.httpAttemptMaximum; i++) {
			www = new WWW (PlaylistsDataHolder.instance.getPlaylistData (playListID).urlAddress);
			yield return www;
			while(www.isDone == false)
			{
				yield return new WaitForSeconds(0.1f);
			}
			if (string.IsNullOrEmpty (www.error) && www.text.Length != 0) {
				httpFailure = false;
				break;
			}
			www.Dispose();
			www = null;
			yield return new WaitForSeconds (0.1f);
		}
		if (!httpFailure) {
			// Captures the word characters after each track link; duplicates are dropped, keeping
			// first-seen order.
			MatchCollection matches = Regex.Matches (www.text, @"open.spotify.com/track/\s*(\w+)");
			trackIDs.Clear ();
			foreach (Match trackinmatch in matches) {
				if (trackinmatch.Groups.Count > 1) {
					if (!trackIDs.Contains(trackinmatch.Groups [1].Value)) {
						trackIDs.Add(trackinmatch.Groups [1].Value);
					}
				}
			}
			addTracks (trackIDs);
		} else {
			// The failure goes to the manager, and no tracks are created.
			SpotifyManager.Instance.activatePlaylistCB(this, false);
			yield break;
		}
		www.Dispose ();
		www = null;
	}

}
