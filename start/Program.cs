/*
 * Runs the app without a device, driven by a host script: Main builds the scene, runs one frame,
 * then reads commands from standard input until input ends or a "quit" line, and finally sends
 * quit to the player loop. Most commands feed touches, AR events or object changes and then
 * advance time through Frame, which keeps a shared stopwatch deadline so frames run at thirty per
 * second of real time. Find turns the slash-separated paths that click, pose, select and dump take
 * into active objects. A command that throws is reported on standard output and reading goes on.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using Vuforia;
using Image = UnityEngine.UI.Image;

/// <summary>
/// The start: builds the scene, then runs frames paced in real time and reads the host's commands,
/// one a line, from standard input (see the README). `--spotify-test` adds the Spotify test screen.
/// </summary>
public static class Program
{
    /// <summary>
    /// One frame is 1/30 s, both the real-time pacing step and the delta handed to the player loop.
    /// </summary>
    const float FrameTime = 1f / 30f;
    static readonly Stopwatch clock = Stopwatch.StartNew();
    /// <summary>
    /// Stopwatch time, in seconds, at which the next frame may run.
    /// </summary>
    static double nextFrame;

    public static void Main(string[] args)
    {
        // Invariant culture on every thread, so numbers in the scene's code and in dump output use
        // '.' as the decimal mark on any machine.
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
        Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
        Scene.Build(args.Contains("--spotify-test"));
        // One frame runs before the first command, so Start methods have run when the host begins.
        Frame();
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            string[] w = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            // Blank lines and lines beginning with '#' are skipped as comments.
            if (w.Length == 0 || w[0].StartsWith("#")) continue;
            if (w[0] == "quit") break;
            // A thrown exception, such as from a missing or unparsable number, is printed and the
            // next line is read.
            try { Run(w); }
            catch (Exception e) { Console.WriteLine("host: " + line + " failed: " + e.Message); }
        }
        PlayerLoop.SendQuit();
    }

    static void Run(string[] w)
    {
        // Parses word i; a missing word throws, which Main reports.
        float F(int i) => float.Parse(w[i], CultureInfo.InvariantCulture);
        switch (w[0])
        {
            case "wait":
                // S seconds of frames, each paced in real time, so game time moves by S even on a slow machine.
                for (int frames = (int)Math.Round(F(1) / FrameTime); frames > 0; frames--) Frame();
                break;
            case "click": Click(string.Join(" ", w.Skip(1))); Frame(); break;
            case "tap":
                // Began and Ended each get a frame at the same point, then the touch is cleared
                // and one more frame runs, so the next command starts with no touch.
                Input.SetTouch(TouchPhase.Began, new Vector2(F(1), F(2)), Vector2.zero); Frame();
                Input.SetTouch(TouchPhase.Ended, new Vector2(F(1), F(2)), Vector2.zero); Frame();
                Input.ClearTouch(); Frame();
                break;
            case "swipe":
                Vector2 from = new Vector2(F(1), F(2)), to = new Vector2(F(3), F(4));
                const int steps = 6;
                Input.SetTouch(TouchPhase.Began, from, Vector2.zero); Frame();
                // Six Moved frames along a straight line, each with one sixth of the whole as its
                // delta: from (0,0) to (600,0) moves 100 units a frame.
                for (int i = 1; i <= steps; i++) { Input.SetTouch(TouchPhase.Moved, Vector2.Lerp(from, to, (float)i / steps), (to - from) / steps); Frame(); }
                Input.SetTouch(TouchPhase.Ended, to, Vector2.zero); Frame();
                Input.ClearTouch(); Frame();
                break;
            // Shows a camera frame without advancing time; the next command's frame processes it.
            case "camera": CameraDevice.Instance.ShowFrame(w[1]); break;
            case "found":
            case "lost":
                TrackableBehaviour target = UnityEngine.Object.FindObjectsOfType<TrackableBehaviour>().FirstOrDefault(t => t.TrackableName == w[1]);
                if (target == null) Console.WriteLine("host: no target " + w[1]);
                else if (!target.SetTracked(w[0] == "found")) Console.WriteLine("host: target " + w[1] + " is not in an active data set or its tracker is stopped");
                // A frame runs whether or not the target changed.
                Frame();
                break;
            case "pose":
                // A missing object throws, and Main prints the message.
                GameObject go = Find(w[1]) ?? throw new ArgumentException("no object " + w[1]);
                go.transform.position = new Vector3(F(2), F(3), F(4));
                // Only the yaw is set, in local space, while the position is set in world space.
                go.transform.localRotation = Quaternion.Euler(0, F(5), 0);
                Frame();
                break;
            case "pause":
            case "resume":
                // Pause and resume reach both the player loop and the AR controller before a frame
                // runs.
                PlayerLoop.SendPause(w[0] == "pause");
                VuforiaARController.Instance.NotifyPaused(w[0] == "pause");
                Frame();
                break;
            case "select":
                // The last word is the option index and the words before it form the path, so a
                // path with spaces works: "select A/My List 2" picks option 2 of "A/My List".
                string dropdownPath = string.Join(" ", w.Skip(1).SkipLast(1));
                Dropdown dropdown = Find(dropdownPath)?.GetComponent<Dropdown>();
                if (dropdown == null) Console.WriteLine("host: no active dropdown " + dropdownPath);
                else dropdown.value = int.Parse(w[^1]);
                Frame();
                break;
            case "dump": Dump(w.Length > 1 ? string.Join(" ", w.Skip(1)) : null); break;
            default: Console.WriteLine("host: unknown command " + w[0]); break;
        }
    }

    /// <summary>Runs one frame, waiting until its time has come.</summary>
    static void Frame()
    {
        double wait = nextFrame - clock.Elapsed.TotalSeconds;
        if (wait > 0) Thread.Sleep(TimeSpan.FromSeconds(wait));
        // The deadline moves one frame past the later of the old deadline and one frame ago, so a
        // slow frame leaves no backlog: with a deadline of 1.0 s and the clock at 1.5 s, the next
        // deadline is 1.5 s, not 1.033 s followed by a burst of catch-up frames.
        nextFrame = Math.Max(nextFrame, clock.Elapsed.TotalSeconds - FrameTime) + FrameTime;
        PlayerLoop.Frame(FrameTime);
    }

    /// <summary>Clicks the button of the active object at PATH, unless a canvas group above it blocks raycasts.</summary>
    static void Click(string path)
    {
        GameObject go = Find(path);
        Button button = go?.GetComponent<Button>();
        if (button == null) { Console.WriteLine("host: no active button " + path); return; }
        // Walks from the object up to its root; any CanvasGroup on the way with blocksRaycasts off
        // stops the click, the way such a group keeps pointer raycasts from its children.
        for (Transform t = go.transform; t != null; t = t.parent)
            if (t.GetComponent<CanvasGroup>() is CanvasGroup g && !g.blocksRaycasts) { Console.WriteLine("host: " + path + " is blocked"); return; }
        // The listeners run directly; the button's interactable flag is not consulted.
        button.onClick.Invoke();
    }

    /// <summary>The active object at PATH: names from a root joined by '/', or a lone name; a name
    /// may end in [N] to take the Nth active object of that name among its siblings.</summary>
    static GameObject Find(string path)
    {
        // With a slash the walk starts from root objects; a lone name is matched against every
        // active object, wherever it sits.
        IEnumerable<Transform> level = UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.parent == null || !path.Contains('/'));
        Transform found = null;
        foreach (string part in path.Split('/'))
        {
            int index = 0;
            string name = part;
            // "Row[2]" gives index 2 and name "Row"; open > 0 needs a name before the bracket, so
            // "[2]" stays a plain name.
            if (part.EndsWith("]") && part.LastIndexOf('[') is int open && open > 0)
            {
                index = int.Parse(part.Substring(open + 1, part.Length - open - 2));
                name = part.Substring(0, open);
            }
            // Skip counts only active objects of that name, so index 0 is the first active one
            // found.
            found = level.Where(t => t.name == name && t.gameObject.activeInHierarchy).Skip(index).FirstOrDefault();
            if (found == null) return null;
            // The next part is matched only among the found object's children.
            level = found.Cast<Transform>();
        }
        return found.gameObject;
    }

    static void Dump(string path)
    {
        // With no path every root is dumped; with a path only that object, or null when Find
        // fails.
        var roots = path == null
            ? UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.parent == null).ToArray()
            : new[] { Find(path)?.transform };
        foreach (Transform t in roots)
            if (t != null) Dump(t, path ?? t.name);
            else Console.WriteLine("dump: " + path + " is not active");
    }

    static void Dump(Transform t, string path)
    {
        Text text = t.GetComponent<Text>();
        Image image = t.GetComponent<Image>();
        CanvasRenderer tint = t.GetComponent<CanvasRenderer>();
        // One line per object, naming only what it has: text, a fill below 1, sprite, tint, mesh
        // texture and dropdown options.
        Console.WriteLine("dump: " + path + (text != null ? " \"" + text.text + "\"" : "")
            + (image != null && image.fillAmount < 1 ? $" fill={image.fillAmount:F2}" : "")
            + (image?.sprite != null ? " sprite=" + image.sprite.name : "")
            + (tint != null ? " color=" + (Color32)tint.GetColor() : "")
            + (t.GetComponent<MeshRenderer>()?.sharedMaterial?.mainTexture is Texture art ? " texture=" + art.name : "")
            + (t.GetComponent<Dropdown>() is Dropdown list ? " options=" + string.Join("|", list.options.Select(o => o.text)) : ""));
        // Only children that are themselves active are printed, each path extended with "/" and
        // the child's name.
        foreach (Transform child in t)
            if (child.gameObject.activeSelf) Dump(child, path + "/" + child.name);
    }
}
