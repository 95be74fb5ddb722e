// Stand-in for the web servers the app calls: the online playlist CSV, the Spotify playlist pages,
// the track API, album art, previews, the data download server and the ad pixel. Requests come as
// /HOST/PATH (the WWW stand-in's form); each one is logged. Pages and JSON are built from a small
// catalogue of playlists and tracks; an unknown playlist, track or file is a 404.
using System.Net;
using System.Text;
using System.Text.Json;

public class WebStandIn : IDisposable
{
    public const string OnlineCsv =
        "Language,Name,Category,Bottle Type,Equalizer ID,Playlist URL,Artists\n" +
        "EN,Summer Hits,Sun's Out,Coke Red,4851,https://open.spotify.com/playlist/summerhits,Sunny &amp; The Waves;DJ Noon\n" +
        "EN,Love Songs,Head Over Heels,Diet Coke,2690,https://open.spotify.com/playlist/lovesongs,The Sweethearts;Rosa &quot;Red&quot; Lane\n" +
        "EN,Dance Floor,Dance Party,Sprite,6783,https://open.spotify.com/playlist/dancefloor,Beat Club;Lime &amp; Light\n" +
        "FR,Tubes de l'été,Sous le soleil,Coke Red,586,https://open.spotify.com/playlist/tubesete,Les Soleils;L&#039;Été\n" +
        "EN,Unknown,Sun's Out,Coke Red,99999,https://open.spotify.com/playlist/unknown,Nobody\n";

    // playlist id -> track count
    static readonly Dictionary<string, int> playlists = new()
    {
        ["summerhits"] = 4, ["lovesongs"] = 2, ["dancefloor"] = 3, ["roadtrip"] = 3, ["workout"] = 3,
        ["cherrybeats"] = 3, ["vanillachill"] = 3, ["tubesete"] = 3, ["chansonsamour"] = 2, ["danse"] = 3, ["entrainement"] = 3,
    };

    static readonly Dictionary<string, string> downloads = new() { ["bottles.json"] = "{\"bottles\":[\"classic\",\"diet\",\"sprite\"]}" };

    readonly HttpListener listener = new();
    readonly string previewPath = Path.Combine(AppContext.BaseDirectory, "preview.mp3");
    public int Port { get; }
    public Action<string> Log = line => Console.WriteLine(line);

    public WebStandIn(int port)
    {
        Port = port;
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        Task.Run(Serve);
    }

    /// <summary>A free port on the loopback address.</summary>
    public static int FreePort()
    {
        var probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    async Task Serve()
    {
        while (listener.IsListening)
        {
            HttpListenerContext context;
            try { context = await listener.GetContextAsync(); } catch { return; }
            // The query string plays no part in choosing the answer.
            var (status, type, body) = Answer(context.Request.Url.AbsolutePath, context.Request.Url.Query);
            Log($"web: GET {context.Request.Url.PathAndQuery} -> {status}");
            context.Response.StatusCode = status;
            context.Response.ContentType = type;
            try { await context.Response.OutputStream.WriteAsync(body); context.Response.Close(); } catch { }
        }
    }

    (int, string, byte[]) Answer(string path, string query)
    {
        string[] p = path.Trim('/').Split('/');
        string host = p[0], last = p[^1];
        (int, string, byte[]) text(string t, string type) => (200, type, Encoding.UTF8.GetBytes(t));
        (int, string, byte[]) missing = (404, "text/plain", Encoding.UTF8.GetBytes("not found"));
        switch (host)
        {
            case "www.playlists.example" when last == "Playlists_Data.csv": return text(OnlineCsv, "text/csv");
            case "open.spotify.com" when p.Length == 3 && p[1] == "playlist" && playlists.ContainsKey(last):
                var page = new StringBuilder("<html><body><h1>" + last + "</h1>");
                for (int i = 1; i <= playlists[last]; i++) page.Append($"<a href=\"https://open.spotify.com/track/{last}{i}\">track {i}</a>\n");
                page.Append($"<a href=\"https://open.spotify.com/track/{last}1\">again</a></body></html>");
                return text(page.ToString(), "text/html");
            // The JSON carries only id, name, artists, album, duration_ms and preview_url, fewer
            // fields than a Spotify track object has.
            case "track-api.example" when Track(last) is object track: return text(JsonSerializer.Serialize(track), "application/json");
            // Art clamps the size to 64 pixels a side, so an image listed as 640 or 300 wide comes
            // back at 64, smaller than the height and width the track JSON gives.
            case "i.scdn.example" when p.Length == 4: return (200, "image/png", Art(p[2], int.Parse(last)));
            // Every preview path returns the same local preview.mp3, whatever track it names.
            case "p.scdn.example": return (200, "audio/mpeg", File.ReadAllBytes(previewPath));
            case "www.downloads.example" when downloads.ContainsKey(last): return text(downloads[last], "application/octet-stream");
            case "pixel.admath.example": return text("", "image/gif");
            default: return missing;
        }
    }

    /// <summary>The track API's JSON for PLAYLIST + number, e.g. summerhits2; null for others.</summary>
    static object Track(string id)
    {
        string list = id.TrimEnd("0123456789".ToCharArray());
        if (!playlists.TryGetValue(list, out int count) || !int.TryParse(id.Substring(list.Length), out int n) || n < 1 || n > count) return null;
        string album = list + "-album" + (n % 2);
        return new
        {
            id,
            name = $"{char.ToUpper(list[0])}{list.Substring(1)} Song {n}",
            artists = new[] { new { name = $"Artist {(char)('A' + n - 1)}" } },
            album = new
            {
                id = album,
                name = $"{list} album {n % 2}",
                images = new[] { 640, 300, 64 }.Select(s => new { url = $"https://i.scdn.example/image/{album}/{s}", height = s, width = s }),
            },
            duration_ms = 180000 + n * 1000,
            preview_url = $"https://p.scdn.example/mp3-preview/{id}",
        };
    }

    /// <summary>A square PNG of one colour taken from the album ID.</summary>
    static byte[] Art(string album, int size)
    {
        size = Math.Clamp(size, 1, 64);
        int h = album.Aggregate(17, (a, c) => a * 31 + c) & 0xffffff;
        var raw = new byte[size * size * 3];
        for (int i = 0; i < raw.Length; i += 3) { raw[i] = (byte)(h >> 16); raw[i + 1] = (byte)(h >> 8); raw[i + 2] = (byte)h; }
        using var stream = new MemoryStream();
        new StbImageWriteSharp.ImageWriter().WritePng(raw, size, size, StbImageWriteSharp.ColorComponents.RedGreenBlue, stream);
        return stream.ToArray();
    }

    public void Dispose() => listener.Close();

    public static void Main(string[] args)
    {
        int port = args.Length > 1 && args[0] == "--port" ? int.Parse(args[1]) : 8765;
        using var server = new WebStandIn(port);
        Console.WriteLine($"web stand-in on http://127.0.0.1:{port}/");
        Thread.Sleep(Timeout.Infinite);
    }
}
