/*
 * Test UI that subscribes to the manager's events in Start, lists every playlist name in a
 * dropdown and routes button actions to the manager. After a successful activation it shows the
 * current track's art, artist, album, playlist and title, and Update then shows the playback
 * position each frame. When a track finishes it skips forward and refreshes the labels.
 */
using UnityEngine;
using UnityEngine.UI;

public class SpotifyTest : MonoBehaviour {
	public RawImage albumArtDisplay;
	public Text artist;
	public Text album;
	public Text position;
	public Text playlist;
	public Text songTitle;

	public AudioSource currentSource;
	public Dropdown playlistDropdown;
	public bool playlistActivated;

	// Use this for initialization
	private void Start () {
		SpotifyManager.Instance.activationCB += ActivateCBTest;
		SpotifyManager.Instance.deactivationCB += DeactivateCBTest;
		SpotifyManager.Instance.playCB += PlayCBTest;
		SpotifyManager.Instance.playOverCB += PlayOverCBTest;
		populateDropDownWithPlaylists ();
	}

	public void testPlay() {
		StartCoroutine (SpotifyManager.Instance.playTrack (0));

	}

	public void skipTrack(){
		SpotifyManager.Instance.skipForward ();
		// Labels are read right after the skip, once the new position is set.
		updateMetadata ();
	}

	public void backTrack(){
		SpotifyManager.Instance.skipBackward ();
		updateMetadata ();
	}

	public void pauseTrack(){
		SpotifyManager.Instance.pauseTrack ();
	}
	
	public void stopTrack(){
		SpotifyManager.Instance.stopTrack ();
	}
	
	public void loadSelectedPlaylist() {
		// The options were filled in the order of getAllPlaylistIDs, so the chosen index names the ID.
		int playlistID = PlaylistsDataHolder.instance.getAllPlaylistIDs () [playlistDropdown.value];
		StartCoroutine(SpotifyManager.Instance.activatePlaylist (playlistID));
	}
	
	public void unloadSelectedPlaylist() {
		StartCoroutine (SpotifyManager.Instance.deactivatePlaylist (false));
	}
	
	private void DeactivateCBTest(SpotifyPlaylist playList, bool success) {
		// Clears the flag whether or not deactivation succeeded, which stops the position updates.
		playlistActivated = false;
	}

	private void ActivateCBTest(SpotifyPlaylist playList, bool success) {
			if (success) {
				updateMetadata();
				playlistActivated = true;		
		}
	}

	private void PlayCBTest(bool success) {
		if (success) {
			updateMetadata();
		}
	}

	private void PlayOverCBTest() {
		// Moves on to the next track, wrapping to the first after the last.
		SpotifyManager.Instance.skipForward ();
		updateMetadata ();
	}

	public void updateMetadata() {
		albumArtDisplay.texture = SpotifyManager.Instance.getCurrentTrackAlbumArt();
		artist.text = SpotifyManager.Instance.getCurrentTrackArtist();
		album.text = SpotifyManager.Instance.getCurrentTrackAlbumTitle();
		playlist.text = SpotifyManager.Instance.getCurrentPlaylistName();
		songTitle.text = SpotifyManager.Instance.getCurrentTrackSongTitle();
	}
	
	private void populateDropDownWithPlaylists() {
		playlistDropdown.options.Clear();
		foreach (int entry in PlaylistsDataHolder.instance.getAllPlaylistIDs()) {
			var newOption = new Dropdown.OptionData();
			newOption.text = PlaylistsDataHolder.instance.getPlaylistData(entry).name;
			playlistDropdown.options.Add(newOption);
		} 
		// Shows the first option as the caption; this needs at least one playlist ID.
		playlistDropdown.captionText.text = playlistDropdown.options[0].text;
	}

	// Update is called once per frame
	private void Update () {
		// Only after a successful activation, when a current track exists to read.
		if (playlistActivated) {
			position.text = SpotifyManager.Instance.getCurrentTrackPosition().ToString();
		}
	}
}
