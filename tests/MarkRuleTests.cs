using UnityEngine;
using Type = PlaylistsDataHolder.eBottleType;

/// <summary>
/// Reading a mark: the axes, the base-5 digits, the check column, the reference pattern, mixed
/// cells, and the thresholds and clean-up that come before.
/// </summary>
public class MarkRuleTests
{
    /// <summary>A binarized scan area holding the mark, with a dark margin, as CameraAccess cuts it.</summary>
    internal static byte[,] Area(int[] columns, Func<double, double, bool?> paint = null, int width = 300)
    {
        int height = width / 2;
        double markWidth = 0.98 * width, markHeight = 0.3705263 * markWidth, left = 0.01 * width, bottom = (height - markHeight) / 2;
        var area = new byte[width, height];
        for (int u = 0; u < width; u++)
            for (int v = 0; v < height; v++)
            {
                double x = (u + 0.5 - left) / markWidth, y = (v + 0.5 - bottom) / markHeight;
                bool inside = x >= 0 && x < 1 && y >= 0 && y < 1;
                area[u, v] = (byte)(inside && (paint?.Invoke(x, y) ?? MarkImage.White(columns, x, y)) ? 230 : 20);
            }
        return area;
    }

    /// <summary>The ID the interpreter reports, or null when no axes were found.</summary>
    internal static int? Read(byte[,] area, Type type = Type.redCokeEN)
    {
        int? id = null;
        var holder = new JamMarkDataHolder();
        new JamMarkAxesExtractor().startAnalysis(area, 1, (time, origin, xEnd, yEnd, bottle, quad) =>
        {
            holder.setData(area, origin, xEnd, yEnd, bottle);
            new JamMarkInterpreter().startAnalysis(holder, time, (t, playlist, q) => id = playlist, bottle, quad);
        }, type, null);
        return id;
    }

    [Fact]
    public void AMarkReadsAsItsBaseFiveDigitsAroundTheCheckColumn()
    {
        Assert.Equal(new[] { 1, 2, 3, 1, 4, 0, 1 }, MarkImage.Columns(4851));
        Assert.Equal(4851, Read(Area(MarkImage.Columns(4851))));
        Assert.Null(Read(new byte[300, 150]));
    }

    [Fact]
    public void MarksThatBreakARuleAreRejected()
    {
        int[] wrongCheck = MarkImage.Columns(4851);
        wrongCheck[3] = (wrongCheck[3] + 1) % 5;
        Assert.Equal(-1, Read(Area(wrongCheck)));
        // Sum 9 gives check 4, but only the check column is all white.
        Assert.Equal(-1, Read(Area(new[] { 1, 2, 3, 4, 0, 1, 2 })));
        int[] columns = MarkImage.Columns(4851);
        Assert.Equal(-1, Read(Area(columns, (x, y) => x > 0.30 && x < 0.41 && y < 0.17 ? false : MarkImage.White(columns, x, y))));
    }

    [Fact]
    public void TheReferencePatternIsAcceptedThoughItsChecksumFails()
    {
        int[] reference = { 0, 4, 4, 1, 4, 4, 3 };
        Assert.NotEqual(reference[3], (reference.Sum() - reference[3]) % 5);
        Assert.Equal(3123, Read(Area(reference)));
    }

    [Fact]
    public void AMixedCellStopsTheReadAndIsNeverTakenForAnotherID()
    {
        // Column 4 reads 0 whatever its row 3 cell holds, so only the mixed check can reject it.
        int[] columns = { 1, 2, 3, 0, 0, 4, 0 };
        columns[3] = (columns.Sum() - columns[3]) % 5;
        double left = 4 * 0.145865 + 0.0624;
        var area = Area(columns, (x, y) => x >= 4 * 0.145865 && x < 4 * 0.145865 + 0.1248 && y >= 3 * 0.20625 && y < 3 * 0.20625 + 0.175 ? x >= left : MarkImage.White(columns, x, y), 2000);
        int expected = ((((1 * 5 + 2) * 5 + 3) * 5 + 0) * 5 + 4) * 5 + 0;
        Assert.Equal(expected, Read(Area(columns)));
        var reads = Enumerable.Range(0, 30).Select(_ => Read(area)).ToList();
        Assert.Contains(-1, reads);
        Assert.All(reads, r => Assert.True(r == -1 || r == expected));
    }

    [Fact]
    public void TheWhiteThresholdIsMidRangeUnlessTheContrastIsLow()
    {
        var area = new byte[,] { { 60, 100 }, { 200, 130 }, { 100, 90 }, { 230, 230 } };
        Assert.Equal(130, JamMarkDataHolder.getWhiteColorThreshold(area, 0, 3));
        Assert.Equal(255, JamMarkDataHolder.getWhiteColorThreshold(new byte[,] { { 100, 110 }, { 120, 130 } }));
    }

    [Fact]
    public void CleanUpBinarizesEachBandAndClearsSpecksAtTheBottom()
    {
        Engine.Start();
        var access = new GameObject("CameraAccess").AddComponent<CameraAccess>();
        var area = new byte[40, 20];
        for (int u = 0; u < 40; u++) for (int v = 0; v < 20; v++) area[u, v] = (byte)(u < 4 ? 100 + (v % 2) * 10 : (v > 5 ? 220 : 30));
        area[25, 0] = 220; area[26, 1] = 220;
        typeof(CameraAccess).GetMethod("cleanupImage", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(access, new object[] { area });
        // Each band is cut at its own threshold, at most 210, so a dim band with little contrast
        // goes black; lines of a few white pixels from the bottom go black up to the first line
        // with more than 12.
        Assert.Equal(0, area[1, 10]);
        Assert.Equal(0, area[25, 0]);
        Assert.Equal(0, area[26, 1]);
        Assert.Equal(0, area[30, 3]);
        Assert.Equal(255, area[30, 10]);
        UnityEngine.Object.DestroyImmediate(access.gameObject);
    }

    [Fact]
    public void TheDispatcherConfirmsAMarkReadTwiceHalfASecondApart()
    {
        Engine.Start();
        var managers = new GameObject("Managers");
        managers.SetActive(false);
        managers.AddComponent<PlaylistsDataHolder>();
        managers.AddComponent<SpotifyManager>();
        var vuforia = managers.AddComponent<CLVuforiaManager>();
        managers.SetActive(true);
        var detected = new List<int>();
        vuforia.onPlaylistDetected += detected.Add;
        byte[,] summer = Area(MarkImage.Columns(4851)), workout = Area(MarkImage.Columns(10112));
        void Frame(byte[,] area, int sleep) { Thread.Sleep(sleep); JamMarkDispatcher.instance.startAnalysis(area, Type.redCokeEN, null, null); }

        Frame(summer, 300);   // first read
        Frame(summer, 300);   // read again, but not half a second after the first
        Assert.Empty(detected);
        Frame(summer, 300);
        Assert.Equal(new[] { 4851 }, detected);
        Frame(workout, 300);
        Frame(summer, 600);   // a different read becomes the one to confirm
        Frame(workout, 600);
        Assert.Equal(new[] { 4851 }, detected);
        Frame(workout, 600);
        Assert.Equal(new[] { 4851, 10112 }, detected);
        UnityEngine.Object.DestroyImmediate(managers);
    }
}
