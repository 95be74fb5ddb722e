// Stand-in for Unity's assets, storage, network, media and device types (Resources, TextAsset,
// Texture2D, Sprite, PlayerPrefs, Application, WWW, AudioClip, AudioSource, AndroidJavaObject).
// Settings, all environment variables: APP_RESOURCES (resources folder), APP_DATA_DIR
// (persistentDataPath), WEB_STANDIN (base URL every WWW request goes to), PHONE_LANGUAGE (the
// phone's language), INSTALLED_PACKAGES (Android packages installed, comma-separated).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        public string text { get; }
        public TextAsset(byte[] data) { text = Encoding.UTF8.GetString(data); }
    }

    public enum TextureFormat { Alpha8 = 1, RGBA32 = 4 }

    public class Texture2D : Texture
    {
        Color32[] pixels;
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, false) { }
        /// <summary>
        /// The format and mipChain arguments are ignored here, so every texture holds RGBA32
        /// pixels; Unity keeps the format it is given.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) => Resize(width, height);
        void Resize(int w, int h) { width = w; height = h; pixels = new Color32[w * h]; }

        /// <summary>
        /// Out-of-range coordinates are always clamped to the edge here, whereas Unity clamps or
        /// repeats them according to the texture's wrap mode.
        /// </summary>
        public Color GetPixel(int x, int y) => pixels[Math.Clamp(y, 0, height - 1) * width + Math.Clamp(x, 0, width - 1)];
        public void SetPixel(int x, int y, Color c) { if (x >= 0 && y >= 0 && x < width && y < height) pixels[y * width + x] = c; }
        public Color32[] GetPixels32() => (Color32[])pixels.Clone();
        /// <summary>Nothing to upload without a GPU: the pixels are already the texture.</summary>
        public void Apply() { }

        /// <summary>Decodes PNG or JPEG; row 0 is the bottom row, as in Unity.</summary>
        public bool LoadImage(byte[] data, bool markNonReadable = false)
        {
            try
            {
                var img = StbImageSharp.ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
                Resize(img.Width, img.Height);
                for (int y = 0; y < height; y++)
                    for (int x = 0; x < width; x++)
                    {
                        int i = ((height - 1 - y) * width + x) * 4;
                        pixels[y * width + x] = new Color32(img.Data[i], img.Data[i + 1], img.Data[i + 2], img.Data[i + 3]);
                    }
                return true;
            }
            catch (Exception) { return false; }
        }

        public byte[] EncodeToPNG()
        {
            var raw = new byte[width * height * 4];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    Color32 c = pixels[y * width + x];
                    int i = ((height - 1 - y) * width + x) * 4;
                    raw[i] = c.r; raw[i + 1] = c.g; raw[i + 2] = c.b; raw[i + 3] = c.a;
                }
            using var stream = new MemoryStream();
            new StbImageWriteSharp.ImageWriter().WritePng(raw, width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream);
            return stream.ToArray();
        }

        /// <summary>One byte a pixel, as the Alpha8 textures the scripts fill.</summary>
        public void LoadRawTextureData(byte[] data)
        {
            // Every format is read as one byte a pixel, stored as white with that byte as alpha;
            // data that is too short leaves the remaining pixels unchanged, where Unity throws.
            for (int i = 0; i < pixels.Length && i < data.Length; i++) pixels[i] = new Color32(255, 255, 255, data[i]);
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) =>
            new Sprite { texture = texture ?? throw new ArgumentNullException(nameof(texture)), name = texture.name };
    }

    public static class Resources
    {
        static string Folder => Environment.GetEnvironmentVariable("APP_RESOURCES") ?? Path.Combine(AppContext.BaseDirectory, "Resources");

        public static Object Load(string name) => Load(name, typeof(Object));
        public static T Load<T>(string name) where T : Object => Load(name, typeof(T)) as T;

        static Object Load(string name, Type type)
        {
            // Only files directly in the folder match, by name without extension, so a name with
            // folders in it never matches, unlike Unity, which loads by a path under Resources.
            string file = Directory.Exists(Folder) ? Directory.GetFiles(Folder).FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == name) : null;
            if (file == null) return null;
            byte[] data = File.ReadAllBytes(file);
            if (Path.GetExtension(file) == ".png" || Path.GetExtension(file) == ".jpg")
            {
                var tex = new Texture2D(2, 2) { name = name };
                tex.LoadImage(data);
                return type == typeof(Sprite) ? Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), Vector2.one * 0.5f) : (Object)tex;
            }
            return type == typeof(Sprite) || type == typeof(Texture2D) ? null : new TextAsset(data) { name = name };
        }

        public static void UnloadAsset(Object asset) { if (asset != null) asset.destroyed = true; }
        public static void UnloadUnusedAssets() => GC.Collect();
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, string> values;
        static string FilePath => Path.Combine(Application.persistentDataPath, "playerprefs.json");
        static Dictionary<string, string> Values => values ??= File.Exists(FilePath)
            ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath)) : new Dictionary<string, string>();
        /// <summary>
        /// Each change rewrites the whole file at once, while Unity keeps changes in memory until
        /// PlayerPrefs.Save or quitting.
        /// </summary>
        static void Save() => File.WriteAllText(FilePath, JsonSerializer.Serialize(Values));

        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static void DeleteKey(string key) { Values.Remove(key); Save(); }
        public static void SetString(string key, string value) { Values[key] = value; Save(); }
        public static string GetString(string key, string fallback = "") => Values.TryGetValue(key, out string v) ? v : fallback;
    }

    public enum RuntimePlatform { OSXEditor = 0, WindowsEditor = 7, IPhonePlayer = 8, Android = 11 }
    public enum SystemLanguage { English = 10, French = 14 }

    public static class Application
    {
        /// <summary>
        /// Always Android here, whatever the machine; Unity reports the platform actually running.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.Android;
        public static SystemLanguage systemLanguage =>
            Enum.TryParse(Environment.GetEnvironmentVariable("PHONE_LANGUAGE"), true, out SystemLanguage l) ? l : SystemLanguage.English;
        public static string persistentDataPath
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("APP_DATA_DIR") ?? Path.Combine(AppContext.BaseDirectory, "persistent");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }
        /// <summary>
        /// Only prints the URL; Unity hands it to the system to open.
        /// </summary>
        public static void OpenURL(string url) => Console.WriteLine("open-url: " + url);
    }

    public enum AudioType { UNKNOWN = 0, MPEG = 13 }

    public class AudioClip : Object
    {
        public float length { get; internal set; }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        bool playing, paused;
        public float time { get; set; }
        public bool isPlaying => playing && !paused;
        public AudioSource() { PlayerLoop.audioSources.Add(this); }

        void Say(string what) => Console.WriteLine($"audio: {what} {clip?.name} at {time:F2}s");
        public void Play() { if (clip == null) return; time = 0; playing = true; paused = false; Say("play"); }
        public void Pause() { if (!isPlaying) return; paused = true; Say("pause"); }
        public void UnPause() { if (!playing || !paused) return; paused = false; Say("resume"); }
        public void Stop() { if (!playing) return; Say("stop"); playing = paused = false; time = 0; }

        internal void Advance(float dt)
        {
            if (destroyed) { PlayerLoop.audioSources.Remove(this); return; }
            if (!isPlaying) return;
            time += dt;
            if (time < clip.length) return;
            Say("end");
            playing = false;
            time = 0;
        }
    }

    /// <summary>A real HTTP GET, sent to the stand-in web server named by WEB_STANDIN as
    /// BASE/HOST/PATH?QUERY.</summary>
    public class WWW : IDisposable
    {
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(20) };
        public readonly string url;
        volatile bool done;
        byte[] data = new byte[0];
        string failure;

        public WWW(string url)
        {
            this.url = url;
            string target = url;
            string standIn = Environment.GetEnvironmentVariable("WEB_STANDIN");
            if (!string.IsNullOrEmpty(standIn) && Uri.TryCreate(url, UriKind.Absolute, out Uri u))
                target = standIn.TrimEnd('/') + "/" + u.Host + u.PathAndQuery;
            client.GetAsync(target).ContinueWith(t =>
            {
                if (t.IsFaulted || t.IsCanceled) failure = t.Exception?.GetBaseException().Message ?? "request cancelled";
                else
                {
                    data = t.Result.Content.ReadAsByteArrayAsync().Result;
                    if (!t.Result.IsSuccessStatusCode) failure = (int)t.Result.StatusCode + " " + t.Result.ReasonPhrase;
                }
                done = true;
            });
        }

        public bool isDone => done;
        public string error => done ? failure : null;
        public byte[] bytes => data;
        public string text => Encoding.UTF8.GetString(data);
        public Texture2D texture
        {
            get { var t = new Texture2D(2, 2) { name = url }; t.LoadImage(data); return t; }
        }

        /// <summary>Decodes an MP3 body, so the clip has its real length.</summary>
        public AudioClip GetAudioClip(bool threeD, bool stream, AudioType audioType)
        {
            // The threeD, stream and audioType arguments are ignored and the body is always
            // decoded as MP3, where Unity decodes by the audio type given.
            using var mpeg = new NLayer.MpegFile(new MemoryStream(data));
            var buffer = new float[4096];
            long samples = 0;
            for (int n; (n = mpeg.ReadSamples(buffer, 0, buffer.Length)) > 0;) samples += n;
            return new AudioClip { name = url.Substring(url.LastIndexOf('/') + 1), length = (float)samples / mpeg.Channels / mpeg.SampleRate };
        }

        public static string EscapeURL(string s) => Uri.EscapeDataString(s).Replace("%20", "+");
        public void Dispose() { }
    }

    /// <summary>Only the package-manager calls: an app is installed when INSTALLED_PACKAGES lists it.</summary>
    public class AndroidJavaObject : IDisposable
    {
        protected readonly string className;
        public AndroidJavaObject(string className) { this.className = className; }
        public T Call<T>(string methodName, params object[] args)
        {
            object result;
            if (methodName == "getPackageManager") result = new AndroidJavaObject("android.content.pm.PackageManager");
            else if (methodName == "getLaunchIntentForPackage")
                result = (Environment.GetEnvironmentVariable("INSTALLED_PACKAGES") ?? "").Split(',').Contains((string)args[0])
                    ? new AndroidJavaObject("android.content.Intent") : null;
            else throw new NotSupportedException(className + "." + methodName);
            return (T)result;
        }
        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
        public T GetStatic<T>(string fieldName) =>
            fieldName == "currentActivity" ? (T)(object)new AndroidJavaObject("android.app.Activity") : throw new NotSupportedException(fieldName);
    }
}
