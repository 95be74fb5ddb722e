/// <summary>
/// One test a job of the app, run from the start on the host's commands (see the README).
/// </summary>
public class JobTests
{
    /// <summary>Commands that open the scan screen and show TARGET a printed mark of ID.</summary>
    public static string Scan(string target, int id, bool inverted = false) =>
        $"wait 1\nclick ScanButton\nwait 1.2\ncamera {MarkImage.Write(MarkImage.Columns(id), inverted)}\nfound {target}\nwait 3\n";

    /// <summary>
    /// Path of the English category list's content; every category row and its playlist rows are
    /// dumped or clicked beneath it.
    /// </summary>
    const string Categories = "Scene/Canvas/PlaylistCategories/EnglishList/Content";

    /// <summary>A right swipe, and time for the side menu to open.</summary>
    public const string OpenSideMenu = "swipe 100 900 700 900\nwait 0.8\n";

    [Fact]
    public void StartShowsTheLandingPageAndRefreshesArtistsOnline()
    {
        // A fresh data directory has nothing unlocked, so the Recently Unlocked row is absent. The
        // playlist table is fetched from the web, and each row's artists come through as one
        // quoted field, commas included, or as an empty string.
        string output = Host.Run($"wait 1.5\ndump Scene/Canvas/LandingPage\nclick PlaylistsButton\nwait 1.5\nclick {Categories}/Sun's Out Category\nwait 1\ndump {Categories}\n");
        Assert.Contains("dump: Scene/Canvas/LandingPage/ScanButton", output);
        Assert.Contains("web: GET /www.playlists.example/data/Playlists_Data.csv -> 200", output);
        Assert.Contains("Sun's Out Playlists/Summer Hits/Artists \"Sunny & The Waves,DJ Noon\"", output);
        Assert.Contains("Sun's Out Playlists/Vanilla Chill/Artists \"\"", output);
        Assert.DoesNotContain("Recently Unlocked Category", output);
    }

    [Fact]
    public void ScreensWipeOnlyOnceWithinTheGuardAndReportTheirTime()
    {
        // PlaylistsButton and InstructionsButton are clicked with no wait between them, so the
        // second click lands inside the transition guard. The asserts expect the instructions
        // screen never to open and the categories screen to stay, with its back button then
        // leading home and on to the scan screen.
        string output = Host.Run("wait 1.5\nclick PlaylistsButton\nclick InstructionsButton\nwait 1.2\ndump Scene/Canvas/Instructions\ndump Scene/Canvas/LandingPage\ndump Scene/Canvas/PlaylistCategories/BackButton\n" +
                                 "click Scene/Canvas/PlaylistCategories/BackButton\nwait 1.2\nclick ScanButton\nwait 1.2\ndump Scene/Canvas/TargetScreen/BackButton\n");
        Assert.Contains("dump: Scene/Canvas/Instructions is not active", output);
        Assert.Contains("dump: Scene/Canvas/LandingPage is not active", output);
        Assert.Contains("dump: Scene/Canvas/PlaylistCategories/BackButton", output);
        // Leaving a screen reports it once, with whole seconds on that screen in value, here 1 for
        // each. Screen names are matched exactly as the app logs them.
        Assert.Contains("firebase: event Current_Screen Screen_Name=LandingPage value=1", output);
        Assert.Contains("firebase: event Current_Screen Screen_Name=PlaylistCatergories value=1", output);
        Assert.Contains("ad-pixel: https://pixel.admath.example/event/img?mt_id=<MEDIAMATH_SCAN_EVENT_ID>&v2=LandingPage", output);
        Assert.Contains("dump: Scene/Canvas/TargetScreen/BackButton", output);
    }

    [Fact]
    public void SideMenuOpensOnARightSwipeAndClosesOnALeftOneOrItsButtons()
    {
        // Each dump line is compared whole, so an open menu counts once, by its Home text line,
        // and a closed one by its not-active line.
        const string open = "dump: Scene/Canvas/SideMenu/MenuBackground/HomeIcon/Text \"Home\"", closed = "dump: Scene/Canvas/SideMenu is not active";
        // Five dumps follow a right swipe, a left swipe, a click on SideOutMenu, a click on
        // CloseIcon, and a right swipe made on the instructions screen; two of them must find the
        // menu open and three closed.
        string output = Host.Run("wait 1\nswipe 100 900 700 900\nwait 0.8\ndump Scene/Canvas/SideMenu\nswipe 700 900 100 900\nwait 0.8\ndump Scene/Canvas/SideMenu\n" +
                                 "click SideOutMenu\nwait 0.8\ndump Scene/Canvas/SideMenu\nclick CloseIcon\nwait 0.8\ndump Scene/Canvas/SideMenu\n" +
                                 "click InstructionsButton\nwait 1.2\nswipe 100 900 700 900\nwait 0.8\ndump Scene/Canvas/SideMenu\n");
        Assert.Equal(2, output.Split('\n').Count(l => l == open));
        Assert.Equal(3, output.Split('\n').Count(l => l == closed));
    }

    [Fact]
    public void AMarkReadTwiceUnlocksItsPlaylistAndMovesToTheBottle()
    {
        // The categories screen is visited and left before the scan. After the scan the target is
        // lost, and the side menu leads back to the playlists, where Recently Unlocked is opened.
        string output = Host.Run("wait 1\nclick PlaylistsButton\nwait 1.2\nclick Scene/Canvas/PlaylistCategories/BackButton\n" + Scan("Bottle_Classic", 4851) +
            $"dump Scene/Canvas/SingleBottle/PlaylistTitle\nlost Bottle_Classic\n{OpenSideMenu}click PlaylistsIcon\nwait 1.2\n" +
            $"click {Categories}/Recently Unlocked Category\nwait 1\ndump {Categories}\n");
        // A confirmed read of 4851 is reported to each analytics sink with the playlist name, and
        // the analytics label also carries the ID. The playlist page is then fetched and the AR
        // screen is reported.
        Assert.Contains("analytics: event category=First Bottle Scanned action=BottleType = Coke Red label=Playlist = Summer Hits 4851", output);
        Assert.Contains("firebase: event Scan Playlist_Name=Summer Hits Bottletype=Coke Red", output);
        Assert.Contains("ad-pixel: https://pixel.admath.example/event/img?mt_id=1154493&v4=Summer+Hits", output);
        Assert.Contains("web: GET /open.spotify.com/playlist/summerhits -> 200", output);
        Assert.Contains("analytics: screen AR Screen", output);
        Assert.Contains("dump: Scene/Canvas/SingleBottle/PlaylistTitle \"Summer Hits\"", output);
        // The lists built before the scan take the new playlist in.
        Assert.Contains($"dump: {Categories}/Recently Unlocked Category/Unlocked \"1/1\"", output);
        Assert.Contains($"dump: {Categories}/Playlists - EN/Recently Unlocked Playlists/Summer Hits/Badge sprite=BadgeUnlocked", output);
        // Sun's Out holds two playlists, one now unlocked, hence 1/2; Recently Unlocked holds only
        // the new one, hence 1/1.
        Assert.Contains($"dump: {Categories}/Sun's Out Category/Unlocked \"1/2\"", output);

        // A camera facing the bottle from behind swaps the quad's corners on screen; the mark is read all the same.
        string turned = Host.Run("pose ARCamera 0 0 0 180\npose Bottle_Sprite 0 0 -10 180\n" + Scan("Bottle_Sprite", 6783));
        Assert.Contains("firebase: event Scan Playlist_Name=Dance Floor Bottletype=Sprite", turned);
    }

    [Fact]
    public void LoadingAPlaylistFetchesEachTrackOrReportsAFailedPage()
    {
        // Tapping 540,1653 on the bottle screen opens the details, which load all four tracks of
        // the playlist: each track gets one track request and one album image request.
        string output = Host.Run(Scan("Bottle_Classic", 4851) + "tap 540 1653\nwait 1.5\ndump Scene/Canvas/PlaylistDetails/SongList/Songs\n");
        foreach (int n in new[] { 1, 2, 3, 4 })
        {
            Assert.Contains($"web: GET /track-api.example/prod/summerhits{n} -> 200", output);
            Assert.Contains($"Names/Title \"SUMMERHITS SONG {n}\"", output);
        }
        Assert.Equal(4, Host.Lines(output, "web: GET /i.scdn.example/image/summerhits-album").Length);

        // Mark 2501 names a playlist whose page answers 404. The page is requested twice, both
        // requests fail, and no AR screen event is logged.
        string failed = Host.Run(Scan("Bottle_Classic", 2501));
        Assert.Equal(2, Host.Lines(failed, "web: GET /open.spotify.com/playlist/retired -> 404").Length);
        Assert.DoesNotContain("analytics: screen AR Screen", failed);
    }

    [Fact]
    public void PlaybackPlaysPausesSkipsWithWrapAndLockAndMovesOnAtTheEnd()
    {
        // Taps at y 267 hit the bottle screen's controls: 401 starts or resumes, 124 goes back,
        // 956 skips forward and 679 pauses, as the expected audio order bears out.
        string output = Host.Run(Scan("Bottle_Classic", 4851) +
            "tap 401 267\nwait 1\ndump Scene/Canvas/SingleBottle/ProgressBar\ntap 124 267\nwait 0.5\ntap 956 267\ntap 956 267\nwait 0.5\n" +
            "tap 679 267\nwait 0.3\ntap 401 267\nwait 0.3\ntap 679 267\nwait 0.3\ntap 956 267\nwait 0.5\ntap 401 267\nwait 3.5\ndump Scene/Canvas/SingleBottle/TrackText\ntap 540 1653\nwait 0.6\ndump Scene/Canvas/PlaylistDetails/SongText\n" +
            "lost Bottle_Classic\n" + OpenSideMenu + "click ScanIcon\nwait 1\n");
        // Each audio line ends in an " at " part, which is cut off here so that only the action
        // and the track are compared, in order.
        string[] audio = Host.Lines(output, "audio: ").Select(l => l.Substring(0, l.IndexOf(" at "))).ToArray();
        // Traced: going back from song 1 wraps to song 4; the two quick forward taps give one
        // skip, wrapping from 4 to 1, with the second refused by the lock; a skip while paused
        // stops song 1 and plays song 2; song 2 ends during the 3.5 s wait and song 3 starts on
        // its own; leaving for the scan screen stops song 3.
        Assert.Equal(new[] {
            "audio: play summerhits1", "audio: stop summerhits1", "audio: play summerhits4", "audio: stop summerhits4", "audio: play summerhits1",
            "audio: pause summerhits1", "audio: resume summerhits1", "audio: pause summerhits1", "audio: stop summerhits1", "audio: play summerhits2",
            "audio: end summerhits2", "audio: play summerhits3",
            "audio: stop summerhits3" }, audio);
        // After one second of song 1, the bar's fill must read between 0.01 and 0.99, so it has
        // moved but not finished.
        Assert.Matches("dump: Scene/Canvas/SingleBottle/ProgressBar fill=0\\.(0[1-9]|[1-9][0-9])", output);
        Assert.Contains("dump: Scene/Canvas/SingleBottle/TrackText \"SUMMERHITS SONG 3\"", output);
        // The details opened from the bottle show the same current song 3 as the bottle screen's
        // track text.
        Assert.Contains("dump: Scene/Canvas/PlaylistDetails/SongText \"SUMMERHITS SONG 3\"", output);
    }

    [Fact]
    public void PlaylistsScreenBuildsBothLanguagesWithCountsAndDropdowns()
    {
        // A data directory shared by two runs: the prefs written here and the unlock made by the
        // first run are both read by the second.
        string dataDir = Host.NewDataDir();
        // An unlock kept from an older table, whose ID no playlist has now, gets no row and no count.
        File.WriteAllText(Path.Combine(dataDir, "playerprefs.json"), "{\"hasUpgradedTo2017\":\"TRUE\",\"playlists\":\"99999\"}");
        // This run only scans 6783 into the shared directory, after visiting the playlists screen;
        // its output is not checked.
        Host.Run("wait 1\nclick PlaylistsButton\nwait 1.2\nclick Scene/Canvas/PlaylistCategories/BackButton\n" + Scan("Bottle_Sprite", 6783), dataDir);
        // Dance Party is clicked twice: the first click shows its playlists, and the second hides
        // them again, as the two dumps expect. Switching to the French tab then hides the English
        // list.
        string output = Host.Run($"wait 1\nclick PlaylistsButton\nwait 1.2\ndump {Categories}\nclick {Categories}/Dance Party Category\nwait 1\n" +
            $"dump {Categories}/Playlists - EN/Dance Party Playlists\nclick {Categories}/Dance Party Category\nwait 1.2\ndump {Categories}/Playlists - EN/Dance Party Playlists\n" +
            "click FrenchTab\nwait 0.5\nclick Scene/Canvas/PlaylistCategories/FrenchList/Content/Sous le soleil Category\nwait 1\n" +
            "dump Scene/Canvas/PlaylistCategories/FrenchList/Content\ndump Scene/Canvas/PlaylistCategories/EnglishList\n", dataDir);
        Assert.Contains($"dump: {Categories}/Recently Unlocked Category/Unlocked \"1/1\"", output);
        // Dance Party has two playlists, one of them unlocked. Sun's Out shows 0/2 because nothing
        // in it was scanned. The stale 99999 adds neither a row nor a count, so Recently Unlocked
        // stays 1/1.
        Assert.Contains($"dump: {Categories}/Dance Party Category/Unlocked \"1/2\"", output);
        Assert.Contains($"dump: {Categories}/Sun's Out Category/Unlocked \"0/2\"", output);
        Assert.Contains($"dump: {Categories}/Squad Up Category/Title \"SQUAD UP\"", output);
        Assert.Contains($"dump: {Categories}/Playlists - EN/Dance Party Playlists/Dance Floor/Badge sprite=BadgeUnlockedSprite", output);
        Assert.Contains($"dump: {Categories}/Playlists - EN/Dance Party Playlists is not active", output);
        Assert.Contains("FrenchList/Content/Party de danse Category/Unlocked \"0/1\"", output);
        Assert.Contains("FrenchList/Content/Playlists - FR/Sous le soleil Playlists/Tubes de l'été/Title \"TUBES DE L'ÉTÉ\"", output);
        Assert.Contains("dump: Scene/Canvas/PlaylistCategories/EnglishList is not active", output);
    }

    [Fact]
    public void AnUnlockedPlaylistPlaysFromTheListAndALockedOneSendsToTheScan()
    {
        // The first run unlocks 6783, Dance Floor. In the second run, the still-locked Cherry
        // Beats sends the user to the scan screen, while Dance Floor plays its first track and
        // opens the details.
        string dataDir = Host.NewDataDir();
        Host.Run(Scan("Bottle_Sprite", 6783), dataDir);
        string output = Host.Run($"wait 1\nclick PlaylistsButton\nwait 1.2\nclick {Categories}/Dance Party Category\nwait 1\n" +
            $"click {Categories}/Playlists - EN/Dance Party Playlists/Cherry Beats\nwait 1.2\ndump Scene/Canvas/TargetScreen/BackButton\n" +
            OpenSideMenu + "click PlaylistsIcon\nwait 1.2\n" +
            $"click {Categories}/Dance Party Category\nwait 1\nclick {Categories}/Playlists - EN/Dance Party Playlists/Dance Floor\nwait 2\ndump Scene/Canvas/PlaylistDetails/SongText\n", dataDir);
        Assert.Contains("dump: Scene/Canvas/TargetScreen/BackButton", output);
        Assert.Contains("audio: play dancefloor1", output);
        Assert.Contains("dump: Scene/Canvas/PlaylistDetails/SongText \"DANCEFLOOR SONG 1\"", output);
    }

    [Fact]
    public void DetailsListTheSongsHighlightTheCurrentOneAndOpenSpotify()
    {
        // Song rows are clones of one row, addressed by index from 0, so [1] is the second song.
        const string rows = "Scene/Canvas/PlaylistDetails/SongList/Songs/SongRow(Clone)";
        // After row [1] is played, the details are dumped, paused and resumed with their buttons,
        // and the playlist is opened outside the app. The details are then left and reopened
        // before row [0] is tapped.
        string output = Host.Run(Scan("Bottle_Sprite", 6783) + $"tap 540 1653\nwait 1.5\nclick {rows}[1]\nwait 1\ndump Scene/Canvas/PlaylistDetails\n" +
            "click PauseButton\nwait 0.3\ndump Scene/Canvas/PlaylistDetails/PlayButton\nclick PlayButton\nwait 0.3\nclick SpotifyButton\n" +
            "click Scene/Canvas/PlaylistDetails/BackButton\nwait 1\ntap 540 1653\nwait 1.5\nclick " + rows + "[0]\nwait 0.5\n");
        Assert.Contains($"dump: {rows}/PlayingIcon", output);
        Assert.Contains("dump: Scene/Canvas/PlaylistDetails/SongText \"DANCEFLOOR SONG 2\"", output);
        // The header takes the scanned bottle's colour, the same RGBA that the scan screen's
        // bottom button takes after this unlock in the theme test.
        Assert.Contains("dump: Scene/Canvas/PlaylistDetails/Header color=RGBA(23, 160, 83, 255)", output);
        Assert.Contains("dump: Scene/Canvas/PlaylistDetails/AlbumArt sprite=https://i.scdn.example/image/dancefloor-album0/300", output);
        Assert.Contains("dump: Scene/Canvas/PlaylistDetails/PlayButton", output);
        Assert.Contains("audio: pause dancefloor2", output);
        Assert.Contains("audio: resume dancefloor2", output);
        Assert.Contains("open-url: https://open.spotify.com/playlist/dancefloor", output);
        // The second layout reuses the rows: one tap still plays and logs the song once.
        Assert.Single(Host.Lines(output, "analytics: event category=Playlist Played action=Playlist = Dance Floor 6783 label=Track = Dancefloor Song 1"));
    }

    [Fact]
    public void TheBottleScreenTakesTapsGazeTwistAndTheSlideToDetails()
    {
        // After song 1 starts, clicking ARPlay and then ARPause pauses it. Turning the camera to
        // -17 and back, then turning the bottle from 52 to 75, each change the song, so the two
        // TrackText dumps are expected to read song 4 and song 1.
        string output = Host.Run(Scan("Bottle_Classic", 4851) +
            "tap 401 267\nwait 1\nclick ARPlay\nwait 0.3\nclick ARPause\nwait 0.3\ndump Scene/Canvas/SingleBottle/ARPlay\n" +
            "dump Scene/ARWorld/AlbumPanel_GLeft\npose ARCamera 0 0 0 -17\nwait 0.3\npose ARCamera 0 0 0 0\nwait 2.5\ndump Scene/Canvas/SingleBottle/TrackText\ndump Scene/ARWorld/AlbumPanel_GLeft\n" +
            "pose Bottle_Classic 0 0 10 52\nwait 0.2\npose Bottle_Classic 0 0 10 75\nwait 0.5\ndump Scene/Canvas/SingleBottle/TrackText\n" +
            "click FullTracksButton\nwait 1.5\ndump Scene/Canvas/PlaylistDetails/SongList/Songs\nclick Scene/Canvas/PlaylistDetails/BackButton\nwait 1\ndump Scene/Canvas/SingleBottle/FullTracksButton\n");
        Assert.Contains("audio: pause summerhits1", output);
        Assert.Contains("dump: Scene/Canvas/SingleBottle/ARPlay", output);
        Assert.Contains("dump: Scene/Canvas/SingleBottle/TrackText \"SUMMERHITS SONG 4\"", output);
        // The side panels show the neighbours' album art: song 4's before the skip, song 3's after.
        Assert.Equal(new[] { "summerhits-album0", "summerhits-album1" }, Host.Lines(output, "dump: Scene/ARWorld/AlbumPanel_GLeft texture=").Select(l => l.Split('/')[^2]));
        Assert.Contains("analytics: event category=Interface Events action=Twist to Shuffle Play Last", output);
        Assert.Contains("dump: Scene/Canvas/SingleBottle/TrackText \"SUMMERHITS SONG 1\"", output);
        Assert.Contains("Names/Title \"SUMMERHITS SONG 4\"", output);
        Assert.Contains("dump: Scene/Canvas/SingleBottle/FullTracksButton", output);
    }

    [Fact]
    public void LinksAndSharingFollowTheLanguageAndTheInstalledApp()
    {
        // One script serves both runs: the store button, then the side menu's share, contest and
        // terms items.
        const string links = "wait 1\nclick GetSpotifyButton\n" + OpenSideMenu + "click ShareIcon\nclick ContestIcon\nclick TermsIcon\n";
        string english = Host.Run(links);
        // With no installed packages listed, the get button opens the store page in English, and
        // the share text and links name the English site.
        Assert.Contains("open-url: https://play.google.com/store/apps/details?id=com.spotify.music&hl=en", english);
        Assert.Contains("share: subject=The new #PlayABottle bottles", english);
        Assert.Contains("link=playcampaign.example", english);
        Assert.Contains("open-url: http://www.playcampaign.example/contest/", english);
        Assert.Contains("ad-pixel: https://pixel.admath.example/event/img?mt_id=<MEDIAMATH_CONTEST_EVENT_ID>&", english);
        Assert.Contains("open-url: http://www.playcampaign.example/termsofuse/", english);

        // The same script runs with a French phone and with the package the get button looks for
        // installed. The get button then opens that app's page instead of the store, and the
        // contest, terms and share links move to the French site.
        string french = Host.Run(links, null, "", ("PHONE_LANGUAGE", "French"), ("INSTALLED_PACKAGES", "com.spotify.music"));
        Assert.Contains("open-url: https://open.spotify.com/", french);
        Assert.Contains("link=ecoutecampagne.example", french);
        Assert.Contains("open-url: http://www.ecoutecampagne.example/contest/", french);
        Assert.Contains("open-url: http://www.ecoutecampagne.example/conditionsdutilisation/", french);
    }

    [Fact]
    public void TheBrandDataSetIsTrackedUntilTheScanScreenIsLeft()
    {
        // The logo target is found on the landing page, where its BrandLogo clone appears. After
        // the scan screen is left, the logo is lost and found again; then the scan screen is
        // reopened and the logo is found once more.
        string output = Host.Run("wait 1\nfound CokeClassicLogo\ndump Scene/Managers/CokeClassicLogo\nclick ScanButton\nwait 1.2\nclick Scene/Canvas/TargetScreen/BackButton\nwait 1.2\n" +
                                 "lost CokeClassicLogo\nfound CokeClassicLogo\nclick ScanButton\nwait 1.2\nfound CokeClassicLogo\n");
        Assert.Contains("dump: Scene/Managers/CokeClassicLogo/BrandLogo(Clone)", output);
        // Exactly one of the two later finds must be refused by the host as outside any active
        // data set.
        Assert.Single(Host.Lines(output, "host: target CokeClassicLogo is not in an active data set or its tracker is stopped"));
    }

    [Fact]
    public void TimeOnAScreenAndAPlaylistLeavesOutPausedTime()
    {
        // Losing the bottle leaves only the screen and playlist clocks running. Pause and resume
        // put the app in the background for 4 s, back then leaves the bottle screen, and quit ends
        // the run.
        string output = Host.Run(Scan("Bottle_Classic", 4851) + "lost Bottle_Classic\npause\nwait 4\nresume\nwait 1\nclick Scene/Canvas/SingleBottle/BackButton\nwait 1.2\nquit\n");
        // Reads the number after the prefix; Single fails unless the event was logged exactly
        // once.
        int Seconds(string prefix) => int.Parse(Host.Lines(output, prefix).Single().Substring(prefix.Length));
        // About 4 s on the screen and the playlist, with the 4 s in the background left out.
        Assert.InRange(Seconds("firebase: event Current_Screen Screen_Name=SingleBottle value="), 2, 5);
        // The 3 s wait after the find plus 1 s after resuming gives roughly 4. The range 2 to 5
        // allows for timing, and counting the paused 4 s as well would push the value past 5.
        Assert.InRange(Seconds("firebase: event Time_Spent_on_Playlist Playlist_Name=Summer Hits value="), 2, 5);
        Assert.Contains("firebase: event Current_Screen Screen_Name=TargetScreen value=", output);
    }

    [Fact]
    public void TheSpotifyTestScreenLoadsTheSelectedPlaylistAndDrivesIt()
    {
        // Started with --spotify-test, the app shows its test screen. The script loads, plays,
        // skips forward and back, pauses, stops, plays again and unloads, then selects option 2
        // and loads and plays once more.
        string output = Host.Run("wait 1\ndump Scene/SpotifyTest/PlaylistDropdown\nclick Load\nwait 1.5\nclick Play\nwait 1\nclick Skip\nwait 0.5\nclick Back\nwait 0.5\n" +
                                 "click Pause\nclick Stop\nclick Play\nwait 0.3\ndump Scene/SpotifyTest\nclick Unload\nwait 0.3\n" +
                                 "select Scene/SpotifyTest/PlaylistDropdown 2\ndump Scene/SpotifyTest/PlaylistDropdown/Caption\nclick Load\nwait 2\nclick Play\nwait 1\ndump Scene/SpotifyTest/Playlist\n", null, "--spotify-test");
        Assert.Contains("dump: Scene/SpotifyTest/PlaylistDropdown options=Summer Hits|Summer Hits|Love Songs|Dance Floor|Road Trip|Workout Mix|Cherry Beats|Vanilla Chill|Retired Mix|Tubes de l'été|Chansons d'amour|Danse|Entraînement", output);
        Assert.Contains("dump: Scene/SpotifyTest/PlaylistDropdown/Caption \"Summer Hits\"", output);
        // Options are indexed from 0, so option 2 is Love Songs. The trace runs: play, skip to
        // song 2, back to song 1, pause, stop, play again, unload stopping it, then the new
        // playlist's first song.
        Assert.Equal(new[] { "audio: play summerhits1", "audio: stop summerhits1", "audio: play summerhits2", "audio: stop summerhits2", "audio: play summerhits1",
                             "audio: pause summerhits1", "audio: stop summerhits1", "audio: play summerhits1", "audio: stop summerhits1", "audio: play lovesongs1" },
            Host.Lines(output, "audio: ").Select(l => l.Substring(0, l.IndexOf(" at "))).ToArray());
        // The test screen shows the title as the track data gives it, not in the capitals the
        // bottle screen uses.
        Assert.Contains("dump: Scene/SpotifyTest/SongTitle \"Summerhits Song 1\"", output);
        Assert.Contains("dump: Scene/SpotifyTest/Artist \"Artist A\"", output);
        Assert.Contains("dump: Scene/SpotifyTest/Playlist \"Summer Hits\"", output);
        Assert.Contains("firebase: event Time_Spent_on_Playlist Playlist_Name=Summer Hits", output);
        // The first playlist's page is fetched once, even though it is played again after Stop.
        Assert.Single(Host.Lines(output, "web: GET /open.spotify.com/playlist/summerhits -> 200"));
        Assert.Contains("dump: Scene/SpotifyTest/PlaylistDropdown/Caption \"Love Songs\"", output);
        Assert.Contains("web: GET /open.spotify.com/playlist/lovesongs -> 200", output);
        Assert.Contains("dump: Scene/SpotifyTest/Playlist \"Love Songs\"", output);
    }

    [Fact]
    public void TheThemeTakesTheColourOfTheLatestUnlockedBottle()
    {
        const string button = "dump Scene/Canvas/TargetScreen/BottomButton\n";
        // The scan screen's bottom button is dumped on the first visit, before any unlock, and
        // again after mark 6783 is read and the scan screen is reopened from the side menu.
        string output = Host.Run($"wait 1\nclick ScanButton\nwait 1.2\n{button}camera {MarkImage.Write(MarkImage.Columns(6783))}\nfound Bottle_Sprite\nwait 3\nlost Bottle_Sprite\n{OpenSideMenu}click ScanIcon\nwait 1.2\n{button}");
        // Two colours in order: the starting colour, then the colour of the bottle just unlocked.
        Assert.Equal(new[] { "dump: Scene/Canvas/TargetScreen/BottomButton color=RGBA(228, 30, 43, 255)", "dump: Scene/Canvas/TargetScreen/BottomButton color=RGBA(23, 160, 83, 255)" },
            Host.Lines(output, "dump: Scene/Canvas/TargetScreen/BottomButton"));
    }
}
