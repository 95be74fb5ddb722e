/*
 * Fetches one track's metadata, album art and audio preview over HTTP, then plays that preview and
 * moves the shared SpotifyManager on when the preview ends. activateTrack must run first: it
 * starts the metadata download, which fills previewURL, and it creates the AudioSource that every
 * playback method uses. Play downloads the preview on its first call, and on later calls replays
 * the clip that was already loaded. Update watches the playback time from frame to frame to notice
 * when the clip finishes. Each download retries up to the manager's httpAttemptMaximum.
 */
using UnityEngine;
using System.Collections;
using System;
using SimpleJSON;
using Firebase.Analytics;

public class SpotifyTrack : MonoBehaviour
{
    const string trackRootURL = "https://track-api.example/prod/";

    //track meta info
    public Texture2D albumArt;
    public string trackID;
    public string albumID;
    public string albumTitle;
    public string songTitle;
    public string artistName;
    public int songDurationMS;
    public int playPositionMS;

    public AudioSource previewSource;
    public bool hasPreview;
    public string previewURL;

    /// <summary>
    /// Becomes true only after a preview download succeeds. After that, Play skips the download and
    /// replays the loaded clip.
    /// </summary>
    bool isPreviewSetup;
    Coroutine previewSetupCoroutine;
    
    //switch to full Youtube track when finished with play preview
    bool triggerPlayedThrough;

    //cached duration for youtube stations.
    float songDuration;

    SpotifyPlaylist parentList;

    /// <summary>
    /// A value of -1 means no frame has been sampled since Play or Stop. Playback time is never
    /// negative, so the check in Update cannot fire on the first frame.
    /// </summary>
    float lastPosition = -1;

	public IEnumerator activateTrack (string id)
	{
        trackID = id;

		// The metadata loads in the background, so previewURL and the titles stay empty until that
		// coroutine finishes.
		StartCoroutine (retrieveTrackMetaData (id));

		gameObject.AddComponent<AudioSource>();

        previewSource = GetComponent<AudioSource>();

        yield return null;
    }
    void Update()
    {
        // A drop in playback time means the clip ended and time reset. For example, it reads 29.98
        // on one frame and 0 on the next, so 29.98 > 0 with the flag set makes the manager advance
        // once.
        if (lastPosition > getPosition() && triggerPlayedThrough)
        {
            if(SpotifyManager.Instance.getCurrentPlaylistPosition() == 0)
                SpotifyManager.Instance.CheckToActivateFullTracks();
            SpotifyManager.Instance.trackPlayOverCB();
            SpotifyManager.Instance.skipForward();
            SpotifyManager.Instance.UpdateInfoToCurrentTrack();
            triggerPlayedThrough = false;
        }
        lastPosition = getPosition();
    }

    public void Play()
    {
        // Stop clears the flag and position sample first. This way a time reset caused by
        // restarting is not read as the end of the track.
        Stop();

        triggerPlayedThrough = true;
        lastPosition = -1;



        if (!isPreviewSetup)
        {
            previewSetupCoroutine = StartCoroutine(setupPreviewStreamAndPlay(previewURL));
        }
        else
        {
            previewSource.Play();
            SpotifyManager.Instance.trackPlayCB(true);

        }

        //Google Analytics
        var tracker = GoogleAnalyticsV4.getInstance();
        if (tracker != null)
            tracker.LogEvent(new EventHitBuilder()
                        .SetEventCategory("Playlist Played")
                        .SetEventAction("Playlist = " + SpotifyManager.Instance.getCurrentPlaylist().getPlayListName() + " " + SpotifyManager.Instance.getCurrentPlaylist().getPlayListID())
                        .SetEventLabel("Track = " + songTitle)
            );

        //Firebase Analytics
        Parameter[] SongPlayed =
        {
            new Parameter("Playlist_Name", SpotifyManager.Instance.getCurrentPlaylist().getPlayListName()),
            new Parameter("Song_Name", songTitle)
        };
        FirebaseAnalytics.LogEvent("Song_Played", SongPlayed);
    }

    public float getPosition()
    {
        return previewSource.time;
    }

    public float getTrackDuration()
    {
        return songDuration;
    }

    public void UnPause()
    {
        previewSource.UnPause();
    }

    public void Pause()
    {
        previewSource.Pause();
    }

    public void Stop()
    {
        triggerPlayedThrough = false;
        lastPosition = -1;
        previewSource.Stop();
    }

    public IEnumerator retrieveTrackMetaData(string id)
    {
        WWW www = null;

        // Each try waits for the request. Any error or empty body disposes it and retries after
        // 0.1 seconds, and www stays null only if every try fails.
        for (int i = 0; i < SpotifyManager.Instance.httpAttemptMaximum; i++)
        {
            www = new WWW(trackRootURL + id);

            yield return www;

            while (!www.isDone)
            {
                yield return new WaitForSeconds(2f);
            }

            if (string.IsNullOrEmpty(www.error) && www.text.Length > 0)
            {
                break;
            }
            else
            {
                www.Dispose();
                www = null;

                yield return new WaitForSeconds(0.1f);
                continue;
            }
        }

        // If every try failed, the fields keep their previous values and no preview or art is
        // fetched.
        if (www == null)
            yield break;

        JSONNode parsedData = JSONNode.Parse(www.text);
        www.Dispose();
        www = null;

        // ToString returns the JSON value with its quotes, so they are stripped. hasPreview is set
        // only when the result is an absolute URL and is never set back to false here.
        string temp = parsedData["preview_url"].ToString().Replace("\"", string.Empty);
        if (Uri.IsWellFormedUriString(temp, UriKind.Absolute))
        {
            hasPreview = true;
        }

        //can be expanded to include 0, 1, or 2 images depending on Spotify Guidlines
        JSONNode tempAlbumJSON = parsedData["album"]["images"][(int)SpotifyManager.Instance.albumArtSize];
        if (tempAlbumJSON != null && tempAlbumJSON != string.Empty)
        {
            StartCoroutine(generateAlbumTexture(tempAlbumJSON["url"].ToString().Replace("\"", string.Empty), tempAlbumJSON["height"].AsInt, tempAlbumJSON["width"].AsInt));
        }

        //allocate results
        previewURL = parsedData["preview_url"].ToString().Replace("\"", string.Empty);
        songTitle = parsedData["name"].ToString().Replace("\"", string.Empty);
        artistName = parsedData["artists"][0]["name"].ToString().Replace("\"", string.Empty);
        albumTitle = parsedData["album"]["name"].ToString().Replace("\"", string.Empty);
        albumID = parsedData["album"]["id"].ToString().Replace("\"", string.Empty);
       
        songDurationMS = parsedData["duration_ms"].AsInt;
    }

    public void stopSetupPreviewStreamAndPlay()
    {
        if (previewSetupCoroutine != null)
            StopCoroutine(previewSetupCoroutine);
    }

    public bool isPreviewReady()
    {
        return isPreviewSetup;
    }

    IEnumerator setupPreviewStreamAndPlay(string url)
    {
        WWW www = null;
        bool httpFailure = true;

        //attempt to retrieve
        for (int i = 0; i < SpotifyManager.Instance.httpAttemptMaximum; i++)
        {
            www = new WWW(url);

            yield return www;

            while (!www.isDone)
            {
                yield return new WaitForSeconds(0.1f);
            }

            if (string.IsNullOrEmpty(www.error) && www.text.Length > 0)
            {
                httpFailure = false;
                break;
            }
            else
            {
                www.Dispose();
                www = null;

                yield return new WaitForSeconds(0.1f);
                continue;
            }
        }

        // A failure reports false to the manager and leaves isPreviewSetup false, so the next Play
        // tries the download again.
        if (httpFailure)
        {
            SpotifyManager.Instance.trackPlayCB(false);
            yield break;
        }

        if ((Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android))
        {
            // The clip is decoded as streamed MPEG, and songDuration is cached from its length.
            previewSource.clip = www.GetAudioClip(false, true, AudioType.MPEG);
            songDuration = previewSource.clip.length;
        }

        if (!httpFailure)
        {
            www.Dispose();
            www = null;

            isPreviewSetup = true;

            previewSource.Play();
            SpotifyManager.Instance.trackPlayCB(true);
        }

        yield return null;
    }

    IEnumerator generateAlbumTexture(string url, int height, int width)
    {
        WWW www = null;
        bool httpFailure = true;

        //attempt to retrieve
        for (int i = 0; i < SpotifyManager.Instance.httpAttemptMaximum; i++)
        {
            www = new WWW(url);

            yield return www;

            while (!www.isDone)
            {
                yield return new WaitForSeconds(0.1f);
            }

            if (string.IsNullOrEmpty(www.error) && www.text.Length > 0)
            {
                httpFailure = false;
                break;
            }
            else
            {
                www.Dispose();
                www = null;

                // Failed art downloads wait 0.5 seconds between tries. A complete failure leaves
                // albumArt unchanged and does not count toward the playlist's retrieved total.
                yield return new WaitForSeconds(0.5f);
                continue;
            }
        }

        if (httpFailure)
        {
            yield break;
        }

        albumArt = www.texture;
        // Each successful texture adds one to the current playlist's retrieved count.
        SpotifyManager.Instance.getCurrentPlaylist().incrementRetrieved();

        www.Dispose();
        www = null;

        yield return null;
    }
}
