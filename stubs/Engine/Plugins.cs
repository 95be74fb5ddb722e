// Stand-ins for the plug-ins src/ calls: SimpleJSON (a thin layer over System.Text.Json),
// GoogleAnalyticsV4 and EventHitBuilder, Firebase.Analytics, NativeShare, MediaPlayerCtrl,
// PlayerPrefsX, DebugConsole and MediaMathController (the ad pixel). The analytics, share, video
// and pixel stand-ins print what they are given; the pixel is also requested from the web stand-in.
using System;
using System.Linq;
using System.Text.Json;
using UnityEngine;

namespace SimpleJSON
{
    /// <summary>A JSON value; a missing key or index reads as a node equal to null.</summary>
    public class JSONNode
    {
        readonly JsonElement element;
        readonly bool exists;
        JSONNode(JsonElement element, bool exists) { this.element = element; this.exists = exists; }
        static readonly JSONNode missing = new JSONNode(default, false);

        public static JSONNode Parse(string json) => new JSONNode(JsonDocument.Parse(json).RootElement.Clone(), true);

        public JSONNode this[string key] =>
            exists && element.ValueKind == JsonValueKind.Object && element.TryGetProperty(key, out JsonElement v) ? new JSONNode(v, true) : missing;
        public JSONNode this[int index] =>
            exists && element.ValueKind == JsonValueKind.Array && index >= 0 && index < element.GetArrayLength() ? new JSONNode(element[index], true) : missing;

        /// <summary>
        /// A number held as a string reads as 0 here, unlike SimpleJSON, whose AsInt parses the
        /// string's text. A fraction is cut toward zero, so 2.9 gives 2.
        /// </summary>
        public int AsInt => exists && element.ValueKind == JsonValueKind.Number ? (int)element.GetDouble() : 0;

        /// <summary>The value as JSON text: a string keeps its quotes.</summary>
        public override string ToString() =>
            !exists ? "" : element.ValueKind == JsonValueKind.String ? "\"" + element.GetString() + "\"" : element.GetRawText();

        public static bool operator ==(JSONNode a, object b)
        {
            bool aNull = a is null || !a.exists || a.element.ValueKind == JsonValueKind.Null;
            if (b is null) return aNull;
            if (b is string s) return !aNull && a.element.ValueKind == JsonValueKind.String && a.element.GetString() == s;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(JSONNode a, object b) => !(a == b);
        public override bool Equals(object obj) => this == obj;
        public override int GetHashCode() => exists ? element.GetRawText().GetHashCode() : 0;
    }
}

namespace Firebase.Analytics
{
    public class Parameter
    {
        internal readonly string text;
        public Parameter(string name, string value) { text = name + "=" + value; }
        public Parameter(string name, long value) { text = name + "=" + value; }
    }

    public static class FirebaseAnalytics
    {
        public const string ParameterValue = "value";
        public static void LogEvent(string name, params Parameter[] parameters) =>
            Console.WriteLine("firebase: event " + name + " " + string.Join(" ", parameters.Select(p => p.text)));
        /// <summary>
        /// Only the screen name is printed here and the screen class is ignored, unlike Firebase,
        /// which records both.
        /// </summary>
        public static void SetCurrentScreen(string screenName, string screenClass) => Console.WriteLine("firebase: screen " + screenName);
    }
}

public class EventHitBuilder
{
    internal string category, action, label;
    internal long value;
    public EventHitBuilder SetEventCategory(string c) { category = c; return this; }
    public EventHitBuilder SetEventAction(string a) { action = a; return this; }
    public EventHitBuilder SetEventLabel(string l) { label = l; return this; }
    public EventHitBuilder SetEventValue(long v) { value = v; return this; }
}

public class GoogleAnalyticsV4 : MonoBehaviour
{
    static GoogleAnalyticsV4 instance;
    public static GoogleAnalyticsV4 getInstance() => instance;
    void Awake() => instance = this;
    public void LogScreen(string title) => Console.WriteLine("analytics: screen " + title);
    public void LogEvent(EventHitBuilder e) =>
        Console.WriteLine($"analytics: event category={e.category} action={e.action}" + (e.label != null ? " label=" + e.label : "") + (e.value != 0 ? " value=" + e.value : ""));
}

public class NativeShare : MonoBehaviour
{
    public void Share(string body, string screenshotPath = null, string link = null, string subject = null) =>
        Console.WriteLine($"share: subject={subject} link={link} text={body}");
}

public class MediaPlayerCtrl : MonoBehaviour
{
    public void Stop() => Console.WriteLine("video: stop " + name);
}

/// <summary>Int arrays kept in PlayerPrefs as comma-separated text.</summary>
public static class PlayerPrefsX
{
    public static bool SetIntArray(string key, int[] values) { PlayerPrefs.SetString(key, string.Join(",", values)); return true; }
    public static int[] GetIntArray(string key) =>
        PlayerPrefs.GetString(key).Split(',', StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToArray();
}

public static class DebugConsole
{
    public static void Log(string message) => Console.Error.WriteLine("console: " + message);
}

/// <summary>The ad pixel: prints each request and sends it to the web stand-in.</summary>
public class MediaMathController
{
    static readonly MediaMathController instance = new MediaMathController();
    public static MediaMathController getInstance() => instance;
    public string createMediaMathRequest(string eventId) => "https://pixel.admath.example/event/img?mt_id=" + eventId + "&";
    public void sendMediaMathRequest(string request)
    {
        Console.WriteLine("ad-pixel: " + request);
        new WWW(request);
    }
}
