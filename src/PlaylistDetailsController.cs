/*
 * Drives the playlist details screen, which shows the song list, the now-playing texts, the album
 * art and the theme colouring. CreateUISongList builds or reuses one row per track and wires each
 * row's button. HighlightTrack restyles the previous and the new row, moves the shared playIcon
 * and scrolls the list to the row. The skip and detail methods refresh texts, art and highlight
 * from spotifyPlaylist. themeColor is chosen from the playlist's bottle type and is shared by the
 * wave, the top background, the play icon and the highlighted row's text.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class PlaylistDetailsController : MonoBehaviour
{
    public MenuController menuController;
    public SpotifyPlaylist spotifyPlaylist;
    [SerializeField]
    private GameObject songPrefab;
    [SerializeField]
    private int songButtonHeight;
    [SerializeField]
    private RectTransform singleBottleMainParent;
    public RectTransform songAdjustTransform;
    public GameObject detailsPauseButton;
    public GameObject detailsPlayButton;

    public Text playlistText;
    public Text artistText;
    public Text songText;

    public Text spriteFontHolder;
    public Text cokeFontHolder;

    public Image fullTracksEN;
    public Image fullTracksFR;

    [SerializeField]
    private Image artistAlbumArt;
    [SerializeField]
    private RectTransform playIcon;

    [SerializeField]
    private Image waveAnimation;
    [SerializeField]
    private Image topViewBG;
    public Sprite[] sprites;
    [SerializeField]
    private float fps = 30f;
    /// <summary>
    /// Row index restyled as selected by the last HighlightTrack call; it starts at 0, so the first
    /// highlight resets row 0 even if it was never selected.
    /// </summary>
    private int previousIndex;

    /// <summary>
    /// Pool of instantiated song rows; it may hold more rows than the current playlist has tracks.
    /// </summary>
    public List<RectTransform> listOfSongs = new List<RectTransform>();
    /// <summary>
    /// Scroll offset saved by ResetSongAdjustTransformPosition and restored by
    /// SetSongAdjustTransformPrevPosition.
    /// </summary>
    private Vector3 prevSongAdjustTransPosition = Vector3.zero;
    public GoogleAnalyticsV4 googleAnalytics;
    /// <summary>
    /// Defaults to the red theme until a playlist's bottle type selects green or red.
    /// </summary>
    Color32 themeColor = new Color32(228, 30, 43, 255);

    void Start()
    {
        // Applies the default theme before any playlist has been laid out.
        waveAnimation.gameObject.GetComponent<CanvasRenderer>().SetColor(themeColor);
        topViewBG.gameObject.GetComponent<CanvasRenderer>().SetColor(themeColor);
        playIcon.gameObject.GetComponent<CanvasRenderer>().SetColor(themeColor);
    }

    public void ResetDetailsPosition()
    {
        singleBottleMainParent.anchoredPosition = Vector3.zero;
    }

    public void ResetSongAdjustTransformPosition()
    {
        // A running scroll tween is stopped first, or it would keep moving the list after the
        // reset.
        LeanTween.cancel(songAdjustTransform.gameObject);
        // Saves the current offset so SetSongAdjustTransformPrevPosition can put the list back
        // where it was.
        prevSongAdjustTransPosition = songAdjustTransform.anchoredPosition;
        songAdjustTransform.anchoredPosition = Vector3.zero;
    }

    public void SetSongAdjustTransformPrevPosition()
    {
        LeanTween.cancel(songAdjustTransform.gameObject);
        songAdjustTransform.anchoredPosition = prevSongAdjustTransPosition;
    }

    public void TogglePlayPauseButton()
    {
        // The pause button shows only while the current playlist is playing and not paused; any
        // other state shows play.
        if (SpotifyManager.Instance.getCurrentPlaylist().isPlaying == true && SpotifyManager.Instance.getCurrentPlaylist().isPaused == false)
            SetPauseButtonActive();
        else
            SetPlayButtonActive();
    }

    public void SetPauseButtonActive()
    {
        detailsPlayButton.SetActive(false);
        detailsPauseButton.SetActive(true);
    }

    public void SetPlayButtonActive()
    {
        detailsPauseButton.SetActive(false);
        detailsPlayButton.SetActive(true);
    }

    public void WaveAnimation()
    {
        // Stopping by name first restarts the sequence from frame 0 instead of running a second
        // copy.
        StopCoroutine("PlayWaveAnimation");
        StartCoroutine("PlayWaveAnimation");
    }

    /// <summary>
    /// Steps through sprites at fps frames per second, whatever the render rate. At 60 rendered
    /// frames per second, delay grows by about 0.5 each frame, so each sprite stays about two
    /// frames and the run lasts sprites.Length / 30 seconds. The last sprite shown stays on screen
    /// when the loop ends.
    /// </summary>
    IEnumerator PlayWaveAnimation()
    {
        int index = 0;
        float delay = 0f;
        while (index < sprites.Length)
        {
            waveAnimation.sprite = sprites[index];
            // The colour is set again each frame so a theme change during playback shows at once.
            waveAnimation.gameObject.GetComponent<CanvasRenderer>().SetColor(themeColor);
            delay += Time.deltaTime * fps;
            index = (int)delay;
            yield return null;
        }
    }

    public void CreateUISongList()
    {
        // Started by name so the coroutine can be stopped by name.
        StartCoroutine("CreateSongLayoutBasedOnPlaylist");
    }

    public IEnumerator CreateSongLayoutBasedOnPlaylist()
    {
        // Falls back to a scene object named "SpotifyPlaylist" when no playlist was assigned.
        if (spotifyPlaylist == null)
        {
            GameObject gObject = GameObject.Find("SpotifyPlaylist");
            if (gObject != null)
                spotifyPlaylist = gObject.GetComponent<SpotifyPlaylist>();
        }

        // Song rows are only ever added, never removed; rows past a shorter playlist are hidden.
        if (spotifyPlaylist.trackList.Count > listOfSongs.Count)
        {
            // For example, 12 existing rows and 15 tracks add 3 rows; 15 rows and 8 tracks add
            // none and hide rows 8 to 14 below.
            int songsToAdd = spotifyPlaylist.trackList.Count - listOfSongs.Count;
            for (int i = 0; i < songsToAdd; i++)  // adjust songs length
            {
                GameObject songObject = Instantiate(songPrefab);
                songObject.transform.SetParent(songAdjustTransform.gameObject.transform); 
                // Row height in these offsets is 225 units below the top edge; the rows are placed
                // later by UpdateSongListInfo.
                songObject.GetComponent<RectTransform>().offsetMax = new Vector2(0f, 0f);
                songObject.GetComponent<RectTransform>().offsetMin = new Vector2(0f, -225f);
                songObject.transform.localScale = new Vector3(1f, 1f, 1f);
                listOfSongs.Add(songObject.GetComponent<RectTransform>());

            }
        }
        for (int i = spotifyPlaylist.trackList.Count; i < listOfSongs.Count; i++)
            listOfSongs[i].gameObject.SetActive(false);
        // Keeps the shared play icon drawn above the newly added rows.
        playIcon.SetAsLastSibling(); 
        // The content height is track count times songButtonHeight, e.g. 15 tracks at 200 give
        // 3000, which HighlightTrack uses to decide whether to scroll.
        songAdjustTransform.sizeDelta = new Vector2(songAdjustTransform.sizeDelta.x, spotifyPlaylist.trackList.Count * songButtonHeight);
        UpdateSongListInfo();
        int equalizerID = spotifyPlaylist.getPlayListID();
        PlaylistsDataHolder.PlaylistData data = PlaylistsDataHolder.instance.getPlaylistData(equalizerID);

        // The bottle type picks the green theme for eBottleType.sprite and red otherwise.
        if (data.bottleType(equalizerID) == PlaylistsDataHolder.eBottleType.sprite)
            themeColor = new Color32(23, 160, 83, 255);
        else
            themeColor = new Color32(228, 30, 43, 255);

        waveAnimation.gameObject.GetComponent<CanvasRenderer>().SetColor(themeColor);
        topViewBG.gameObject.GetComponent<CanvasRenderer>().SetColor(themeColor);
        playIcon.gameObject.GetComponent<CanvasRenderer>().SetColor(themeColor);
        yield return null;
    }

    /// <summary>
    /// Expects listOfSongs to hold at least trackList.Count rows, which
    /// CreateSongLayoutBasedOnPlaylist ensures before calling it.
    /// </summary>
    private void UpdateSongListInfo()   // set all song names based on playlist songslist
    {
        // Stops any scroll tween so it does not fight the new layout.
        LeanTween.cancel(songAdjustTransform.gameObject); 
        for (int i = 0; i < spotifyPlaylist.trackList.Count; i++)
        {
            // A per-iteration copy: the closures below would otherwise all share the loop variable
            // and see its final value.
            int _index = i;
            listOfSongs[i].gameObject.SetActive(true);
            // Rows stack downward, row i at y = -songButtonHeight * i.
            listOfSongs[i].anchoredPosition = new Vector2(0f, -songButtonHeight * i);
            Button tempButton = listOfSongs[i].GetComponent<Button>();
            // Rows are reused, so the previous layout's listeners go first.
            tempButton.onClick.RemoveAllListeners();
            // Listeners run in order: start the track, update texts, show pause, load art, restart
            // the wave, then highlight the row.
            tempButton.onClick.AddListener(delegate { spotifyPlaylist.playTrack(_index); }); 
            tempButton.onClick.AddListener(delegate { SetTrackText(_index); });
            tempButton.onClick.AddListener(delegate { SetPauseButtonActive(); });
            tempButton.onClick.AddListener(delegate { SetCurrentTrackAlbumArt(); });
            tempButton.onClick.AddListener(delegate { WaveAnimation(); });
            tempButton.onClick.AddListener(delegate { HighlightSpecificTrack(_index); });

            // Row layout assumed here and in HighlightTrack: child 0 is the row's play icon, child
            // 1 holds the title and artist texts.
            listOfSongs[i].GetChild(1).GetChild(0).GetComponent<Text>().text = spotifyPlaylist.trackList[i].songTitle.ToUpper();
            listOfSongs[i].GetChild(1).GetChild(1).GetComponent<Text>().text = spotifyPlaylist.trackList[i].artistName.ToUpper();
        }
    }

    public void HighlightCurrentTrack()
    {
        // Matches by title only, so with duplicate titles the first matching row is highlighted.
        int index = spotifyPlaylist.trackList.FindIndex(i => i.songTitle == spotifyPlaylist.getCurrentTrack().songTitle);
        HighlightTrack(index);
    }
    public void HighlightSpecificTrack(int index)
    {
        HighlightTrack(index);

    }

    private void HighlightTrack(int index)
    {
        // The previously selected row is reset first, so only one row looks selected at a time.
        Transform pPlayIcon = listOfSongs[previousIndex].GetChild(0);
        Transform pSongParent = listOfSongs[previousIndex].GetChild(1);
        Transform pSongNameText = pSongParent.GetChild(0);
        // The title (child 0) is recoloured and scrolled, the artist (child 1) recoloured.
        Transform pArtistNameText = pSongParent.GetChild(1);
        LeanTween.cancel(pPlayIcon.gameObject);
        LeanTween.cancel(pSongParent.gameObject);
        // Cancelling the title's tweens also ends the repeating scroll started by scrollText,
        // because its next step is only queued on completion.
        LeanTween.cancel(pSongNameText.gameObject);
        pPlayIcon.GetComponent<Image>().color = Color.white;
        pPlayIcon.transform.gameObject.SetActive(false);
        // Slides the old row's texts back to the rest position.
        LeanTween.move(pSongParent.GetComponent<RectTransform>(), new Vector2(-49f, -2f), 0.25f).setEase(LeanTweenType.easeOutQuart);
        pSongNameText.GetComponent<Text>().color = Color.black;
        pArtistNameText.GetComponent<Text>().color = Color.black;
        // Puts a scrolled title back at x = 0.
        pSongNameText.GetComponent<RectTransform>().localPosition = new Vector2(0f, pSongNameText.GetComponent<RectTransform>().localPosition.y);

        Transform currentPlayIcon = listOfSongs[index].GetChild(0);
        Transform currentSongParent = listOfSongs[index].GetChild(1);
        Transform currentSongNameText = currentSongParent.GetChild(0);
        Transform currentArtistNameText = currentSongParent.GetChild(1);
        LeanTween.cancel(currentPlayIcon.gameObject);
        LeanTween.cancel(currentSongParent.gameObject);
        // The shared play icon's tweens are cancelled before it is repositioned so the new slide
        // and fade start cleanly.
        LeanTween.cancel(playIcon.gameObject);
        currentPlayIcon.transform.gameObject.SetActive(true);
        LeanTween.move(currentSongParent.GetComponent<RectTransform>(), new Vector2(50f, 0f), 0.25f).setEase(LeanTweenType.easeOutQuart);
        currentSongNameText.GetComponent<Text>().color = themeColor;
        currentArtistNameText.GetComponent<Text>().color = themeColor;
        // The icon starts 50 units left of its rest x and slides in after 0.05 s while fading from
        // 0 to 1. Its y is the row's y minus half a row (integer division) plus 10, e.g. row 3
        // with height 200: -600 - 100 + 10 = -690.
        playIcon.anchoredPosition = new Vector2(-450f, listOfSongs[index].anchoredPosition.y - songButtonHeight / 2 + 10);
        LeanTween.alpha(playIcon, 0f, 0f);
        LeanTween.move(playIcon, new Vector2(-400f, listOfSongs[index].anchoredPosition.y - songButtonHeight / 2 + 10), 0.25f).setEase(LeanTweenType.easeOutQuart).setDelay(0.05f);
        LeanTween.alpha(playIcon, 1f, 0.25f).setEase(LeanTweenType.easeOutQuart);
        // Only titles wider than the text area (with a 50 unit margin) scroll. Example: width 600,
        // preferred width 700 gives diff = (600 - 750) - 850 = -1000, so the title slides 1000
        // units left.
        if (currentSongNameText.GetComponent<Text>().preferredWidth + 50 > currentSongParent.GetComponent<RectTransform>().sizeDelta.x)
        {
            float diff = (currentSongParent.GetComponent<RectTransform>().sizeDelta.x - (currentSongNameText.GetComponent<Text>().preferredWidth + 50)) - 850f;
            RectTransform rectTrans = currentSongNameText.GetComponent<RectTransform>();
            scrollText(rectTrans, diff);
        }
        previousIndex = index;

        // adjust parent based on target song
        float viewableHeight = Mathf.Abs(songAdjustTransform.transform.parent.GetComponent<RectTransform>().sizeDelta.y) - listOfSongs[index].sizeDelta.y / 2;
        if (songAdjustTransform.sizeDelta.y > viewableHeight)
        {
            // Scrolls to put the row at the top, clamped so the list never moves past its end.
            // Example: content 3000, viewable 1000, row at -2800 gives min(2800, 2000) = 2000.
            Vector2 targetPos = new Vector2(songAdjustTransform.anchoredPosition.x, Mathf.Min(listOfSongs[index].localPosition.y * -1f, songAdjustTransform.sizeDelta.y - viewableHeight));
            LeanTween.cancel(songAdjustTransform.gameObject);
            LeanTween.move(songAdjustTransform, targetPos, 0.25f).setEase(LeanTweenType.easeOutQuart);
        }

    }

    /// <summary>
    /// Moves the title from x = 0 to diff at 60 units per second after a 1.5 s pause, then repeats
    /// from the start until its tweens are cancelled. diff = -1000 takes about 16.7 s per pass.
    /// </summary>
    private void scrollText(RectTransform target, float diff)
    {
        float scrollSpeed = 60f;
        target.localPosition = new Vector2(0f, target.localPosition.y);
        LeanTween.move(target, new Vector2(diff, target.localPosition.y), Mathf.Abs(diff / scrollSpeed)).setEase(LeanTweenType.linear).setDelay(1.5f).setOnComplete(delegate ()
        {
            scrollText(target, diff);
        });
    }

    public void SetCurrentTrackText()
    {
        SpotifyTrack currentTrack = spotifyPlaylist.getCurrentTrack();
        // The French path changes only the text and keeps the current font; the other path also
        // picks the font by bottle type.
        if (CLVuforiaManager.Instance.frenchEnabled || CLVuforiaManager.Instance.overrideScanLanguage == Language.French)
            playlistText.text = menuController.scanSBCont.CheckToModifyFrenchCherryVanilla(spotifyPlaylist.getPlayListName());
        else
        {
            playlistText.text = spotifyPlaylist.getPlayListName();

            if (PlaylistsDataHolder.instance.getPlaylistData(spotifyPlaylist.getPlayListID()).bottleType(spotifyPlaylist.getPlayListID()) == PlaylistsDataHolder.eBottleType.sprite)
                playlistText.font = spriteFontHolder.gameObject.GetComponent<Text>().font;
            else
                playlistText.font = cokeFontHolder.gameObject.GetComponent<Text>().font;
        }

        songText.text = currentTrack.songTitle.ToUpper();
    }

    /// <summary>
    /// Same as SetCurrentTrackText, but reads the track at index, so a clicked row shows its title
    /// before the playlist's current track changes.
    /// </summary>
    public void SetTrackText(int index)
    {
        SpotifyTrack currentTrack = spotifyPlaylist.getTrack(index);
        if (CLVuforiaManager.Instance.frenchEnabled || CLVuforiaManager.Instance.overrideScanLanguage == Language.French)
            playlistText.text = menuController.scanSBCont.CheckToModifyFrenchCherryVanilla(spotifyPlaylist.getPlayListName());
        else
        {
            playlistText.text = spotifyPlaylist.getPlayListName();

            if (PlaylistsDataHolder.instance.getPlaylistData(spotifyPlaylist.getPlayListID()).bottleType(spotifyPlaylist.getPlayListID()) == PlaylistsDataHolder.eBottleType.sprite)
                playlistText.font = spriteFontHolder.gameObject.GetComponent<Text>().font;
            else
                playlistText.font = cokeFontHolder.gameObject.GetComponent<Text>().font;
        }

        songText.text = currentTrack.songTitle.ToUpper();
    }

    public void SetCurrentTrackAlbumArt()
    {
        Texture2D artistTrackAlbumArt = SpotifyManager.Instance.getCurrentTrackAlbumArt();
        // Art not loaded yet leaves the old sprite.
        if (artistTrackAlbumArt != null)
        {
            // Wraps the whole texture in a sprite with a centred pivot; a new sprite is created on
            // each call.
            Sprite artistTrackAlbumArtSprite = Sprite.Create(artistTrackAlbumArt, new Rect(0f, 0f, artistTrackAlbumArt.width, artistTrackAlbumArt.height), new Vector2(.5f, .5f));
            artistAlbumArt.sprite = artistTrackAlbumArtSprite;
        }
    }

    /// <summary>
    /// SkipForward and SkipBackward both refresh from the playlist's current track, so the skip
    /// itself must already have happened.
    /// </summary>
    public void SkipForward()
    {
        SetCurrentTrackText();
        SetCurrentTrackAlbumArt();
        HighlightCurrentTrack();
        // Restarts the sequence, so two copies never overlap.
        WaveAnimation();
    }

    public void SkipBackward()
    {
        SetCurrentTrackText();
        SetCurrentTrackAlbumArt();
        HighlightCurrentTrack();
        WaveAnimation();
    }

    public void SetTrackDetails()
    {
        int equalizerID = spotifyPlaylist.getPlayListID();

        // Same colour choice as the layout coroutine, repeated here so this method also works on
        // its own.
        if (PlaylistsDataHolder.instance.getPlaylistData(equalizerID).bottleType(equalizerID) == PlaylistsDataHolder.eBottleType.sprite)
            themeColor = new Color32(23, 160, 83, 255);
        else
            themeColor = new Color32(228, 30, 43, 255);

        waveAnimation.gameObject.GetComponent<CanvasRenderer>().SetColor(themeColor);
        topViewBG.gameObject.GetComponent<CanvasRenderer>().SetColor(themeColor);
        playIcon.gameObject.GetComponent<CanvasRenderer>().SetColor(themeColor);

        // Sprite bottles are green, the others red.
        string greenBottleEN = "listenon_english_green";
        string redBottleEN = "listenon_english_red";
        string greenBottleFR = "listenon_french_green";
        string redBottleFR = "listenon_french_red";

        // Both language badges are loaded; which one is visible is decided elsewhere.
        if (PlaylistsDataHolder.instance.getPlaylistData(spotifyPlaylist.getPlayListID()).bottleType(spotifyPlaylist.getPlayListID()) == PlaylistsDataHolder.eBottleType.sprite)
        {
            fullTracksEN.sprite = Resources.Load<Sprite>(greenBottleEN);
            fullTracksFR.sprite = Resources.Load<Sprite>(greenBottleFR);
        }
        else
        {
            fullTracksEN.sprite = Resources.Load<Sprite>(redBottleEN);
            fullTracksFR.sprite = Resources.Load<Sprite>(redBottleFR);
        }


        // Runs after the colour is set so the highlighted row uses the new theme.
        SetCurrentTrackText();
        SetCurrentTrackAlbumArt();
        HighlightCurrentTrack();
    }

    /// <summary>
    /// Polls once per frame, first until a playlist object is found, then until it reports all its
    /// data retrieved, and only then loads the art.
    /// </summary>
    public IEnumerator WaitToSetSetCurrentTrackAlbumArt()
    {
        while (spotifyPlaylist == null)  // playlist might not be set yet
        {
            GameObject gObject = GameObject.Find("SpotifyPlaylist");
            if (gObject != null)
                spotifyPlaylist = gObject.GetComponent<SpotifyPlaylist>();
            yield return null;
        }
        while (spotifyPlaylist.allRetrieved == false)
        {
            yield return null;
        }
        SetCurrentTrackAlbumArt();
    }

    public void OpenSpotifyLink(string callingPage)
    {
        // Uses the assigned playlist and falls back to the manager's current playlist when none is
        // assigned.
        string url = string.Empty;
        if (spotifyPlaylist != null)
            url = spotifyPlaylist.getPlayListURL();
        else
        {
            SpotifyPlaylist currentSpotifyPlaylist = SpotifyManager.Instance.getCurrentPlaylist();
            url = currentSpotifyPlaylist.getPlayListURL();
        }

        // The field is refreshed from the singleton on each call; the Google Analytics event is
        // skipped when no instance exists.
        googleAnalytics = GoogleAnalyticsV4.getInstance();
        if (googleAnalytics != null)
            googleAnalytics.LogEvent(new EventHitBuilder().SetEventCategory("Spotify Button Pressed").SetEventAction("From page: " + callingPage));

        // The click is logged to Firebase Analytics with the calling page, and a tracking request
        // is sent before the link is opened.
        Firebase.Analytics.FirebaseAnalytics.LogEvent("Spotify_Button", 
            new Firebase.Analytics.Parameter("Page", callingPage));
        
        MediaMathController.getInstance().sendMediaMathRequest(
            MediaMathController.getInstance().createMediaMathRequest("YOUR_MEDIAMATH_PIXEL_ID"));

        Application.OpenURL(url);
    }
}
