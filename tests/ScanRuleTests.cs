/// <summary>
/// The scan's rules, run from the start: what a frame without a valid mark, the fixed-ID and
/// landmark targets and inverted marks do, and how unlocks are kept.
/// </summary>
public class ScanRuleTests
{
    /// <summary>
    /// Opens the side menu using the shared JobTests script, then taps the scan icon and waits 1.2
    /// seconds so the next scan starts from the scan screen.
    /// </summary>
    const string ScanViaMenu = JobTests.OpenSideMenu + "click ScanIcon\nwait 1.2\n";

    [Fact]
    public void AFrameWithoutAValidMarkUnlocksNothing()
    {
        // The camera frame is written from an all-zero column array before the target is reported
        // found, so the scan reads that frame; the 2.5 second wait gives any unlock time to post
        // before the asserts run.
        string output = Host.Run($"wait 1\nclick ScanButton\nwait 1.2\ncamera {MarkImage.Write(new[] { 0, 0, 0, 0, 0, 0, 0 })}\nfound Bottle_Classic\nwait 2.5\ndump Scene/Canvas/TargetScreen/ScanTitle\n");
        Assert.DoesNotContain("Bottle Scanned", output);
        Assert.DoesNotContain("analytics: screen AR Screen", output);
        // The dump still reaching the scan title shows the run stayed on the target screen rather
        // than moving on.
        Assert.Contains("dump: Scene/Canvas/TargetScreen/ScanTitle", output);
    }

    [Fact]
    public void CherryAndVanillaTargetsPostTheirFixedIDsAndShowTheirFrenchTitles()
    {
        // No camera command is sent, so the IDs 444444 and 555555 come from the targets alone; the
        // tuple sets PHONE_LANGUAGE to French, and the later title dump checks the translated
        // name.
        string output = Host.Run("wait 1\nclick ScanButton\nwait 1.2\nfound Bottle_Cherry\nwait 1.5\ntap 540 1653\nwait 1.5\nclick Scene/Canvas/PlaylistDetails/SongList/Songs/SongRow(Clone)[0]\n" +
            "wait 0.3\ndump Scene/Canvas/PlaylistDetails/PlaylistTitle\nlost Bottle_Cherry\n" + ScanViaMenu + "found Bottle_Vanilla\nwait 1.5\n", null, "", ("PHONE_LANGUAGE", "French"));
        Assert.Contains("label=Playlist = Cherry Beats 444444", output);
        Assert.Contains("dump: Scene/Canvas/PlaylistDetails/PlaylistTitle \"Cerise\"", output);
        Assert.Contains("label=Playlist = Vanilla Chill 555555", output);
    }

    [Fact]
    public void ALandmarkCupShowsTheNoticeWhichHidesAfterEightSeconds()
    {
        const string open = "dump: Scene/Canvas/SideMenu/MenuBackground/HomeIcon/Text \"Home\"";
        // The first swipe comes 0.5 seconds after the scan and should meet the notice; after 7
        // more seconds, about eight in all, the second swipe should open the menu.
        string output = Host.Run(JobTests.Scan("Cup_Landmark", 15011) + "swipe 100 900 700 900\nwait 0.5\ndump Scene/Canvas/SideMenu\nwait 7\nswipe 100 900 700 900\nwait 0.8\ndump Scene/Canvas/SideMenu\n");
        Assert.Contains("label=Playlist = Road Trip 15011", output);
        // Exactly one dump reports the menu inactive and exactly one shows the Home label, so each
        // swipe gives a different result.
        Assert.Single(Host.Lines(output, "dump: Scene/Canvas/SideMenu is not active"));
        Assert.Single(Host.Lines(output, open));
    }

    [Fact]
    public void DietBottlesReadInvertedMarksAndAShorterListHidesTheOldRows()
    {
        const string songs = "dump Scene/Canvas/PlaylistDetails/SongList/Songs\n";
        // The true argument writes the 2690 mark inverted, and the Diet target must still read it.
        string output = Host.Run(JobTests.Scan("Bottle_Classic", 4851) + "tap 540 1653\nwait 1.5\n" + songs + "lost Bottle_Classic\n" + ScanViaMenu +
            $"camera {MarkImage.Write(MarkImage.Columns(2690), true)}\nfound Bottle_Diet\nwait 3\ntap 540 1653\nwait 1.5\n" + songs);
        Assert.Contains("label=Playlist = Love Songs 2690", output);
        string[] rows = Host.Lines(output, "dump: Scene/Canvas/PlaylistDetails/SongList/Songs/SongRow(Clone)/Names/Title");
        // Both song dumps are counted together: four rows from the first list, then two from the
        // second.
        Assert.Equal(new[] { "SUMMERHITS SONG 1", "SUMMERHITS SONG 2", "SUMMERHITS SONG 3", "SUMMERHITS SONG 4", "LOVESONGS SONG 1", "LOVESONGS SONG 2" },
            rows.Select(r => r.Split('"')[1]));
    }

    [Fact]
    public void UnlocksAreKeptOnceAcrossRestartsAndListedNewestFirst()
    {
        // Both runs share this directory, so unlocks from the first run are still there at the
        // restart.
        string dataDir = Host.NewDataDir();
        string first = Host.Run(JobTests.Scan("Bottle_Classic", 4851), dataDir);
        Assert.Single(Host.Lines(first, "analytics: event category=First Bottle Scanned"));
        string second = Host.Run(JobTests.Scan("Bottle_Classic", 4851) + "lost Bottle_Classic\n" + ScanViaMenu +
            $"camera {MarkImage.Write(MarkImage.Columns(6783))}\nfound Bottle_Sprite\nwait 3\nlost Bottle_Sprite\n{JobTests.OpenSideMenu}click PlaylistsIcon\nwait 1.2\n" +
            "click Scene/Canvas/PlaylistCategories/EnglishList/Content/Recently Unlocked Category\nwait 1\ndump Scene/Canvas/PlaylistCategories/EnglishList/Content\n", dataDir);
        Assert.DoesNotContain("First Bottle Scanned", second);
        // Rescanning Classic posts no Bottle Scanned event, so only the new Sprite unlock is
        // logged.
        Assert.Equal(new[] { "analytics: event category=Bottle Scanned action=BottleType = Sprite label=Playlist = Dance Floor 6783" },
            Host.Lines(second, "analytics: event category=Bottle Scanned"));
        Assert.Contains("Recently Unlocked Category/Unlocked \"2/2\"", second);
        // Only badge lines whose sprite is BadgeUnlockedSprite or BadgeUnlocked are kept.
        string[] recent = Host.Lines(second, "dump: Scene/Canvas/PlaylistCategories/EnglishList/Content/Playlists - EN/Recently Unlocked Playlists/").Where(l => l.EndsWith("/Badge sprite=BadgeUnlockedSprite") || l.EndsWith("/Badge sprite=BadgeUnlocked")).ToArray();
        Assert.Equal(2, recent.Length);
        // Sprite was unlocked after Summer Hits, so Dance Floor comes first in the list.
        Assert.Contains("/Dance Floor/", recent[0]);
        Assert.Contains("/Summer Hits/", recent[1]);
    }
}
