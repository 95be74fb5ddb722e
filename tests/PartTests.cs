/*
 * Each test starts the engine and builds the GameObjects it needs, often inactive so fields can be
 * set before the components wake. It then advances the player loop with single 1/30 s frames, with
 * Engine.Run for a span of time, or with Engine.RunUntil until a condition holds, and checks the
 * components' state. Touches are fed through Input.SetTouch and cleared once a gesture is done.
 * Environment variables and Console.Error are swapped inside try/finally and restored, and each
 * test destroys what it built, since all the tests share one process.
 */
using System.Diagnostics;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using Vuforia;
using Image = UnityEngine.UI.Image;
using Object = UnityEngine.Object;

/// <summary>
/// The parts that no host command reaches, or whose result shows only inside: run on the player
/// loop in this process.
/// </summary>
public class PartTests
{
    /// <summary>
    /// Builds the object inactive, so components added next can have their fields set before
    /// activation runs their Awake and OnEnable.
    /// </summary>
    static GameObject Inactive(string name, params Type[] components)
    {
        var go = new GameObject(name, components);
        go.SetActive(false);
        return go;
    }

    static void Frame() => PlayerLoop.Frame(1 / 30f);

    [Fact]
    public void DownloadTaskHandsTheFileBytesToItsCallback()
    {
        Engine.Start();
        DownloadTask done = null;
        // Init takes the file name and a callback that receives the finished task; RunUntil pumps
        // frames until that callback has fired.
        new GameObject("Download").AddComponent<DownloadTask>().Init("bottles.json", task => done = task).StartDownload();
        Engine.RunUntil(() => done != null);
        Assert.Equal("{\"bottles\":[\"classic\",\"diet\",\"sprite\"]}", Encoding.UTF8.GetString(done.getBytes()));
        Object.DestroyImmediate(done.gameObject);

        // A file the server doesn't have hands on no bytes.
        DownloadTask failed = null;
        new GameObject("Download").AddComponent<DownloadTask>().Init("missing.json", task => failed = task).StartDownload();
        Engine.RunUntil(() => failed != null);
        Assert.Null(failed.getBytes());
        Object.DestroyImmediate(failed.gameObject);
    }

    [Fact]
    public void TheTrackableHandlerSwitchesItsChildrenAndReportsOnceUntilRedetect()
    {
        Engine.Start();
        // Runs the same checks once without a minimum tracking time and once with one.
        foreach (bool minimumTime in new[] { false, true })
        {
            GameObject target = Inactive("Target");
            target.AddComponent<CylinderTargetBehaviour>().mTrackableName = "Target";
            var handler = target.AddComponent<CLTrackableEventHandler>();
            handler.useMinimumTrackingTime = minimumTime;
            var child = new GameObject("Child");
            child.transform.SetParent(target.transform);
            var renderer = child.AddComponent<MeshRenderer>();
            var collider = child.AddComponent<BoxCollider>();
            target.SetActive(true);
            var reports = new List<string>();
            handler.onObjectTracked += reports.Add;
            var trackable = target.GetComponent<TrackableBehaviour>();
            Assert.False(renderer.enabled || collider.enabled);
            // Tracking switches the child's renderer and collider on at once, before any report is
            // made.
            trackable.SetTracked(true);
            Assert.True(renderer.enabled && collider.enabled);
            Engine.Run(0.1f);
            // Without a minimum, the report comes within 0.1 s; with one, it has not come yet.
            Assert.Equal(minimumTime ? 0 : 1, reports.Count);
            trackable.SetTracked(false);
            Assert.False(renderer.enabled || collider.enabled);
            Engine.Run(0.3f);
            trackable.SetTracked(true);
            Engine.Run(0.4f);
            // After the target is lost and found again, both modes still hold just one report: the
            // minimum-time mode has reported by now, and neither mode reports the same target
            // twice.
            Assert.Equal(new[] { "Target" }, reports);
            // Redetect clears the reported state, so the next find reports again.
            handler.Redetect();
            trackable.SetTracked(false);
            trackable.SetTracked(true);
            Engine.Run(0.4f);
            Assert.Equal(2, reports.Count);
            Object.DestroyImmediate(target);
        }
    }

    [Fact]
    public void BubblesSpawnMoveFadeAndAreFreedWhileTheMeshFollows()
    {
        Engine.Start();
        GameObject go = Inactive("Bubbles", typeof(MeshFilter));
        var bubbles = go.AddComponent<ParticleMeshBubblesExample>();
        go.SetActive(true);
        Engine.Run(1f);
        // One bubble spawns per 1/30 s frame, so one second gives about 30, hence the range 25 to
        // 35.
        Assert.InRange(bubbles.activeParticles, 25, 35);
        Engine.Run(12f);
        // One spawns each frame; had none faded out and been freed, the pool of 256 would be full.
        Assert.InRange(bubbles.activeParticles, 100, 255);
        // The first particle's position is read before and after one frame to show that it moves.
        Vector3 before = bubbles.particles[0].position;
        Frame();
        ExampleBubbleParticle first = bubbles.particles[0];
        Assert.NotEqual(before, first.position);
        Mesh mesh = go.GetComponent<MeshFilter>().mesh;
        // Each particle owns four vertices: its quad's first corner sits half its scale left of
        // its centre, and its second half its scale above.
        Assert.Equal(first.position.x - first.scale / 2, mesh.vertices[0].x, 4);
        Assert.Equal(first.position.y + first.scale / 2, mesh.vertices[1].y, 4);
        // Some active vertex has a partial alpha, so bubbles fade; every vertex past the active
        // ones is left at zero.
        Assert.Contains(mesh.colors32.Take(bubbles.activeParticles * 4), c => c.a > 0 && c.a < 255);
        Assert.All(mesh.vertices.Skip(bubbles.activeParticles * 4), v => Assert.Equal(Vector3.zero, v));
        Object.DestroyImmediate(go);

        GameObject shapeObject = Inactive("Shape", typeof(MeshFilter));
        var shape = shapeObject.AddComponent<ParticleMeshBubbleShapeExample>();
        // An all-white 8x8 spawn texture and lerpActivate are set before activation, so particles
        // move toward their places in the shape.
        shape.spawnTexture = new Texture2D(8, 8);
        for (int x = 0; x < 8; x++) for (int y = 0; y < 8; y++) shape.spawnTexture.SetPixel(x, y, Color.white);
        shape.lerpActivate = true;
        shapeObject.SetActive(true);
        // A second emitter, with no texture, walks its own spawn points.
        GameObject plainShape = new GameObject("PlainShape", typeof(MeshFilter), typeof(ParticleMeshBubbleShapeExample));
        // Error output from the run of both emitters is captured, and the writer is restored in
        // finally, so an exception in the emitter without a texture fails the test.
        var errors = new StringWriter();
        TextWriter standardError = Console.Error;
        Console.SetError(errors);
        try { Engine.Run(0.5f); } finally { Console.SetError(standardError); }
        Assert.DoesNotContain("exception:", errors.ToString());
        Object.DestroyImmediate(plainShape);
        Assert.InRange(shape.activeParticles, 60, 110);
        Engine.Run(1f);
        // Fully lerped, each bright bubble sits at its place in the shape, give or take its wobble.
        var bright = shape.particles.Take(shape.activeParticles).Where(p => p.opacity > 1).ToList();
        Assert.NotEmpty(bright);
        // Here pos2 is taken as a particle's place in the shape, and bright means an opacity above
        // 1.
        Assert.All(bright, p => Assert.InRange(Vector3.Distance(p.position, p.pos2), 0, 0.35f));
        Object.DestroyImmediate(shapeObject);
    }

    [Fact]
    public void SmallUIPartsTweenScaleAndPlaceThemselves()
    {
        Engine.Start();
        GameObject zoom = Inactive("Zoom", typeof(RectTransform));
        var lens = new Material("Lens");
        zoom.AddComponent<RawImage>().material = lens;
        var zoomController = zoom.AddComponent<CircleZoomMaterialController>();
        zoom.SetActive(true);
        // After one frame, the RawImage holds its own copy of the material, so changes never reach
        // the shared Lens material.
        Frame();
        Material copy = zoom.GetComponent<RawImage>().material;
        Assert.NotSame(lens, copy);
        // With the default lens, _CenterRadius gets 2 in z and _Scale gets 1/1.1 in x; a zero lens
        // radius turns z into 100000.
        Assert.Equal(2f, copy.GetVector("_CenterRadius").z);
        Assert.Equal(1 / 1.1f, copy.GetVector("_Scale").x, 4);
        zoomController.lensRadius = Vector2.zero;
        Frame();
        Assert.Equal(100000f, copy.GetVector("_CenterRadius").z);

        GameObject parent = Inactive("Silhouettes", typeof(RectTransform));
        var setter = parent.AddComponent<SilhouetteSetter>();
        setter.silhouettes = new RectTransform[2];
        for (int i = 0; i < 2; i++)
        {
            var s = new GameObject("Silhouette" + i, typeof(RectTransform), typeof(Image));
            s.transform.SetParent(parent.transform);
            setter.silhouettes[i] = (RectTransform)s.transform;
        }
        parent.SetActive(true);
        // SetSilhouette(1) keeps only the second child active and starts the parent at 0.9 scale.
        // Showing tweens it to full size with its image at 0.4 alpha, and hiding deactivates it
        // within 0.3 s.
        setter.SetSilhouette(1);
        Frame();
        Assert.False(setter.silhouettes[0].gameObject.activeSelf);
        Assert.True(setter.silhouettes[1].gameObject.activeSelf);
        Assert.Equal(0.9f, parent.transform.localScale.x, 4);
        setter.ShowCurrentSilhouette();
        Engine.Run(0.6f);
        Assert.Equal(Vector2.one, (Vector2)parent.transform.localScale);
        Assert.Equal(0.4f, setter.silhouettes[1].GetComponent<Image>().color.a, 4);
        setter.HideCurrentSilhouette();
        Engine.Run(0.3f);
        Assert.False(setter.silhouettes[1].gameObject.activeSelf);

        GameObject button = Inactive("Button");
        // A collider at z 5 with the click animation: on enable it pulses below 1 and is back at 1
        // by 0.4 s.
        button.transform.position = new Vector3(0, 0, 5);
        button.AddComponent<BoxCollider>();
        button.AddComponent<SpecialButtonClickAnimGO>();
        button.SetActive(true);
        Engine.Run(0.1f);
        Assert.True(button.transform.localScale.x < 1);
        Engine.Run(0.3f);
        Assert.Equal(Vector3.one, button.transform.localScale);
        // Hidden mid-pulse and shown again, it pulses about its first size.
        button.SetActive(false);
        button.SetActive(true);
        Engine.Run(0.05f);
        button.SetActive(false);
        button.SetActive(true);
        Engine.Run(0.3f);
        Assert.Equal(Vector3.one, button.transform.localScale);
        // With onclick on, a press at 540,960, the centre of the 1080x1920 screen, shrinks it to
        // 0.95; the release springs it past 1 before it settles at 1.
        button.GetComponent<SpecialButtonClickAnimGO>().onclick = true;
        Input.SetTouch(TouchPhase.Began, new Vector2(540, 960), Vector2.zero);
        Frame();
        Input.ClearTouch();
        Engine.Run(0.2f);
        Assert.Equal(0.95f, button.transform.localScale.x, 4);
        Input.SetTouch(TouchPhase.Ended, new Vector2(540, 960), Vector2.zero);
        Frame();
        Input.ClearTouch();
        Engine.Run(0.1f);
        Assert.True(button.transform.localScale.x > 1);
        Engine.Run(0.3f);
        Assert.Equal(Vector3.one, button.transform.localScale);

        GameObject title = Inactive("Title", typeof(RectTransform));
        var ratio = title.AddComponent<RatioAdjustment>();
        // With allow9x15 set, the Ratio_9x15 position is expected to be applied after one frame.
        ratio.allow9x15 = true;
        ratio.Ratio_9x15 = new Vector2(0, 700);
        title.SetActive(true);
        Frame();
        Assert.Equal(new Vector2(0, 700), ((RectTransform)title.transform).anchoredPosition);
        foreach (var go in new[] { zoom, parent, button, title }) Object.DestroyImmediate(go);
    }

    [Fact]
    public void DebugCallsSizeCupsLoadTheTestImageAndMarkTheCells()
    {
        // The size comes from the tracker name alone, and these three names map to the three
        // sizes.
        Assert.Equal(TrackerToPlaylistName.CupSize.LARGE, TrackerToPlaylistName.determineCupSize("McdCup-Staycation-VacancesALaMaison"));
        Assert.Equal(TrackerToPlaylistName.CupSize.SMALL, TrackerToPlaylistName.determineCupSize("mcdcup-hanginout-onflane"));
        Assert.Equal(TrackerToPlaylistName.CupSize.MEDIUM, TrackerToPlaylistName.determineCupSize("mcdcupbonfirebestiesfeudecampentreamis"));

        Engine.Start();
        // Writes the test image file to persistentDataPath and leaves a debug texture 4 pixels
        // wide.
        JamMarkDispatcher.instance.showRectanglesOnTestFile();
        Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "equalizerTestImage")));
        Assert.Equal(4, JamMarkDispatcher.instance.debugTexture.width);
        var access = new GameObject("CameraAccess").AddComponent<CameraAccess>();
        // The flag is static, so it is set for one frame only; in that frame CameraAccess is
        // expected to draw the dispatcher's debug texture.
        CameraAccess.shouldShowTexture = true;
        Frame();
        CameraAccess.shouldShowTexture = false;
        Assert.Same(JamMarkDispatcher.instance.debugTexture, GUI.lastDrawn);
        Object.DestroyImmediate(access.gameObject);

        byte[,] area = MarkRuleTests.Area(MarkImage.Columns(4851));
        var holder = new JamMarkDataHolder();
        // The extractor's callback fills the holder with the axes found in the clean 4851 area;
        // the interpreter then draws its cell rectangles onto a 300x150 texture the size of that
        // area.
        new JamMarkAxesExtractor().startAnalysis(area, 1, (t, origin, xEnd, yEnd, type, quad) => holder.setData(area, origin, xEnd, yEnd, type), PlaylistsDataHolder.eBottleType.redCokeEN, null);
        var texture = new Texture2D(300, 150);
        new JamMarkInterpreter().startMarkingRecsOnTexture(holder, 1, null, texture, PlaylistsDataHolder.eBottleType.redCokeEN);
        // Counts pure cyan pixels in a box, with x0 and y0 inclusive and x1 and y1 exclusive.
        int Cyan(int x0, int x1, int y0, int y1) =>
            Enumerable.Range(x0, x1 - x0).Sum(x => Enumerable.Range(y0, y1 - y0).Count(y => texture.GetPixel(x, y) is Color c && c.g == 1 && c.b == 1 && c.r == 0));
        // A diagonal across the white base-row cell of column 0 (x 3..40, y 21..40), none across
        // its coloured row-4 cell (y 110..129).
        Assert.InRange(Cyan(3, 41, 21, 41), 30, 40);
        Assert.Equal(0, Cyan(3, 41, 111, 129));
    }

    [Fact]
    public void PlaylistRowsSkipHeadersAndShortRowsMergeSharedURLsAndTakeOnlyKnownOnlineArtists()
    {
        Engine.Start();
        var holder = new GameObject("Data").AddComponent<PlaylistsDataHolder>();
        // The expected IDs, in this order, leave out the header rows and the short rows.
        Assert.Equal(new[] { 4851, 3981, 2690, 6783, 15011, 10112, 444444, 555555, 2501, 586, 7822, 12538, 5270 }, holder.getAllPlaylistIDs());
        // 4851 and 3981 share one playlist URL and so share an internal ID, while each ID keeps
        // its own bottle type.
        Assert.Equal(holder.getInternalID(4851), holder.getInternalID(3981));
        Assert.Equal(PlaylistsDataHolder.eBottleType.lifeCokeEN, holder.getPlaylistData(3981).bottleType(3981));
        // Six English categories come in this order, with four French ones.
        Assert.Equal(new[] { "Dance Party", "Head Over Heels", "On an Adventure", "Squad Up", "Sun's Out", "Working It Out" }, holder.getCategories(true).Keys);
        Assert.Equal(2, holder.getCategories(true)["Sun's Out"].playlistIDs.Count);
        Assert.Equal(4, holder.getCategories(false).Count);
        // Artists arrive from the online table after start, so frames are pumped until 4851's
        // artists are filled; quotes and commas inside a field are kept.
        Engine.RunUntil(() => holder.getPlaylistData(4851).artists != "");
        Assert.Equal("Sunny & The Waves,DJ Noon", holder.getPlaylistData(4851).artists);
        Assert.Equal("The Sweethearts,Rosa \"Red\" Lane", holder.getPlaylistData(2690).artists);
        Assert.Equal("Les Soleils,L'Été", holder.getPlaylistData(586).artists);
        // 10112 gets no artists from the online table and stays empty, and an unknown ID gives -1.
        Assert.Equal("", holder.getPlaylistData(10112).artists);
        Assert.Equal(-1, holder.getInternalID(99999));
        Object.DestroyImmediate(holder.gameObject);

        // A row that repeats a playlist's URL with an unknown bottle name is passed over, and the rows after it load.
        string resources = Directory.CreateTempSubdirectory("resources-").FullName;
        List<string> rows = File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "Resources", "Playlists_Data.csv")).ToList();
        rows.Insert(2, "EN,Summer Hits,Sun's Out,Coke Classic,7777,https://open.spotify.com/playlist/summerhits,Nobody");
        File.WriteAllLines(Path.Combine(resources, "Playlists_Data.csv"), rows);
        // APP_RESOURCES points the holder at the copy while it is created, and is cleared
        // afterwards so later tests read the normal table.
        Environment.SetEnvironmentVariable("APP_RESOURCES", resources);
        try { holder = new GameObject("Data").AddComponent<PlaylistsDataHolder>(); }
        finally { Environment.SetEnvironmentVariable("APP_RESOURCES", null); }
        // The list is the same as before: 7777 is not taken, and the rows after it still load.
        Assert.Equal(new[] { 4851, 3981, 2690, 6783, 15011, 10112, 444444, 555555, 2501, 586, 7822, 12538, 5270 }, holder.getAllPlaylistIDs());
        Object.DestroyImmediate(holder.gameObject);
    }

    [Fact]
    public void ASwipeCountsOncePastAHundredPixelsAlongItsLongerAxis()
    {
        Engine.Start();
        var recognizer = new GameObject("Gestures").AddComponent<MiniGestureRecognizer>();
        var swipes = new List<MiniGestureRecognizer.SwipeDirection>();
        recognizer.onSwipe += swipes.Add;
        // Presses at 500,900, moves by step once per frame, releases at the end and clears the
        // touch.
        void Drag(Vector2 step, int steps)
        {
            var from = new Vector2(500, 900);
            Input.SetTouch(TouchPhase.Began, from, Vector2.zero);
            Frame();
            for (int i = 1; i <= steps; i++) { Input.SetTouch(TouchPhase.Moved, from + step * i, step); Frame(); }
            Input.SetTouch(TouchPhase.Ended, from + step * steps, Vector2.zero);
            Frame();
            Input.ClearTouch();
        }
        // Drag 1 moves 105 px in 15 px steps and is expected to give no swipe. Drags 2 and 3 move
        // 320 px and give one swipe each, not one per step. Drag 4 moves 150 right and 250 down,
        // so its longer axis is y and it counts as Down.
        Drag(new Vector2(15, 0), 7);
        Drag(new Vector2(40, 0), 8);
        Drag(new Vector2(-40, 0), 8);
        Drag(new Vector2(30, -50), 5);
        Assert.Equal(new[] { MiniGestureRecognizer.SwipeDirection.Right, MiniGestureRecognizer.SwipeDirection.Left, MiniGestureRecognizer.SwipeDirection.Down }, swipes);
        Object.DestroyImmediate(recognizer.gameObject);
    }

    [Fact]
    public void TrackMetadataComesFromTheAPIAndAFailedRequestLeavesItEmpty()
    {
        Engine.Start();
        GameObject managers = Inactive("Managers");
        managers.AddComponent<PlaylistsDataHolder>();
        var spotify = managers.AddComponent<SpotifyManager>();
        var vuforia = managers.AddComponent<CLVuforiaManager>();
        // Fields are set while the managers are inactive, and one frame then lets them start.
        vuforia.dataSetLoader = managers.AddComponent<DynamicDataSetLoader>();
        managers.SetActive(true);
        Frame();
        // A second manager goes, and the first stays the instance.
        new GameObject("Duplicate").AddComponent<SpotifyManager>();
        Assert.Same(spotify, SpotifyManager.Instance);
        // A theme that is destroyed leaves the theme event.
        var theme = Inactive("Theme").AddComponent<SingleBottleTheme>();
        // The theme's private fields get objects with a CanvasRenderer through reflection. The
        // theme runs a frame and is destroyed, after which the manager's private theme event must
        // be null.
        foreach (string part in new[] { "scanBottleBottomButton", "playlistDetailTopView", "playlistWave" })
            typeof(SingleBottleTheme).GetField(part, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(theme, new GameObject(part, typeof(CanvasRenderer)));
        theme.gameObject.SetActive(true);
        Frame();
        Object.DestroyImmediate(theme.gameObject);
        Assert.Null(typeof(CLVuforiaManager).GetField("onBottleThemeChanged", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(vuforia));
        bool? success = null;
        SpotifyPlaylist playlist = null;
        spotify.activationCB += (p, ok) => { playlist = p; success = ok; };
        // activatePlaylist runs as a coroutine and reports the playlist and its success through
        // activationCB.
        spotify.StartCoroutine(spotify.activatePlaylist(2690));
        // Quitting while the playlist loads reports no time, as none is current yet.
        spotify.OnApplicationQuit();
        Engine.RunUntil(() => success != null);
        Assert.True(success);
        // getTrack is indexed from 0, so 1 is the second song; its duration is 182000 ms.
        SpotifyTrack track = playlist.getTrack(1);
        Assert.Equal(("Lovesongs Song 2", "Artist B", "lovesongs album 0", "lovesongs-album0", 182000), (track.songTitle, track.artistName, track.albumTitle, track.albumID, track.songDurationMS));
        Assert.Equal("https://p.scdn.example/mp3-preview/lovesongs2", track.previewURL);
        Assert.True(track.hasPreview);
        Assert.NotNull(track.albumArt);

        // A failed metadata request has no callback to wait for, so the test waits 1.5 s of wall
        // time and then checks that the fields stayed empty.
        var missing = new GameObject("Track").AddComponent<SpotifyTrack>();
        missing.StartCoroutine(missing.retrieveTrackMetaData("nosuchtrack"));
        var clock = Stopwatch.StartNew();
        Engine.RunUntil(() => clock.Elapsed.TotalSeconds > 1.5);
        Assert.Null(missing.songTitle);
        Assert.False(missing.hasPreview);
        Object.DestroyImmediate(missing.gameObject);
        Object.DestroyImmediate(managers);
    }
}
