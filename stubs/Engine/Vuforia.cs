// Stand-in for the Vuforia AR SDK: the controller's started and pause callbacks, the camera device
// with the frame the host gave it, the tracker manager, object tracker, data sets read from the
// project's dataset files (StreamingAssets/Vuforia/NAME.xml, folder setting APP_STREAMING_ASSETS),
// the state manager, TrackableBehaviour with its handlers, and the SDK's abstract behaviours.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using UnityEngine;

namespace Vuforia
{
    public class VuforiaARController
    {
        public static VuforiaARController Instance { get; } = new VuforiaARController();
        readonly List<Action> startedCallbacks = new List<Action>();
        readonly List<Action<bool>> pauseCallbacks = new List<Action<bool>>();
        bool started;

        public void RegisterVuforiaStartedCallback(Action callback) { startedCallbacks.Add(callback); if (started) callback(); }
        public void RegisterOnPauseCallback(Action<bool> callback) => pauseCallbacks.Add(callback);

        /// <summary>Host: the AR camera has started.</summary>
        public void NotifyStarted() { started = true; foreach (var c in startedCallbacks.ToArray()) c(); }
        /// <summary>Host: the app was sent to the background or brought back.</summary>
        public void NotifyPaused(bool paused) { foreach (var c in pauseCallbacks.ToArray()) c(paused); }
    }

    public class Image
    {
        public enum PIXEL_FORMAT { UNKNOWN_FORMAT = 0, RGB565 = 1, RGB888 = 2, GRAYSCALE = 4, RGBA8888 = 16 }
        public int Width { get; internal set; }
        public int Height { get; internal set; }
        /// <summary>Rows from the top, Width bytes each.</summary>
        public byte[] Pixels { get; internal set; }
    }

    public class CameraDevice
    {
        public static CameraDevice Instance { get; } = new CameraDevice();
        readonly HashSet<Image.PIXEL_FORMAT> formats = new HashSet<Image.PIXEL_FORMAT>();
        Image frame;

        public bool SetFrameFormat(Image.PIXEL_FORMAT format, bool enabled)
        {
            if (enabled) formats.Add(format); else formats.Remove(format);
            return format == Image.PIXEL_FORMAT.GRAYSCALE;
        }

        public Image GetCameraImage(Image.PIXEL_FORMAT format) => formats.Contains(format) ? frame : null;

        /// <summary>Host: the camera shows this image (read as grayscale) from now on.</summary>
        public void ShowFrame(string file)
        {
            var img = StbImageSharp.ImageResult.FromMemory(File.ReadAllBytes(file), StbImageSharp.ColorComponents.Grey);
            frame = new Image { Width = img.Width, Height = img.Height, Pixels = img.Data };
        }
    }

    public class TrackerManager
    {
        public static TrackerManager Instance { get; } = new TrackerManager();
        readonly ObjectTracker tracker = new ObjectTracker();
        readonly StateManager stateManager = new StateManager();
        public T GetTracker<T>() where T : class => tracker as T;
        public StateManager GetStateManager() => stateManager;
    }

    public class ObjectTracker
    {
        readonly List<DataSet> active = new List<DataSet>();
        public bool IsActive { get; private set; }
        public bool Start() { IsActive = true; return true; }
        public void Stop() => IsActive = false;
        public DataSet CreateDataSet() => new DataSet();
        public bool ActivateDataSet(DataSet dataSet) { if (!active.Contains(dataSet)) active.Add(dataSet); return true; }
        public bool DeactivateDataSet(DataSet dataSet) => active.Remove(dataSet);
        public bool DestroyDataSet(DataSet dataSet, bool destroyTrackables) => !active.Contains(dataSet);
        public IEnumerable<DataSet> GetActiveDataSets() => active.ToArray();
    }

    /// <summary>Loading makes one trackable object per target the file lists.</summary>
    public class DataSet
    {
        static string Folder => Environment.GetEnvironmentVariable("APP_STREAMING_ASSETS") ?? Path.Combine(AppContext.BaseDirectory, "StreamingAssets");

        public bool Load(string name)
        {
            string file = Path.Combine(Folder, "Vuforia", name + ".xml");
            if (!File.Exists(file)) return false;
            foreach (XElement target in XDocument.Load(file).Descendants().Where(e => e.Attribute("name") != null))
                new GameObject().AddComponent<DataSetTrackableBehaviour>().Init(target.Attribute("name").Value, this);
            return true;
        }
    }

    public class StateManager
    {
        public IEnumerable<TrackableBehaviour> GetTrackableBehaviours() => UnityEngine.Object.FindObjectsOfType<TrackableBehaviour>();
    }

    public interface ITrackableEventHandler
    {
        void OnTrackableStateChanged(TrackableBehaviour.Status previousStatus, TrackableBehaviour.Status newStatus);
    }

    public abstract class TrackableBehaviour : MonoBehaviour
    {
        public enum Status { NOT_FOUND = -1, UNKNOWN = 0, UNDEFINED = 1, DETECTED = 2, TRACKED = 3, EXTENDED_TRACKED = 4 }
        public string mTrackableName;
        internal DataSet dataSet;
        readonly List<ITrackableEventHandler> handlers = new List<ITrackableEventHandler>();
        public string TrackableName => mTrackableName;
        public Status CurrentStatus { get; private set; } = Status.NOT_FOUND;

        /// <summary>The new handler is told the current status at once.</summary>
        public void RegisterTrackableEventHandler(ITrackableEventHandler handler)
        {
            handlers.Add(handler);
            handler.OnTrackableStateChanged(Status.UNKNOWN, CurrentStatus);
        }

        /// <summary>Host: the target is found or lost. A target of a data set is seen only while
        /// that set is active and the tracker runs.</summary>
        public bool SetTracked(bool tracked)
        {
            ObjectTracker tracker = TrackerManager.Instance.GetTracker<ObjectTracker>();
            if (tracked && dataSet != null && (!tracker.IsActive || !tracker.GetActiveDataSets().Contains(dataSet))) return false;
            Status previous = CurrentStatus;
            CurrentStatus = tracked ? Status.TRACKED : Status.NOT_FOUND;
            foreach (var h in handlers.ToArray()) h.OnTrackableStateChanged(previous, CurrentStatus);
            return true;
        }
    }

    public class DataSetTrackableBehaviour : TrackableBehaviour
    {
        internal void Init(string name, DataSet set) { mTrackableName = name; dataSet = set; }
    }

    public abstract class CylinderTargetAbstractBehaviour : TrackableBehaviour { }
    public abstract class CloudRecoAbstractBehaviour : MonoBehaviour { }

    /// <summary>Shows the target's children while it is tracked, hides them otherwise.</summary>
    public class DefaultTrackableEventHandler : MonoBehaviour, ITrackableEventHandler
    {
        void Start() => GetComponent<TrackableBehaviour>()?.RegisterTrackableEventHandler(this);

        public void OnTrackableStateChanged(TrackableBehaviour.Status previousStatus, TrackableBehaviour.Status newStatus)
        {
            bool found = newStatus == TrackableBehaviour.Status.DETECTED || newStatus == TrackableBehaviour.Status.TRACKED || newStatus == TrackableBehaviour.Status.EXTENDED_TRACKED;
            foreach (Renderer r in GetComponentsInChildren<Renderer>(true)) r.enabled = found;
            foreach (Collider c in GetComponentsInChildren<Collider>(true)) c.enabled = found;
        }
    }

    /// <summary>Removes the target's own mesh, which only the editor shows.</summary>
    public class TurnOffBehaviour : MonoBehaviour
    {
        void Awake()
        {
            if (GetComponent<MeshRenderer>() != null) Destroy(GetComponent<MeshRenderer>());
            if (GetComponent<MeshFilter>() != null) Destroy(GetComponent<MeshFilter>());
        }
    }
}
