/*
 * Runs the app's screen state machine. Each MenuStates value indexes a screen in menuScreens, and
 * a transition either wipes horizontally behind a stack of background layers or slides the
 * playlist details screen vertically. Start measures the canvas, snaps the side menu and popup
 * notice to their hidden positions, and subscribes to bottle detection, Spotify playlist
 * activation and swipe events. Every committed state change goes through updateCurrentState, which
 * sends the time spent on the old screen to Firebase and logs the new screen. updateVuforia tells
 * the AR manager when the target or single-bottle screen is entered or left.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Runtime.InteropServices;

public class MenuController:MonoBehaviour
{
    /// <summary>
    /// Bound to a native symbol linked into the player itself ("__Internal"). The playlist is
    /// passed as a char array.
    /// </summary>
    [DllImport("__Internal")] private static extern void CheckToOpenAppPlaylist(char[] playlist);

    /// <summary>
    /// The values are cast to int and used as indexes into menuScreens, so this order must match
    /// the order of menuScreens in the inspector.
    /// </summary>
    public enum MenuStates
    {
        LandingPage,
        PlaylistCatergories,
        PlaylistDetails,
        TargetScreen,
        Instructions,
        WatchThis,
        SingleBottle
    }

    public PlaylistDetailsController    playlistDetailsCont;
    public PlaylistCategoryController   playlistCategoryCont;
    public CanvasGroup                  playlistCategoryGroup;
    public ScanAndSingleBottleController scanSBCont;
    /// <summary>
    /// Icons that slide in one after another on open, with each delay growing with the icon's
    /// index.
    /// </summary>
    public RectTransform[]              sideMenuIcons;
    /// <summary>
    /// onSwipe uses whether this overlay is active as the side menu's open flag. The overlay is
    /// switched off only when the closing slide completes.
    /// </summary>
    public RectTransform                sideMenuOverlay;

    /// <summary>
    /// On the LandingPage, swipes are handled only while this object is active.
    /// </summary>
    [SerializeField]
    GameObject                          landingPageSideOutMenu;
    [SerializeField]
    Text                                singleBottleText;
    [SerializeField]
    Text                                playlistText;
    /// <summary>
    /// Indexed by (int)MenuStates, one screen per state.
    /// </summary>
    public GameObject[]                 menuScreens;
    /// <summary>
    /// Layers that sweep across the canvas during a wipe. Each one starts a little later than the
    /// one before it.
    /// </summary>
    [SerializeField]
    GameObject[]                        layerBackgrounds = new GameObject[3];

    [SerializeField]
    GameObject                          popupNotice;
    [SerializeField]
    GameObject                          sideMenu;
    /// <summary>
    /// Changed only through updateCurrentState, and only once a transition has been committed.
    /// </summary>
    [SerializeField]
    MenuStates                          currentState;
    /// <summary>
    /// Set to the state being left just before each commit. The back navigation uses it as its
    /// target.
    /// </summary>
    [SerializeField]
    MenuStates                          previousState;
    /// <summary>
    /// Placed between the incoming screen and the outgoing screen in drawing order during a wipe.
    /// </summary>
    [SerializeField]
    GameObject                          layerBackgroundsParent;
    float                               transitionInPosX;
    float                               transitionOutPosX;
    float                               transitionOutPosY;
    /// <summary>
    /// Time of the last wipe that was accepted, used to throttle wipes to one per 0.75 s.
    /// </summary>
    float                               lastAnimationTimestamp;
    /// <summary>
    /// While true, swipes are ignored and the 8-second auto-hide is allowed to run.
    /// </summary>
    bool                                isPopUpNoticeActive;
    /// <summary>
    /// Ticks at the start of the current screen-time interval. It is first set when the component
    /// is constructed.
    /// </summary>
    long                                screenStartTime    = System.DateTime.Now.Ticks;
    /// <summary>
    /// Time banked across application pauses, added into the next screen-time report.
    /// </summary>
    long                                screenTotalTime;

    /// <summary>
    /// Use for initialization
    /// </summary>
    void Start()
    {
        // The canvas size fixes the off-screen positions. For a 1080x1920 canvas,
        // transitionOutPosX is 1280 and transitionOutPosY is -1920, while the side menu always
        // hides at x = -825.
        RectTransform canvas        = GetComponent<RectTransform>();
        Vector2 canvasSize          = new Vector2(canvas.rect.width, canvas.rect.height);

        transitionInPosX            = -825;
        transitionOutPosX           = canvasSize.x + 200;
        transitionOutPosY           = -canvasSize.y;

        // A fresh bool[2] is {false, false}, which means hide without animation, so both panels
        // start off-screen.
        StartCoroutine("TransitionSideMenu", new bool[2]);
        StartCoroutine("TransitionPopupNotice", new bool[2]);
        CLVuforiaManager.Instance.onPlaylistDetected += OnBottleIdentified;
        SpotifyManager.Instance.activationCB += OnPlaylistActivate;
        GetComponent<MiniGestureRecognizer>().onSwipe += onSwipe;
    }

    public void ShareNative()
    {
        string message;
        // French is chosen when French is enabled or the scan language is overridden to French.
        // The same test picks the link below.
        if (CLVuforiaManager.Instance.frenchEnabled || CLVuforiaManager.Instance.overrideScanLanguage == Language.French)
        {
            message = "Des listes d’écoute de Spotifyᴹᴰ sont imprimées sur les bouteilles #ecouteunebouteille. Télécharge l’appli pour les déverrouiller. ecoutecampagne.example";
        }
        else
        {
            message = "The new #PlayABottle bottles come with Spotify® playlists. Get the app to unlock, play, and save them to your Spotify® account. playcampaign.example";
        }

		// Needs a NativeShare component on this same GameObject.
		NativeShare nativeShare = GetComponent<NativeShare> ();
		nativeShare.Share(
            message,
            screenshotPath: null,
            link: CLVuforiaManager.Instance.frenchEnabled || CLVuforiaManager.Instance.overrideScanLanguage == Language.French ? "ecoutecampagne.example" : "playcampaign.example",
            subject: message
        );

    }

 
    /// <summary>
    /// Android only. Opens url if the Spotify package has a launch intent, and otherwise opens its
    /// store page.
    /// </summary>
    public void CheckSpotifyAndroid(string url)
    {
        bool needsInstall = false;
        string spotifyAppName = "com.spotify.music";
        AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
        AndroidJavaObject packageManager = currentActivity.Call<AndroidJavaObject>("getPackageManager");
        AndroidJavaObject launchIntent = null;

        // getLaunchIntentForPackage returns null for a package that is not installed. A thrown JNI
        // error is treated the same way.
        try
        {
            launchIntent = packageManager.Call<AndroidJavaObject>("getLaunchIntentForPackage", new object[] { spotifyAppName });
        }
        catch (System.Exception e)
        {
            needsInstall = true;
        }

        if (launchIntent == null)
        {
            needsInstall = true;
        }

        if (needsInstall)
        {
            Application.OpenURL("https://play.google.com/store/apps/details?id=com.spotify.music&hl=en");
        }
        else
        {
            Application.OpenURL(url);
        }

        // Releases the Java references held by the wrappers. launchIntent is disposed only when
        // one was obtained.
        unityPlayer.Dispose();
        currentActivity.Dispose();
        packageManager.Dispose();
        if (launchIntent != null)
        {
            launchIntent.Dispose();
        }
    }

    /// <summary>
    /// Handler for CLVuforiaManager.onPlaylistDetected. It prepares the details screen for the
    /// detected bottle's playlist.
    /// </summary>
    void OnBottleIdentified(int equalizerID)
    {
        var data = PlaylistsDataHolder.instance.getPlaylistData(equalizerID);
        // A negative playListID means there is no playlist, so the title is left blank.
        string listName = data.playListID >= 0 ?
            data.name : string.Empty;

        playlistDetailsCont.ResetDetailsPosition();
        playlistDetailsCont.SetPlayButtonActive();
        // Started on playlistDetailsCont, so StopAllCoroutines on this controller does not stop
        // it.
        playlistDetailsCont.StartCoroutine("WaitToSetSetCurrentTrackAlbumArt");
        playlistText.text       = listName;

        PlayAudio(false);

        // Only the two landmark cup bottle types show the popup notice.
        PlaylistsDataHolder.eBottleType bottleType = data.bottleType(equalizerID);
        if (bottleType ==
                PlaylistsDataHolder.eBottleType.landmarkCup ||
                    bottleType == PlaylistsDataHolder.eBottleType.landmarkCupDiet)
        {
            ActivatePopUpNotice(true);
        }
    }
    /// <summary>
    /// Spotify activation callback. A successful activation rebuilds the song list, and on the
    /// TargetScreen it also moves to the SingleBottle screen.
    /// </summary>
    void OnPlaylistActivate(SpotifyPlaylist playList, bool success)
    {
        if (success)
            playlistDetailsCont.CreateUISongList();
        if (success && currentState == MenuStates.TargetScreen)
        {
            TransitionPlaylistVertical(false);
        }
    }

    public void PlayAudio(bool paused)
    {
    }

    public MenuStates GetCurrentState()
    {
        return currentState;
    }

    /// <summary>
    /// Unity passes true on pause and false on resume. Time is banked only on pause, and the start
    /// is stamped again on both calls, so paused time is never counted.
    /// </summary>
    public void OnApplicationPause(bool pauseStatus)
    {
        if (pauseStatus)
        {
          screenTotalTime += System.DateTime.Now.Ticks - screenStartTime;
        }
        screenStartTime = System.DateTime.Now.Ticks;
    }

    public void OnApplicationQuit(){
        // Sends the time spent on the current screen before the app closes.
        updateScreenTime(currentState.ToString());
     }

    public void updateCurrentState(MenuStates newState)
    {
        // Stopping playlist time happens only when leaving the SingleBottle/PlaylistDetails pair.
        // Moving between those two keeps it running.
        if (currentState == MenuStates.SingleBottle || currentState == MenuStates.PlaylistDetails)
        {
            if (newState != MenuStates.SingleBottle && newState != MenuStates.PlaylistDetails)
            {
                SpotifyManager.Instance.updatePlaylistTimeOn(false);
            }
        }
        // Screen time is sent only on a real change. A call with the same state just logs the
        // screen again.
        if (currentState != newState)
        {
            updateScreenTime(currentState.ToString());
        }

        currentState = newState;

		string currentScreen = currentState.ToString();
		// SingleBottle is reported as "AR Screen". Other states are reported by their enum name,
		// for example "TargetScreen".
		if(currentState == MenuStates.SingleBottle){
			currentScreen = "AR Screen";
		}
		if (GoogleAnalyticsV4.getInstance () != null) {
			GoogleAnalyticsV4.getInstance().LogScreen (currentScreen);
		}

         // The same string is used for both the Firebase screen name and the screen class.
         Firebase.Analytics.FirebaseAnalytics.SetCurrentScreen (currentScreen, currentScreen);
    }

    /// <summary>
    /// Adds the time since the last stamp to any time banked over pauses, sends it in whole
    /// seconds, then restarts both counters. For example, 30 s banked plus 12.7 s since resuming
    /// gives a value of 42, because the cast truncates.
    /// </summary>
    private void updateScreenTime(String previousScreen){
        
            screenTotalTime += System.DateTime.Now.Ticks - screenStartTime;

            Firebase.Analytics.Parameter[] screenParameters = {
            new Firebase.Analytics.Parameter("Screen_Name",previousScreen),
            new Firebase.Analytics.Parameter(Firebase.Analytics.FirebaseAnalytics.ParameterValue,
             (long) TimeSpan.FromTicks(screenTotalTime).TotalSeconds)
            };

            Firebase.Analytics.FirebaseAnalytics.LogEvent("Current_Screen",screenParameters);

            screenStartTime = System.DateTime.Now.Ticks;
            screenTotalTime = 0;
            
    }

    public bool IsSideMenuActive()
    {
        // Reads sideMenu's activity in the hierarchy, not the overlay flag that onSwipe uses.
        return sideMenu.activeInHierarchy;
    }

    /// <summary>
    /// Back navigation, chosen by where the user came from.
    /// </summary>
    public void ChangeToPrevStateAnimatedWipe()
    {
        // Came from SingleBottle but is not on the details screen: the scan menu is reset and the
        // app wipes to the LandingPage.
        if (previousState == MenuStates.SingleBottle && currentState != MenuStates.PlaylistDetails)
        {
            scanSBCont.ResetScanMenuNoMusic();
            ChangeStateAnimatedWipe((int)MenuStates.LandingPage);
        }
        else if (previousState == MenuStates.SingleBottle && currentState == MenuStates.PlaylistDetails)
        {
            // Came from SingleBottle and is on the details screen: the details screen slides down,
            // returning to SingleBottle.
            scanSBCont.SetCurrentTrackText();
            TransitionPlaylistVertical(false);
        }
        else if (previousState == MenuStates.PlaylistDetails)
        {
            // Track details are refreshed before the wipe back to the details screen.
            playlistDetailsCont.SetTrackDetails();
            ChangeStateAnimatedWipe((int)previousState);
        }
        else
        {
            ChangeStateAnimatedWipe((int)previousState);
        }

    }

    /// <summary>
    /// The Change state methods for the menu system.
    /// </summary>
    /// <param name="state">State.</param>
    public void ChangeStateAnimatedWipe(int state)
    {
        // Ignored when already in the target state or within 0.75 s of the last accepted wipe. For
        // example, a second tap 0.5 s after the first does nothing.
        if ((int)currentState != state && Time.time - lastAnimationTimestamp > 0.75f)
        {
            lastAnimationTimestamp = Time.time;
            // Stops every coroutine on this component, including a running wipe and the popup
            // notice's pending auto-hide.
            StopAllCoroutines();
            SetForAnimation(state, (int)currentState);
            StartCoroutine("AnimateLayerEffect", state);
        }
    }

    public void scanToPlayOnClick(string screenName)
    {
        MediaMathController mediaMath = MediaMathController.getInstance();
        // The screen name is appended to the tracking request as the v2 parameter before the wipe
        // to TargetScreen.
        mediaMath.sendMediaMathRequest(mediaMath.createMediaMathRequest("<MEDIAMATH_SCAN_EVENT_ID>") + "v2="+ screenName);
        ChangeStateAnimatedWipe((int)MenuStates.TargetScreen);
    }

    IEnumerator unload()
    {
        // Acts on the first PngSequence found in the scene, if there is one.
        PngSequence png = FindObjectOfType<PngSequence>();

        // We need to unload the PngSequence asset if we're loading something else.
        if (png != null)
        {
            // The flag is set before any sprite is freed, so the component can see that unloading
            // has begun.
            png.unloading = true;

            // Unloads one sprite texture per frame, which spreads the cost over several frames.
            for (int i = 0; i < png.sprites.Length; i++)
            {
                Resources.UnloadAsset(png.sprites[i].texture);
                png.sprites[i] = null;
                yield return null;
            }

            // Collection runs after all textures are released, then the object is destroyed.
            GC.Collect();

            Destroy(png.gameObject);
        }
        yield return null;
    }

    /// <summary>
    /// Sets the necessary values before the animation begins
    /// </summary>
    void SetForAnimation(int newState, int prevState)
    {
        // Later siblings draw on top. The outgoing screen (index 2) covers the layers (1), which
        // cover the incoming screen (0). Each call shifts the other siblings, so the order of
        // these three calls matters.
        menuScreens[newState].transform.SetSiblingIndex(0);
        menuScreens[prevState].transform.SetSiblingIndex(2);
        layerBackgroundsParent.transform.SetSiblingIndex(1);

        menuScreens[newState].GetComponent<RectTransform>().localPosition = Vector3.zero;
        menuScreens[newState].SetActive(true);

        // The layers are switched on and centred here, and AnimateLayerEffect then moves them off
        // to the left.
        for (int i = 0; i < layerBackgrounds.Length; i++)
        {
            layerBackgrounds[i].gameObject.SetActive(true);
            layerBackgrounds[i].GetComponent<RectTransform>().localPosition = Vector3.zero;
        }
    }

    public void ActivateTransitionLayers(bool active)
    {
        // Called with false after a wipe completes, to hide the layers again.
        for (int i = 0; i < layerBackgrounds.Length; i++)
        {
            layerBackgrounds[i].gameObject.SetActive(active);
        }
    }

    public void TransitionPlaylistVertical(bool active)
    {
        // true slides the details screen up over the current screen. false leaves the details
        // screen and commits SingleBottle.
        StartCoroutine("TransitionDetailsVertical", active);
    }

    private IEnumerator TransitionDetailsVertical(bool active)
    {
        if (active)
        {
            // The details screen starts one canvas height below centre before it is shown, and the
            // current screen is hidden straight away.
            RectTransform target = menuScreens[(int)MenuStates.PlaylistDetails].GetComponent<RectTransform>();
            target.localPosition = new Vector3(0, transitionOutPosY);
            menuScreens[(int)MenuStates.PlaylistDetails].SetActive(true);
            menuScreens[(int)currentState].SetActive(false);

            // Yielding the Coroutine waits until the song layout has finished, so the slide shows
            // a complete list.
            yield return playlistDetailsCont.StartCoroutine("CreateSongLayoutBasedOnPlaylist");
                    
            LeanTween.move(target, Vector3.zero, 0.45f).setEase(LeanTweenType.easeInOutExpo).setOnComplete(()=> {
                target.localPosition = Vector3.zero;

                // Once it is in place, the song-adjust position is recorded, and the reverse path
                // restores it.
                playlistDetailsCont.SetSongAdjustTransformPrevPosition();
            });
        }
        else
        {
            // Reverse path. What happens depends on previousState.
            playlistDetailsCont.ResetSongAdjustTransformPosition();
            menuScreens[(int)currentState].GetComponent<RectTransform>().localPosition = Vector3.zero;

            if (previousState != MenuStates.SingleBottle)
            {
                // Came from any screen other than SingleBottle: that screen slides down out of
                // view, and only when it finishes are the active flags swapped.
                RectTransform target = menuScreens[(int)previousState].GetComponent<RectTransform>();

                LeanTween.move(target,
                    new Vector3(0, transitionOutPosY), 0.45f).setEase(LeanTweenType.easeOutExpo).setOnComplete(() =>
                    {
                        menuScreens[(int)currentState].SetActive(true);
                        menuScreens[(int)previousState].SetActive(false);
                    });
            }
            else if (currentState == MenuStates.PlaylistDetails)
            {
                // Came from SingleBottle while on details: the details screen slides down, then
                // SingleBottle is shown.
                menuScreens[(int)currentState].SetActive(true);
                menuScreens[(int)previousState].SetActive(false);
                LeanTween.move(menuScreens[(int)currentState].GetComponent<RectTransform>(),
                    new Vector3(0, transitionOutPosY), 0.45f).setEase(LeanTweenType.easeInOutExpo).setOnComplete(() =>
                    {
                        menuScreens[(int)MenuStates.PlaylistDetails].SetActive(false);
                        menuScreens[(int)MenuStates.SingleBottle].SetActive(true);
                    });
            }
            else
            {
                // Otherwise the two screens are swapped at once, without animation.
                menuScreens[(int)currentState].SetActive(false);
                menuScreens[(int)previousState].SetActive(true);
            }
        }
        // previousState is set before the commit, so updateVuforia receives the screen being left.
        // The state is committed as soon as the tween starts, not when it completes.
        previousState = currentState;
        updateCurrentState(active ? MenuStates.PlaylistDetails : MenuStates.SingleBottle);

        scanSBCont.OnTrackablesUpdated();
        updateVuforia(previousState, currentState);
    }
    public void ActivatePopUpNotice(bool active)
    {
        // An earlier showing's pending auto-hide ends here, so it can't hide a newer notice.
        StopCoroutine("TransitionPopupNotice");
        // The pair is {active, animated}. Calls from outside always animate.
        StartCoroutine("TransitionPopupNotice", new bool[] { active, true });
    }

    private IEnumerator TransitionPopupNotice(bool[] parameters)
    {
        bool active = parameters[0];
        bool animated = parameters[1];

        // Needs a child named "PopupBackground" under popupNotice.
        RectTransform popupNoticeTransform = popupNotice.transform.Find("PopupBackground").GetComponent<RectTransform>();

        if (active)
        {
            isPopUpNoticeActive = true;
            LeanTween.cancel(popupNoticeTransform.gameObject);
            // The shown position is centre and the hidden position is y = 350. The move takes 0.5
            // s, or happens instantly when not animated.
            LeanTween.move(popupNoticeTransform,
                 Vector3.zero, animated ? 0.5f : 0f).setEase(LeanTweenType.easeOutQuart);

            // After 8 s the notice hides itself, but only if nothing cleared the flag in the
            // meantime.
            yield return new WaitForSeconds(8);
            if (isPopUpNoticeActive)
            {
                ActivatePopUpNotice(false);
            }
        }
        else
        {
            LeanTween.cancel(popupNoticeTransform.gameObject);
            LeanTween.move(popupNoticeTransform,
                    new Vector3(0, 350, 0), animated ? 0.5f : 0f).setEase(LeanTweenType.easeOutQuart);
            // The flag clears as soon as hiding starts, so swipes are accepted again before the
            // slide finishes.
            isPopUpNoticeActive = false;
        }
    }

    public void GoToURL(string url)
    {
		Application.OpenURL(url);
    }

    public void OpenContestURL()
    {
        // Uses the same language test as ShareNative. The tracking request is sent before the
        // browser opens.
        var url = "http://www.playcampaign.example/contest/";
        if(CLVuforiaManager.Instance.frenchEnabled || CLVuforiaManager.Instance.overrideScanLanguage == Language.French){
          url = "http://www.ecoutecampagne.example/contest/";
        }
        MediaMathController mediaMath = MediaMathController.getInstance();
        mediaMath.sendMediaMathRequest(mediaMath.createMediaMathRequest("<MEDIAMATH_CONTEST_EVENT_ID>"));

        GoToURL(url);
    }

    public void ActivateSideMenu(bool active)
    {
        // Always animated. The non-animated path is used only from Start.
        StartCoroutine("TransitionSideMenu", new bool[] { active, true });
    }

    /// <summary>
    /// There is no yield, so the whole body runs when called. All timing comes from LeanTween
    /// durations and delays.
    /// </summary>
    private IEnumerator TransitionSideMenu(bool[] parameters)
    {
        bool active = parameters[0];
        bool animated = parameters[1];

        RectTransform menuTransform = sideMenu.transform.Find("MenuBackground").gameObject.GetComponent<RectTransform>();

        // Icon i starts at 0.1 + 0.015·i s, so the fourth icon (i = 3) starts at 0.145 s.
        float menuDelay = 0.015f;
        float animationTime = 0.6f;

        float animationStartDelay = 0.1f;

        float slidingOffset = 200;
        float itemXPosition = 150; // icon position

        if (active)
        {
            // Jumps to the hidden x first, so the slide always starts from off-screen.
            menuTransform.localPosition = new Vector3(transitionInPosX, 0, 0);
            LeanTween.cancel(menuTransform.gameObject);
            LeanTween.move(menuTransform,
                 Vector3.zero, animated ? 0.5f : 0f).setEase(LeanTweenType.easeOutQuart);

            sideMenuOverlay.gameObject.SetActive(true);
            LeanTween.cancel(sideMenuOverlay.gameObject);
            // The overlay fades up to half alpha over 0.5 s.
            LeanTween.alpha(sideMenuOverlay, 0.5f, 0.5f);

            for (int i = 0; i < sideMenuIcons.Length; i++)
            {
                RectTransform item = sideMenuIcons[i];
                Transform itemTextTransform = sideMenuIcons[i].transform.Find("Text");

                RectTransform itemText = null;
                // Only icons with a "Text" child are hidden and faded in. Other icons keep their
                // current alpha.
                if (itemTextTransform != null)
                {
                    itemText = itemTextTransform.gameObject.GetComponent<RectTransform>();
                    itemText.gameObject.SetActive(false);
                    LeanTween.alphaText(itemText, 0, 0);
                    LeanTween.alpha(item, 0, 0);
                }

                // Only icons that are already active are animated. Each one is switched off,
                // placed left of the menu at -(width + 200), and switched back on by setOnStart
                // when its delayed tween begins.
                if (item.gameObject.activeSelf)
                {
                    item.gameObject.SetActive(false);
                    LeanTween.cancel(item.gameObject);
                    item.anchoredPosition = new Vector3(-menuTransform.rect.width - slidingOffset, item.anchoredPosition.y, item.localPosition.z);
                    // Icons with text settle at x = 150, and icons without text settle at x = 0.
                    LeanTween.move(item, new Vector3(itemTextTransform != null ? itemXPosition : 0, item.anchoredPosition.y, item.localPosition.z), animationTime).setOnStart(
                        ()=>{
                            item.gameObject.SetActive(true);
                            if (itemTextTransform != null) {
                                itemText.gameObject.SetActive(true);
                            }
                        }).setEase(LeanTweenType.easeOutBack).setOvershoot(0.3f).setDelay(animationStartDelay + menuDelay * i);

                    if (itemTextTransform != null)
                    {
                        LeanTween.alpha(item, 1, animationTime).setEase(LeanTweenType.easeOutBack).setDelay(animationStartDelay + menuDelay * i);
                        LeanTween.alphaText(itemText, 1, animationTime).setEase(LeanTweenType.easeOutBack).setDelay(animationStartDelay + menuDelay * i);
                    }
                }
            }
        }
        else
        {
            // An opening tween still running on the background is cancelled too, so it can't
            // fight the slide-out.
            LeanTween.cancel(sideMenu.gameObject);
            LeanTween.cancel(menuTransform.gameObject);
            // The overlay is switched off only when the slide-out completes, so onSwipe treats the
            // menu as open until then.
            LeanTween.move(menuTransform,
                new Vector3(transitionInPosX, 0, 0), animated ? 0.5f : 0f).setEase(LeanTweenType.easeOutQuart).setOnComplete(() =>
                {
                    sideMenuOverlay.gameObject.SetActive(false);
                });

            LeanTween.cancel(sideMenuOverlay.gameObject);
            LeanTween.alpha(sideMenuOverlay, 0, 0.5f);

            for (int i = 0; i < sideMenuIcons.Length; i++)
            {
                RectTransform item = sideMenuIcons[i];


                LeanTween.cancel(item.gameObject);
                // Icons slide to x = -50 (150 - 200), using the same stagger as on open.
                LeanTween.move(item, new Vector3(itemXPosition-slidingOffset, item.anchoredPosition.y, item.localPosition.z), animationTime).setEase(LeanTweenType.easeOutBack).setDelay(animationStartDelay + menuDelay * i);

            }
        }
        return null;

    }

    private IEnumerator AnimateLayerEffect(int state)
    {
        // Called with the screen being left, before any movement starts.
        updateVuforia(currentState, (MenuStates)state);

        // Entering the TargetScreen resets the categories, starts the scan animation, and stops
        // every video under the WatchThis screen and the Spotify track.
        if (state == (int)MenuStates.TargetScreen)
        {
            playlistCategoryCont.ResetCategories();

            scanSBCont.Animate();

            MediaPlayerCtrl[] videoList = menuScreens[(int)MenuStates.WatchThis].GetComponentsInChildren<MediaPlayerCtrl>();

            foreach (MediaPlayerCtrl video in videoList)
            {
                video.Stop();
            }

            SpotifyManager.Instance.stopTrack();
        }

        // The category screen takes input only when it is the destination.
        playlistCategoryGroup.blocksRaycasts = (state == (int)MenuStates.PlaylistCatergories);

        Vector3 endPos = new Vector3(transitionOutPosX, 0);
        RectTransform canvas = GetComponent<RectTransform>();
        float animTime = 0.35f;
        float animWaitTime = 0.045f;

        LeanTweenType ease = LeanTweenType.easeInOutQuad;

        RectTransform rectTrans = menuScreens[(int)currentState].GetComponent<RectTransform>();

        // The layers and the incoming screen start one canvas width to the left, at the outgoing
        // screen's y.
        foreach (GameObject obj in layerBackgrounds)
        {
            obj.GetComponent<RectTransform>().localPosition = new Vector3(-canvas.rect.width, rectTrans.localPosition.y);
        }
        menuScreens[state].GetComponent<RectTransform>().localPosition = new Vector3(-canvas.rect.width, rectTrans.localPosition.y);

        yield return new WaitForSeconds(0.01f);

        // The outgoing screen leaves to the right after 0.0225 s.
        LeanTween.move(rectTrans, endPos, animTime).setEase(ease).setDelay(animWaitTime / 2);

        for (int i = 0; i < layerBackgrounds.Length; i++)
        {
            rectTrans = layerBackgrounds[i].GetComponent<RectTransform>();
            if (i < layerBackgrounds.Length - 1)
            {
                // Layer i starts at 0.045·i s, so three layers start at 0, 0.045 and 0.09 s.
                LeanTween.move(rectTrans, endPos, animTime).setEase(ease).setDelay(animWaitTime * i);
            }
            else
            {
                LeanTween.move(rectTrans, endPos, animTime).setEase(ease).setDelay(animWaitTime * i);
            }
        }

        // rectTrans now holds the last layer, whose y was copied from the outgoing screen.
        endPos = new Vector3(0, rectTrans.localPosition.y);
        rectTrans = menuScreens[state].GetComponent<RectTransform>();
        rectTrans.localPosition = new Vector3(-canvas.rect.width, rectTrans.localPosition.y);
        // The incoming screen waits for all the layers. With three layers it starts at 0.0225 +
        // 0.135 = 0.1575 s and moves for 0.315 s.
        LeanTween.move(rectTrans, endPos, animTime * 0.9f).setEase(ease).setDelay((animWaitTime / 2) + (animWaitTime * layerBackgrounds.Length)).setOnComplete(() =>
        {
            // The state is committed only on completion. previousState is set first so that the
            // right screen is hidden.
            previousState = currentState;
            updateCurrentState((MenuStates)state);
            scanSBCont.OnTrackablesUpdated();

            menuScreens[(int)previousState].SetActive(false);
            rectTrans.localPosition = endPos;

            ActivateTransitionLayers(false);
        });
    }

	/// <summary>
	/// parameters[0] is the GameObject and parameters[1] is the end position as a Vector3. The move
	/// is linear over 0.5 s of Time.time.
	/// </summary>
	private IEnumerator LerpToPosition(object[] t_parameters)
	{
		var gObject = (GameObject)t_parameters[0];

		// Set up the target to perform the animation on.
		RectTransform rectTrans = gObject.GetComponent<RectTransform>();
		Vector3 startPos = rectTrans.localPosition;
		Vector3 endPos = (Vector3)t_parameters[1];
		float timeToTakeLerp = 0.5f;

		// Begin the in/out animation.
		float timeLerpStarted = Time.time;
		float timeSinceStarted = 0;
		float percentComplete = timeSinceStarted / timeToTakeLerp;
		// The last step can overshoot 1 and end the loop, and the snap below covers the remaining
		// gap.
		while(percentComplete <= 1) 
		{
			rectTrans.localPosition = Vector3.Lerp(startPos, endPos, percentComplete);
			timeSinceStarted = Time.time - timeLerpStarted;
			percentComplete = timeSinceStarted / timeToTakeLerp;
			yield return null;
		}

		// When the Lerp has finished, set it to the correct position.
		rectTrans.localPosition = endPos;
	}

	private IEnumerator InOutSmoothDamp(object[] t_parameters)
	{
		// parameters[0] is the GameObject and parameters[1] is the target as a Vector3.
		var gObject = (GameObject)t_parameters[0];

		// Set up the target to perform the animation on.
		RectTransform rectTransform = gObject.GetComponent<RectTransform>();
		float smoothTime = 0.25f;
		float xVelocity = 0;
		float newPosition = 0;
		var targetPos = (Vector3)t_parameters[1];

		// Calculate the distance between the current position and the destination.
		float distance = Vector3.Distance(rectTransform.localPosition, targetPos);

		// Perform the main animation as many times as is necessary before we're in the range of being the destination.
		while (distance >= 10)
		{
			// Only x is damped, with a 0.25 s smooth time. y is kept and z is set to 0, then the
			// target is snapped to once within 10 units.
			newPosition = Mathf.SmoothDamp(rectTransform.localPosition.x, targetPos.x, ref xVelocity, smoothTime);

			// Set the attached object's relative position to the new location.
			rectTransform.localPosition = new Vector3(newPosition, rectTransform.localPosition.y, 0);

			// Recalculate the distance between the current position and the destination.
			distance = Vector3.Distance(rectTransform.localPosition, targetPos);

			yield return null;
		}

		// When we've finished, set the correct position.
		rectTransform.localPosition = targetPos;
	}

    public void ShowTermsAndConditions()
    {
        string url = CLVuforiaManager.Instance.frenchEnabled || CLVuforiaManager.Instance.overrideScanLanguage == Language.French ? "http://www.ecoutecampagne.example/conditionsdutilisation/" : "http://www.playcampaign.example/termsofuse/";
		// French terms are used under the same language test as the other links.
		Application.OpenURL (url);
    }

    /// <summary>
    /// Each check is independent: a move from TargetScreen to SingleBottle calls only
    /// leavingTargetScreen.
    /// </summary>
    private static void updateVuforia(MenuStates previousState, MenuStates newState)
    {
        if (previousState == MenuStates.TargetScreen){
            CLVuforiaManager.Instance.leavingTargetScreen();
        }
        if(newState == MenuStates.TargetScreen){
            CLVuforiaManager.Instance.prepareForTargetScreen();
        }
        // Leaving SingleBottle sends its notice whatever the new state is, including the move to
        // PlaylistDetails.
        if(previousState == MenuStates.SingleBottle){
            CLVuforiaManager.Instance.leavingSingleBottleScreen();
        }
    }

    /// <summary>
    /// Swipe handler registered in Start.
    /// </summary>
    private void onSwipe(MiniGestureRecognizer.SwipeDirection swipeDirection)
    {
        // Ignored on the Instructions screen, on the LandingPage unless its side-out menu is
        // showing, and while the popup notice is flagged.
        if (currentState != MenuStates.Instructions &&
            (currentState != MenuStates.LandingPage || landingPageSideOutMenu.activeSelf) && // disable side menu being opened up on main menu if the menu is not visible
            !isPopUpNoticeActive)
        {
            // A right swipe opens the side menu only when it is closed, and a left swipe closes it
            // only when it is open. Up and down swipes are ignored.
            var isSideMenuActive = sideMenuOverlay.gameObject.activeSelf;
            // Check if it's a horizontal swipe
            if (swipeDirection == MiniGestureRecognizer.SwipeDirection.Right &&
                !isSideMenuActive)
            {
                ActivateSideMenu(true);
            }
            else if (swipeDirection == MiniGestureRecognizer.SwipeDirection.Left && isSideMenuActive)
            {
                ActivateSideMenu(false);
            }
        }
    }
}
