/*
 * Builds the app's object graph in code. Build puts the managers, the canvas with its seven
 * screens, side menu and popup, the AR camera and bottle targets, the world planes and the bubble
 * effects under the inactive Scene root, fills fields directly or through Set's reflection, hooks
 * buttons through Listen, then activates the root and tells the AR controller it started. Row and
 * category templates go under a separate inactive Prefabs object. Some later steps look up earlier
 * objects by name, so the sections depend on their order.
 */
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Vuforia;
using Image = UnityEngine.UI.Image;

/// <summary>
/// Builds in code what the Unity scene held: the screens, prefabs, AR targets and managers, with
/// the fields and button listeners a scene would set. Everything is made under an inactive root,
/// which is activated once the fields are set, so each Awake sees them.
/// </summary>
public static class Scene
{
    /// <summary>
    /// Returns the root once it is active; spotifyTest adds the test screen before activation.
    /// </summary>
    public static GameObject Build(bool spotifyTest)
    {
        var root = new GameObject("Scene");
        root.SetActive(false);
        var prefabs = new GameObject("Prefabs");
        // Kept apart from the Scene root and left inactive, so the templates stay hidden and
        // Program's Find cannot reach them.
        prefabs.SetActive(false);
        // Read once here; it decides which category list the Playlists buttons open.
        bool french = Application.systemLanguage == SystemLanguage.French;

        // Managers
        GameObject managers = Node("Managers", root.transform);
        // Every manager sits on one object; they reach one another through the fields set below or
        // their static Instance properties.
        var data = managers.AddComponent<PlaylistsDataHolder>();
        var spotify = managers.AddComponent<SpotifyManager>();
        var vuforia = managers.AddComponent<CLVuforiaManager>();
        var analytics = managers.AddComponent<GoogleAnalyticsV4>();
        var scanSB = managers.AddComponent<ScanAndSingleBottleController>();
        var details = managers.AddComponent<PlaylistDetailsController>();
        var categories = managers.AddComponent<PlaylistCategoryController>();
        var loader = managers.AddComponent<DynamicDataSetLoader>();
        var mainMenuAnalytics = managers.AddComponent<MainMenuAnalytics>();
        // CLVuforiaManager.Start loads its data set through this loader, so the field must be set
        // before activation.
        vuforia.dataSetLoader = loader;
        GameObject brandLogo = Node("BrandLogo", prefabs.transform);
        brandLogo.AddComponent<MeshRenderer>();
        // The brand logo template, with a MeshRenderer, goes to the loader as its augmentation
        // object.
        loader.augmentationObject = brandLogo;

        // Canvas with the seven screens in MenuStates order
        GameObject canvas = UI("Canvas", root.transform, 1080, 1920);
        var menu = canvas.AddComponent<MenuController>();
        canvas.AddComponent<MiniGestureRecognizer>();
        canvas.AddComponent<NativeShare>();
        string[] names = { "LandingPage", "PlaylistCategories", "PlaylistDetails", "TargetScreen", "Instructions", "WatchThis", "SingleBottle" };
        menu.menuScreens = new GameObject[names.Length];
        for (int i = 0; i < names.Length; i++)
        {
            menu.menuScreens[i] = UI(names[i], canvas.transform, 1080, 1920);
            // Only the first screen, the landing page, starts active.
            menu.menuScreens[i].SetActive(i == 0);
        }
        // Named handles for the screens the sections below fill; Instructions, at index 4, gets
        // only its back button.
        GameObject landing = menu.menuScreens[0], list = menu.menuScreens[1], detailsScreen = menu.menuScreens[2];
        GameObject target = menu.menuScreens[3], watch = menu.menuScreens[5], single = menu.menuScreens[6];
        GameObject layers = UI("Layers", canvas.transform, 1080, 1920);
        var layerBackgrounds = new GameObject[3];
        // Three full-screen background layers, each with an Image, under their own parent.
        for (int i = 0; i < 3; i++) { layerBackgrounds[i] = UI("Layer" + (i + 1), layers.transform, 1080, 1920); layerBackgrounds[i].AddComponent<Image>(); }

        // Side menu: its root is the dimming overlay, shown only while the menu is open.
        GameObject sideMenu = UI("SideMenu", canvas.transform, 1080, 1920);
        sideMenu.AddComponent<Image>();
        // Tapping the dim overlay outside the menu closes it.
        Listen(sideMenu.AddComponent<Button>(), () => menu.ActivateSideMenu(false));
        GameObject menuBackground = UI("MenuBackground", sideMenu.transform, 825, 1920);
        var icons = new System.Collections.Generic.List<RectTransform>();
        void Icon(string name, string label, UnityAction call)
        {
            // Each icon goes 150 units below the last: Home at y=700, then 550, and so on down to
            // Close, the seventh, at -200.
            GameObject icon = UI(name, menuBackground.transform, 600, 120, 150, 700 - icons.Count * 150);
            icon.AddComponent<Image>();
            // A null label leaves the icon without text, as for Close.
            if (label != null) Label("Text", icon.transform, label);
            Listen(icon.AddComponent<Button>(), call);
            icons.Add((RectTransform)icon.transform);
        }
        Icon("HomeIcon", "Home", () => { menu.ActivateSideMenu(false); menu.ChangeStateAnimatedWipe((int)MenuController.MenuStates.LandingPage); });
        Icon("ScanIcon", "Scan", () => { menu.ActivateSideMenu(false); menu.scanToPlayOnClick("SideMenu"); });
        // Like the landing page's Playlists button, this also picks the category language.
        Icon("PlaylistsIcon", "Playlists", () => { menu.ActivateSideMenu(false); menu.ChangeStateAnimatedWipe((int)MenuController.MenuStates.PlaylistCatergories); if (french) categories.SetFrench(); else categories.SetEnglish(); });
        Icon("ShareIcon", "Share", menu.ShareNative);
        Icon("ContestIcon", "Contest", menu.OpenContestURL);
        Icon("TermsIcon", "Terms", menu.ShowTermsAndConditions);
        Icon("CloseIcon", null, () => menu.ActivateSideMenu(false));
        // Icons in the order added, Home first.
        menu.sideMenuIcons = icons.ToArray();
        menu.sideMenuOverlay = (RectTransform)sideMenu.transform;

        GameObject popup = UI("Popup", canvas.transform, 1080, 1920);
        // The popup background is 900x300, raised 350 above centre.
        GameObject popupBackground = UI("PopupBackground", popup.transform, 900, 300, 0, 350);

        // Landing page
        GameObject sideOut = UI("SideOutMenu", landing.transform, 200, 200, -440, 860);
        // The corner button opens the side menu.
        Listen(sideOut.AddComponent<Button>(), () => menu.ActivateSideMenu(true));
        Button scanButton = Button("ScanButton", landing.transform);
        // The scan button gets the click animation.
        scanButton.gameObject.AddComponent<SpecialButtonClickAnimGO>();
        Listen(scanButton, () => { mainMenuAnalytics.MainMenuScanClicked(); menu.scanToPlayOnClick("LandingPage"); });
        Listen(Button("PlaylistsButton", landing.transform), () =>
        {
            mainMenuAnalytics.MainMenuPlaylistsClicked();
            menu.ChangeStateAnimatedWipe((int)MenuController.MenuStates.PlaylistCatergories);
            if (french) categories.SetFrench(); else categories.SetEnglish();
        });
        Listen(Button("InstructionsButton", landing.transform), () => menu.ChangeStateAnimatedWipe((int)MenuController.MenuStates.Instructions));
        // The Get Spotify button hands CheckSpotifyAndroid the Spotify web address.
        Listen(Button("GetSpotifyButton", landing.transform), () => menu.CheckSpotifyAndroid("https://open.spotify.com/"));
        Listen(Button("WatchButton", landing.transform), () => menu.ChangeStateAnimatedWipe((int)MenuController.MenuStates.WatchThis));
        // The watch screen holds the video player.
        UI("Video", watch.transform, 1080, 600).AddComponent<MediaPlayerCtrl>();
        // Each screen but the landing page gets a back button; all share the name "BackButton", so
        // a Find path must start from its screen.
        foreach (int i in new[] { 1, 2, 3, 4, 5, 6 }) Listen(Button("BackButton", menu.menuScreens[i].transform), menu.ChangeToPrevStateAnimatedWipe);

        // Playlists screen: both language lists, each a scroll view whose content holds a "Playlists -" child.
        var listGroup = list.AddComponent<CanvasGroup>();
        // The same CanvasGroup goes to both the menu and the category controller.
        menu.playlistCategoryGroup = listGroup;
        categories.playlistCanvasGroup = listGroup;
        categories.menuCont = menu;
        Listen(Button("EnglishTab", list.transform), categories.SetEnglish);
        Listen(Button("FrenchTab", list.transform), categories.SetFrench);
        // Each scroll view's Content gets a "Playlists - EN" or "Playlists - FR" child; the
        // Content transform is what the category controller is given to adjust.
        RectTransform Language(string name, string suffix)
        {
            GameObject view = UI(name, list.transform, 1080, 1600);
            view.AddComponent<ScrollRect>();
            GameObject content = UI("Content", view.transform, 1080, 1600);
            UI("Playlists - " + suffix, content.transform, 1080, 600);
            return (RectTransform)content.transform;
        }
        // Set finds fields by name, private ones included; a misspelled name makes GetField return
        // null and Build throw.
        Set(categories, "categoryAdjustTransformEnglish", Language("EnglishList", "EN"));
        Set(categories, "categoryAdjustTransformFrench", Language("FrenchList", "FR"));
        // Looked up by the names Language just gave the views.
        categories.englishList = list.transform.Find("EnglishList").gameObject;
        categories.frenchList = list.transform.Find("FrenchList").gameObject;
        categories.loadingLayer = UI("Loading", list.transform, 1080, 1920);
        // Open arrow first, closed second.
        Set(categories, "arrowSprites", new[] { Sprite("ArrowOpen"), Sprite("ArrowClosed") });
        categories.defaultUnlockedSprite = Sprite("BadgeUnlocked");
        categories.defaultLockedSprite = Sprite("BadgeLocked");
        categories.otherUnlockedSprite = Sprite("BadgeUnlockedSprite");
        categories.otherLockedSprite = Sprite("BadgeLockedSprite");
        // Layout sizes in canvas units, matching the 120-high category and 1000x100 playlist
        // templates made below.
        Set(categories, "categoryButtonHeight", 120);
        Set(categories, "playListButtonHeight", 100);
        Set(categories, "playListButtonWidth", 1000);
        Set(categories, "dropdownParentHeight", 600);
        GameObject categoryPrefab = UI("CategoryButton", prefabs.transform, 1080, 120);
        categoryPrefab.AddComponent<Button>();
        // Four 1000x2 images, then the Unlocked and Title labels.
        foreach (string part in new[] { "Arrow", "SpriteIcon", "Icon", "Divider" }) UI(part, categoryPrefab.transform, 1000, 2).AddComponent<Image>();
        Label("Unlocked", categoryPrefab.transform, "");
        Label("Title", categoryPrefab.transform, "");
        categories.categoryPrefab = categoryPrefab;
        GameObject playlistPrefab = UI("PlaylistButton", prefabs.transform, 1000, 100);
        playlistPrefab.AddComponent<Button>();
        UI("Badge", playlistPrefab.transform, 80, 80).AddComponent<Image>();
        Label("Title", playlistPrefab.transform, "");
        Label("Artists", playlistPrefab.transform, "");
        categories.playlistPrefab = playlistPrefab;

        // Details screen
        details.menuController = menu;
        // Graphic makes each a 1080x200 Image with its CanvasRenderer.
        Set(details, "topViewBG", Graphic<Image>("Header", detailsScreen.transform));
        Set(details, "waveAnimation", Graphic<Image>("Wave", detailsScreen.transform));
        details.playlistText = Label("PlaylistTitle", detailsScreen.transform, "");
        details.songText = Label("SongText", detailsScreen.transform, "");
        details.spriteFontHolder = Label("SpriteFontHolder", detailsScreen.transform, "");
        // Each font holder gets a Font created under its bottle line's name.
        details.spriteFontHolder.font = new Font("SpriteFont");
        details.cokeFontHolder = Label("CokeFontHolder", detailsScreen.transform, "");
        details.cokeFontHolder.font = new Font("CokeFont");
        Set(details, "artistAlbumArt", UI("AlbumArt", detailsScreen.transform, 600, 600).AddComponent<Image>());
        details.fullTracksEN = UI("FullTracksEN", detailsScreen.transform, 400, 100).AddComponent<Image>();
        details.fullTracksFR = UI("FullTracksFR", detailsScreen.transform, 400, 100).AddComponent<Image>();
        details.detailsPlayButton = Button("PlayButton", detailsScreen.transform).gameObject;
        details.detailsPauseButton = Button("PauseButton", detailsScreen.transform).gameObject;
        // Play resumes the track, swaps the buttons and restarts the wave; pause stops the track
        // and swaps back.
        Listen(details.detailsPlayButton.GetComponent<Button>(), () => { SpotifyManager.Instance.unpauseTrack(); details.TogglePlayPauseButton(); details.WaveAnimation(); });
        Listen(details.detailsPauseButton.GetComponent<Button>(), () => { SpotifyManager.Instance.pauseTrack(); details.TogglePlayPauseButton(); });
        Listen(Button("SpotifyButton", detailsScreen.transform), () => details.OpenSpotifyLink("PlaylistDetails"));
        GameObject songList = UI("SongList", detailsScreen.transform, 1080, 1200);
        // The song rows' parent starts with zero height.
        details.songAdjustTransform = (RectTransform)UI("Songs", songList.transform, 1080, 0).transform;
        // The play icon sits inside the songs container.
        Set(details, "playIcon", (RectTransform)Graphic<Image>("PlayIcon", details.songAdjustTransform).transform);
        // Matches the 225-high SongRow template below.
        Set(details, "songButtonHeight", 225);
        details.sprites = new[] { Sprite("Wave1"), Sprite("Wave2"), Sprite("Wave3") };
        GameObject songPrefab = UI("SongRow", prefabs.transform, 1080, 225);
        songPrefab.AddComponent<Button>();
        GameObject playingIcon = UI("PlayingIcon", songPrefab.transform, 60, 60);
        playingIcon.AddComponent<Image>();
        // Hidden in the template.
        playingIcon.SetActive(false);
        GameObject songNames = UI("Names", songPrefab.transform, 700, 200);
        Label("Title", songNames.transform, "");
        Label("Artist", songNames.transform, "");
        Set(details, "songPrefab", songPrefab);

        // Scan screen
        var scanElements = new System.Collections.Generic.List<RectTransform>();
        // Title and bottom button go into scanElements in this order, so Animate raises the title
        // first.
        GameObject scanTitle = Label("ScanTitle", target.transform, "SCAN A BOTTLE").gameObject;
        var ratio = scanTitle.AddComponent<RatioAdjustment>();
        ratio.allow9x16 = true;
        ratio.Ratio_9x16 = new Vector2(0, 800);
        scanElements.Add((RectTransform)scanTitle.transform);
        GameObject bottomButton = Graphic<Image>("BottomButton", target.transform).gameObject;
        scanElements.Add((RectTransform)bottomButton.transform);
        // The hint is not a scan element; OnTrackablesUpdated shows it while nothing is tracked on
        // the scan screen.
        GameObject scanHint = Label("ScanHint", target.transform, "Point the camera at a bottle").gameObject;
        GameObject silhouettes = UI("Silhouettes", target.transform, 600, 900);
        var silhouetteSetter = silhouettes.AddComponent<SilhouetteSetter>();
        // Each name makes a silhouette and a Select button with the same index.
        string[] bottleNames = { "Classic", "Diet", "Sprite" };
        silhouetteSetter.silhouettes = new RectTransform[bottleNames.Length];
        for (int i = 0; i < bottleNames.Length; i++)
        {
            GameObject s = UI("Silhouette" + bottleNames[i], silhouettes.transform, 600, 900);
            s.AddComponent<Image>();
            silhouetteSetter.silhouettes[i] = (RectTransform)s.transform;
            // A copy of i, since a for loop's variable is shared by every lambda: without it, all
            // three buttons would read 3 once the loop ended.
            int index = i;
            Listen(Button("Select" + bottleNames[i], target.transform), () => { silhouetteSetter.SetSilhouette(index); silhouetteSetter.ShowCurrentSilhouette(); mainMenuAnalytics.ScanSelector(bottleNames[index]); });
        }
        Listen(Button("HideSilhouette", target.transform), silhouetteSetter.HideCurrentSilhouette);
        GameObject zoom = UI("Zoom", target.transform, 600, 600);
        // The zoom view draws through a CircleZoom material and its controller.
        zoom.AddComponent<RawImage>().material = new Material("CircleZoom");
        zoom.AddComponent<CircleZoomMaterialController>();

        // Single-bottle screen
        menu.scanSBCont = scanSB;
        scanSB.menuCont = menu;
        // The two animated scan elements, in list order.
        scanSB.scanElements = scanElements.ToArray();
        scanSB.scanHint = scanHint;
        scanSB.singleBottleScreen = single;
        scanSB.trackText = Label("TrackText", single.transform, "");
        scanSB.artistText = Label("TrackArtist", single.transform, "");
        scanSB.frenchCherryTitle = "Cerise";
        // French titles that CheckToModifyFrenchCherryVanilla returns for the cherry and vanilla
        // playlists.
        scanSB.frenchVanillaTitle = "Vanille";
        Button fullTracks = Button("FullTracksButton", single.transform);
        // The full tracks button opens the full playlist.
        Listen(fullTracks, () => menu.TransitionPlaylistVertical(true));
        scanSB.fullTracksButton = (RectTransform)fullTracks.transform;
        scanSB.twistCTA = (RectTransform)Graphic<Image>("TwistCTA", single.transform).transform;
        Set(menu, "playlistText", Label("PlaylistTitle", single.transform, ""));
        Set(menu, "singleBottleText", Label("SingleBottleText", single.transform, ""));
        // The single-bottle main area, 1080x1920, goes to the details controller.
        Set(details, "singleBottleMainParent", (RectTransform)UI("Main", single.transform, 1080, 1920).transform);
        single.AddComponent<TapPlayButton>();
        var switcher = single.AddComponent<SwitchARPlayPause>();
        Button arPlay = Button("ARPlay", single.transform), arPause = Button("ARPause", single.transform);
        // Play starts visible and pause hidden.
        arPause.gameObject.SetActive(false);
        switcher.playARButton = arPlay.transform;
        switcher.pauseARButton = arPause.transform;
        // AR play resumes the track and AR pause pauses it; each swaps the buttons.
        Listen(arPlay, () => { SpotifyManager.Instance.unpauseTrack(); switcher.switchARPlayPause(true); });
        Listen(arPause, () => { SpotifyManager.Instance.pauseTrack(); switcher.switchARPlayPause(false); });
        spotify.menuCont = menu;
        spotify.googleAnalytics = analytics;
        // Two progress bars, both named ProgressBar: the first on the single-bottle screen, the
        // second on the details screen.
        spotify.trackProgessBars = new System.Collections.Generic.List<Image> {
            UI("ProgressBar", single.transform, 1000, 10).AddComponent<Image>(), UI("ProgressBar", detailsScreen.transform, 1000, 10).AddComponent<Image>() };
        var theme = canvas.AddComponent<SingleBottleTheme>();
        Set(theme, "scanBottleBottomButton", bottomButton);
        // Header and Wave are found by name, so the details section must run first.
        Set(theme, "playlistDetailTopView", detailsScreen.transform.Find("Header").gameObject);
        Set(theme, "playlistWave", detailsScreen.transform.Find("Wave").gameObject);

        Set(menu, "landingPageSideOutMenu", sideOut);
        Set(menu, "layerBackgrounds", layerBackgrounds);
        Set(menu, "popupNotice", popup);
        Set(menu, "sideMenu", sideMenu);
        Set(menu, "layerBackgroundsParent", layers);
        menu.playlistDetailsCont = details;
        menu.playlistCategoryCont = categories;

        // The AR camera and the bottle targets, each with its scan quad
        GameObject arCamera = Node("ARCamera", root.transform);
        // The MainCamera tag makes it Camera.main.
        arCamera.tag = "MainCamera";
        arCamera.AddComponent<Camera>();
        var cameraAccess = arCamera.AddComponent<CameraAccess>();
        // Bottle builds one target 10 units ahead; its trackable name equals the object's name, so
        // found and lost commands use these names, and its ScanQuad's ScanTarget carries the
        // bottle type that CLVuforiaManager.Start maps to that name.
        GameObject Bottle(string name, PlaylistsDataHolder.eBottleType type)
        {
            GameObject bottle = Node(name, root.transform, new Vector3(0, 0, 10));
            bottle.AddComponent<CylinderTargetBehaviour>().mTrackableName = name;
            bottle.AddComponent<CLTrackableEventHandler>();
            // The quad sits at the target's origin, scaled 4 by 1.8 and flat in depth.
            GameObject quad = Node("ScanQuad", bottle.transform, Vector3.zero, new Vector3(4f, 1.8f, 0f));
            quad.AddComponent<MeshRenderer>();
            var scan = quad.AddComponent<ScanTarget>();
            scan.bottleType = type;
            scan.targetQuad = quad;
            scan.menuCont = menu;
            scan.scanEvent = new ScanTarget.ScanEvent();
            // Each scan event also calls the camera's debugRenderMatrix.
            scan.scanEvent.AddListener(cameraAccess.debugRenderMatrix);
            return bottle;
        }
        // Seven targets; only the classic bottle gets the brand augmentation and the twist handler
        // below.
        GameObject classic = Bottle("Bottle_Classic", PlaylistsDataHolder.eBottleType.redCokeEN);
        Bottle("Bottle_Diet", PlaylistsDataHolder.eBottleType.dietCokeEN);
        Bottle("Bottle_Sprite", PlaylistsDataHolder.eBottleType.sprite);
        Bottle("Bottle_Cherry", PlaylistsDataHolder.eBottleType.cherryCoke);
        Bottle("Bottle_Vanilla", PlaylistsDataHolder.eBottleType.vanillaCoke);
        Bottle("Cup_Landmark", PlaylistsDataHolder.eBottleType.landmarkCup);
        Bottle("Box_Mac", PlaylistsDataHolder.eBottleType.macBox);
        GameObject brand = Node("BrandAugmentation", classic.transform);
        // Left and right album panels, each with its own named material.
        foreach (string side in new[] { "AlbumArtPanelLeft", "AlbumArtPanelRight" })
            Node(side, brand.transform).AddComponent<MeshRenderer>().sharedMaterial = new Material(side);
        var twist = classic.AddComponent<AugmentedRealityRotationHandler>();
        // The type matches the classic target's scan quad.
        twist.bottleType = PlaylistsDataHolder.eBottleType.redCokeEN;
        Set(twist, "menuController", menu);
        Set(twist, "brandAugmentationObject", brand.transform);

        // The single-bottle AR objects: the side album panels, the tap planes and the cast plane
        GameObject world = Node("ARWorld", root.transform);
        var rotate = world.AddComponent<RotateBottle>();
        rotate.leftMaterial = new Material("LeftAlbum");
        rotate.rightMaterial = new Material("RightAlbum");
        // The rotate canvas starts inactive.
        rotate.canvas = Node("RotateCanvas", world.transform);
        rotate.canvas.SetActive(false);
        GameObject Plane(string name, Vector3 position, Vector3 scale)
        {
            GameObject plane = Node(name, world.transform, position, scale);
            // The BoxCollider lets physics raycasts hit the plane.
            plane.AddComponent<BoxCollider>();
            plane.AddComponent<MeshRenderer>();
            return plane;
        }
        // The side panels share RotateBottle's two materials, so a change to either material shows
        // on its panel.
        Plane("AlbumPanel_GLeft", new Vector3(-3, 0, 10), new Vector3(2, 2, 0.1f)).GetComponent<MeshRenderer>().sharedMaterial = rotate.leftMaterial;
        Plane("AlbumPanel_GRight", new Vector3(3, 0, 10), new Vector3(2, 2, 0.1f)).GetComponent<MeshRenderer>().sharedMaterial = rotate.rightMaterial;
        Plane("PreviousPlane", new Vector3(-3, -5, 12), new Vector3(1.5f, 1.5f, 0.1f));
        // Only the play plane gets the click animation, with onclick set.
        Plane("PlayPlane", new Vector3(-1, -5, 12), new Vector3(1.5f, 1.5f, 0.1f)).AddComponent<SpecialButtonClickAnimGO>().onclick = true;
        Plane("PausePlane", new Vector3(1, -5, 12), new Vector3(1.5f, 1.5f, 0.1f));
        Plane("NextPlane", new Vector3(3, -5, 12), new Vector3(1.5f, 1.5f, 0.1f));
        Plane("CastPlane", new Vector3(0, 5, 12), new Vector3(3, 1.5f, 0.1f)).tag = "CastPlane";
        var tap = world.AddComponent<TapHandler>();
        tap.OnTap = new UnityEvent();
        // TapHandler's OnTap opens the full playlist, as the full tracks button does.
        tap.OnTap.AddListener(() => menu.TransitionPlaylistVertical(true));

        // The two bubble effects
        GameObject effects = Node("Effects", root.transform);
        // Both effect objects get a MeshFilter up front.
        effects.AddComponent<MeshFilter>();
        effects.AddComponent<ParticleMeshBubblesExample>();
        GameObject shape = Node("BubbleShape", effects.transform);
        shape.AddComponent<MeshFilter>();
        var shapeEffect = shape.AddComponent<ParticleMeshBubbleShapeExample>();
        // The spawn texture is 8x8 and all white.
        shapeEffect.spawnTexture = new Texture2D(8, 8) { name = "BubbleShape" };
        for (int x = 0; x < 8; x++) for (int y = 0; y < 8; y++) shapeEffect.spawnTexture.SetPixel(x, y, Color.white);
        shapeEffect.lerpActivate = true;

        // Built under the root, so it too wakes only when the root is activated.
        if (spotifyTest) BuildSpotifyTest(root.transform);
        root.SetActive(true);
        // The AR controller hears it started only once every component is active.
        VuforiaARController.Instance.NotifyStarted();
        return root;
    }

    /// <summary>The developer's Spotify test screen, as its own scene would hold it.</summary>
    static void BuildSpotifyTest(Transform root)
    {
        // Each field of the test screen gets its own label or control; the buttons call the test's
        // methods directly.
        GameObject screen = UI("SpotifyTest", root, 1080, 1920);
        var test = screen.AddComponent<SpotifyTest>();
        test.albumArtDisplay = UI("AlbumArt", screen.transform, 300, 300).AddComponent<RawImage>();
        test.artist = Label("Artist", screen.transform, "");
        test.album = Label("Album", screen.transform, "");
        test.position = Label("Position", screen.transform, "");
        test.playlist = Label("Playlist", screen.transform, "");
        test.songTitle = Label("SongTitle", screen.transform, "");
        test.playlistDropdown = UI("PlaylistDropdown", screen.transform, 600, 100).AddComponent<Dropdown>();
        // The dropdown's caption is a child label.
        test.playlistDropdown.captionText = Label("Caption", test.playlistDropdown.transform, "");
        Listen(Button("Load", screen.transform), test.loadSelectedPlaylist);
        Listen(Button("Unload", screen.transform), test.unloadSelectedPlaylist);
        Listen(Button("Play", screen.transform), test.testPlay);
        Listen(Button("Skip", screen.transform), test.skipTrack);
        Listen(Button("Back", screen.transform), test.backTrack);
        Listen(Button("Pause", screen.transform), test.pauseTrack);
        Listen(Button("Stop", screen.transform), test.stopTrack);
    }

    /// <summary>
    /// Position defaults to the parent's origin and scale to one; scale is nullable because
    /// Vector3.one is not a constant and cannot be a default parameter value.
    /// </summary>
    static GameObject Node(string name, Transform parent, Vector3 position = default, Vector3? scale = null)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent);
        go.transform.localPosition = position;
        go.transform.localScale = scale ?? Vector3.one;
        return go;
    }

    static GameObject UI(string name, Transform parent, float width, float height, float x = 0, float y = 0)
    {
        // Made with a RectTransform, so the casts elsewhere in Build hold.
        var go = new GameObject(name, typeof(RectTransform));
        var rect = (RectTransform)go.transform;
        rect.SetParent(parent);
        rect.sizeDelta = new Vector2(width, height);
        // Width and height set the size; x and y place it relative to its parent in canvas units.
        rect.localPosition = new Vector3(x, y, 0);
        return go;
    }

    static Text Label(string name, Transform parent, string text)
    {
        // Labels are 800x80.
        var label = UI(name, parent, 800, 80).AddComponent<Text>();
        label.text = text;
        return label;
    }

    static T Graphic<T>(string name, Transform parent) where T : Graphic
    {
        GameObject go = UI(name, parent, 1080, 200);
        // The CanvasRenderer goes on before the graphic T.
        go.AddComponent<CanvasRenderer>();
        return go.AddComponent<T>();
    }

    static Button Button(string name, Transform parent)
    {
        GameObject go = UI(name, parent, 300, 120);
        go.AddComponent<Image>();
        // Every button is a 300x120 object with an Image and a Button.
        return go.AddComponent<Button>();
    }

    static void Listen(Button button, UnityAction call) => button.onClick.AddListener(call);

    /// <summary>
    /// Each sprite is a fresh 4x4 texture carrying the given name, with its pivot at the centre.
    /// </summary>
    static Sprite Sprite(string name) => UnityEngine.Sprite.Create(new Texture2D(4, 4) { name = name }, new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f));

    /// <summary>Sets a serialized field, as the scene file would.</summary>
    static void Set(object target, string field, object value) =>
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
}
