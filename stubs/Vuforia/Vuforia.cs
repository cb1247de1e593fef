// Stand-in for the Vuforia Engine (7.x Unity API): a camera device and image tracker whose datasets are read from StreamingAssets/QCAR/*.xml and whose targets are seen or lost when the host says so; not PTC's code.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using UnityEngine;

namespace Vuforia
{
	// Host side: what the device's camera sees, and what the device supports.
	public static class VuforiaDevice
	{
		public static HashSet<CameraDevice.FocusMode> SupportedFocusModes =
			new HashSet<CameraDevice.FocusMode>((CameraDevice.FocusMode[])Enum.GetValues(typeof(CameraDevice.FocusMode)));
		public static VuforiaUnity.InitError? InitFailure;   // set: InitVuforia fails with this error

		// The camera sees a printed target: true when it is now tracked (camera started, target in an active dataset of a started ObjectTracker).
		public static bool See(string targetName)
		{
			ObjectTracker t = TrackerManager.Instance.GetTracker<ObjectTracker>();
			if (!CameraDevice.Instance.IsActive() || t == null || !t.IsActive) return false;
			bool any = false;
			foreach (TrackableBehaviour b in TrackerManager.Instance.GetStateManager().Behaviours(t.ActiveTrackables()))
				if (b.TrackableName == targetName) { b.SetStatus(TrackableBehaviour.Status.TRACKED); any = true; }
			return any;
		}

		public static void Lose(string targetName)
		{
			foreach (TrackableBehaviour b in TrackerManager.Instance.GetStateManager().GetTrackableBehaviours())
				if (b.TrackableName == targetName) b.SetStatus(TrackableBehaviour.Status.NO_POSE);
		}
	}

	public static class VuforiaUnity
	{
		public enum InitError { INIT_LICENSE_ERROR_MISSING_KEY = -4, INIT_NO_CAMERA_ACCESS = -3, INIT_DEVICE_NOT_SUPPORTED = -2, INIT_ERROR = -1 }
	}

	public class VuforiaRuntime
	{
		public static VuforiaRuntime Instance { get; } = new VuforiaRuntime();
		Action<VuforiaUnity.InitError> initError;
		public bool HasInitialized { get; private set; }

		public void RegisterVuforiaInitErrorCallback(Action<VuforiaUnity.InitError> callback) { initError += callback; }
		public void UnregisterVuforiaInitErrorCallback(Action<VuforiaUnity.InitError> callback) { initError -= callback; }

		// Initializes at once: ObjectTracker ready, initialized callbacks, then camera and tracker started.
		public void InitVuforia()
		{
			if (HasInitialized) return;
			if (VuforiaDevice.InitFailure.HasValue)
			{
				if (initError != null) initError(VuforiaDevice.InitFailure.Value);
				return;
			}
			HasInitialized = true;
			TrackerManager.Instance.InitTracker<ObjectTracker>();
			VuforiaARController.Instance.Initialized();
		}
	}

	public interface IVideoBackgroundEventHandler { void OnVideoBackgroundConfigChanged(); }

	public class VuforiaARController
	{
		public static VuforiaARController Instance { get; } = new VuforiaARController();
		Action initialized, started, textureChanged;
		Action<bool> paused;
		readonly List<IVideoBackgroundEventHandler> bgHandlers = new List<IVideoBackgroundEventHandler>();
		bool hasStarted;

		public void RegisterVuforiaInitializedCallback(Action callback)
		{
			initialized += callback;
			if (VuforiaRuntime.Instance.HasInitialized) callback();
		}
		public void UnregisterVuforiaInitializedCallback(Action callback) { initialized -= callback; }
		public void RegisterVuforiaStartedCallback(Action callback)
		{
			started += callback;
			if (hasStarted) callback();
		}
		public void RegisterVideoBgEventHandler(IVideoBackgroundEventHandler handler) { bgHandlers.Add(handler); }
		public void RegisterBackgroundTextureChangedCallback(Action callback) { textureChanged += callback; }
		public void RegisterOnPauseCallback(Action<bool> callback) { paused += callback; }
		public void UnregisterOnPauseCallback(Action<bool> callback) { paused -= callback; }

		internal void Initialized()
		{
			if (initialized != null) initialized();
			CameraDevice.Instance.Init(CameraDevice.CameraDirection.CAMERA_DEFAULT);
			CameraDevice.Instance.Start();
			ObjectTracker t = TrackerManager.Instance.GetTracker<ObjectTracker>();
			if (t != null) t.Start();
		}

		internal void CameraStarted()
		{
			hasStarted = true;
			foreach (var h in bgHandlers.ToList()) h.OnVideoBackgroundConfigChanged();
			if (textureChanged != null) textureChanged();
			if (started != null) started();
		}

		internal void Pause(bool pause) { if (paused != null) paused(pause); }
	}

	/// <summary>
	/// This behaviour only records itself as Instance and forwards pauses. Unlike Vuforia's, it
	/// starts nothing, so VuforiaRuntime.InitVuforia has to be called; Vuforia's own starts the
	/// engine when the scene loads unless delayed initialization is set.
	/// </summary>
	public class VuforiaBehaviour : MonoBehaviour
	{
		static VuforiaBehaviour instance;
		public static VuforiaBehaviour Instance { get { return instance; } }
		void Awake() { DoAwake(); }
		public void DoAwake() { instance = this; }
		void OnApplicationPause(bool pause) { VuforiaARController.Instance.Pause(pause); }
	}

	public class BackgroundPlaneBehaviour : MonoBehaviour { }

	public class CameraDevice
	{
		public enum CameraDirection { CAMERA_DEFAULT = 0, CAMERA_BACK = 1, CAMERA_FRONT = 2 }
		public enum FocusMode { FOCUS_MODE_NORMAL = 0, FOCUS_MODE_TRIGGERAUTO = 1, FOCUS_MODE_CONTINUOUSAUTO = 2, FOCUS_MODE_INFINITY = 3, FOCUS_MODE_MACRO = 4 }

		public static CameraDevice Instance { get; } = new CameraDevice();
		bool initialized, active;
		public FocusMode? CurrentFocusMode { get; private set; }   // host-visible
		public int Autofocuses { get; private set; }   // host-visible: single autofocus runs (each FOCUS_MODE_TRIGGERAUTO set)

		/// <summary>
		/// The direction is ignored here, whereas in Vuforia it picks the front or back camera. A
		/// second Init without Deinit returns false.
		/// </summary>
		public bool Init(CameraDirection cameraDirection)
		{
			if (initialized) return false;
			initialized = true;
			return true;
		}

		public bool Deinit()
		{
			if (!initialized) return false;
			Stop();
			initialized = false;
			return true;
		}

		public bool Start()
		{
			if (!initialized) return false;
			if (active) return true;
			active = true;
			VuforiaARController.Instance.CameraStarted();
			return true;
		}

		public bool Stop()
		{
			if (!active) return false;
			active = false;
			return true;
		}

		public bool IsActive() { return active; }

		public bool SetFocusMode(FocusMode mode)
		{
			if (!VuforiaDevice.SupportedFocusModes.Contains(mode)) return false;
			CurrentFocusMode = mode;
			if (mode == FocusMode.FOCUS_MODE_TRIGGERAUTO) Autofocuses++;
			return true;
		}
	}

	public class TrackerManager
	{
		public static TrackerManager Instance { get; } = new TrackerManager();
		readonly Dictionary<Type, Tracker> trackers = new Dictionary<Type, Tracker>();
		readonly StateManager stateManager = new StateManager();

		public T GetTracker<T>() where T : Tracker
		{
			Tracker t;
			return trackers.TryGetValue(typeof(T), out t) ? (T)t : null;
		}

		public T InitTracker<T>() where T : Tracker
		{
			if (!VuforiaRuntime.Instance.HasInitialized) return null;
			if (!trackers.ContainsKey(typeof(T))) trackers[typeof(T)] = (Tracker)Activator.CreateInstance(typeof(T), true);
			return (T)trackers[typeof(T)];
		}

		public StateManager GetStateManager() { return stateManager; }
	}

	public abstract class Tracker
	{
		public bool IsActive { get; protected set; }
		public abstract bool Start();
		public abstract void Stop();
	}

	public class ObjectTracker : Tracker
	{
		readonly List<DataSet> active = new List<DataSet>();
		internal ObjectTracker() { }

		public override bool Start() { IsActive = true; return true; }

		public override void Stop()
		{
			IsActive = false;
			TrackerManager.Instance.GetStateManager().LoseAll();
		}

		public DataSet CreateDataSet() { return new DataSet(); }

		public bool ActivateDataSet(DataSet dataSet)
		{
			// Activation here works while the tracker runs, and datasets simply accumulate.
			// Vuforia only lets datasets be activated or deactivated while the ObjectTracker is
			// stopped.
			if (dataSet == null || !dataSet.Loaded || active.Contains(dataSet)) return false;
			active.Add(dataSet);
			TrackerManager.Instance.GetStateManager().CreateBehaviours(dataSet.trackables);
			return true;
		}

		public bool DeactivateDataSet(DataSet dataSet)
		{
			if (!active.Remove(dataSet)) return false;
			foreach (TrackableBehaviour b in TrackerManager.Instance.GetStateManager().Behaviours(dataSet.trackables))
				b.SetStatus(TrackableBehaviour.Status.NO_POSE);
			return true;
		}

		internal IEnumerable<Trackable> ActiveTrackables() { return active.SelectMany(d => d.trackables); }
	}

	public interface Trackable { string Name { get; } }

	public class DataSet
	{
		class ImageTarget : Trackable { public string Name { get; set; } }
		internal readonly List<Trackable> trackables = new List<Trackable>();
		internal bool Loaded;

		// Reads StreamingAssets/QCAR/<name>.xml, as Vuforia's app-resource storage; its <ImageTarget name="..."> entries are the targets.
		public bool Load(string name)
		{
			// Only the .xml is read here, so a dataset without its .dat file still loads. Vuforia
			// needs the .dat beside it, because that file holds the targets' image data.
			string path = Path.Combine(Application.streamingAssetsPath, "QCAR", name + ".xml");
			if (!File.Exists(path)) return false;
			XDocument doc;
			try { doc = XDocument.Load(path); }
			catch (System.Xml.XmlException) { return false; }
			trackables.Clear();
			foreach (XElement e in doc.Descendants("ImageTarget"))
			{
				string n = (string)e.Attribute("name");
				if (!string.IsNullOrEmpty(n)) trackables.Add(new ImageTarget { Name = n });
			}
			Loaded = true;
			return true;
		}

		public IEnumerable<Trackable> GetTrackables() { return trackables; }
	}

	public class StateManager
	{
		readonly List<TrackableBehaviour> behaviours = new List<TrackableBehaviour>();

		public IEnumerable<TrackableBehaviour> GetTrackableBehaviours()
		{
			behaviours.RemoveAll(b => b == null);
			return behaviours.ToList();
		}

		public void DestroyTrackableBehavioursForTrackable(Trackable trackable, bool destroyGameObjects = true)
		{
			foreach (TrackableBehaviour b in Behaviours(new[] { trackable }).ToList())
			{
				behaviours.Remove(b);
				if (destroyGameObjects) UnityEngine.Object.Destroy(b.gameObject);
				else UnityEngine.Object.Destroy(b);
			}
		}

		internal IEnumerable<TrackableBehaviour> Behaviours(IEnumerable<Trackable> of)
		{
			var set = new HashSet<Trackable>(of);
			return GetTrackableBehaviours().Where(b => set.Contains(b.Trackable));
		}

		// One GameObject with a TrackableBehaviour per target that has none yet.
		internal void CreateBehaviours(IEnumerable<Trackable> trackables)
		{
			var have = new HashSet<Trackable>(GetTrackableBehaviours().Select(b => b.Trackable));
			foreach (Trackable t in trackables)
			{
				if (have.Contains(t)) continue;
				var tb = new GameObject(t.Name).AddComponent<TrackableBehaviour>();
				tb.Trackable = t;
				behaviours.Add(tb);
			}
		}

		internal void LoseAll()
		{
			foreach (TrackableBehaviour b in GetTrackableBehaviours()) b.SetStatus(TrackableBehaviour.Status.NO_POSE);
		}
	}

	public interface ITrackableEventHandler
	{
		void OnTrackableStateChanged(TrackableBehaviour.Status previousStatus, TrackableBehaviour.Status newStatus);
	}

	public class TrackableBehaviour : MonoBehaviour
	{
		public enum Status { NO_POSE = 0, LIMITED = 1, DETECTED = 2, TRACKED = 3, EXTENDED_TRACKED = 4 }
		readonly List<ITrackableEventHandler> handlers = new List<ITrackableEventHandler>();
		public Trackable Trackable { get; internal set; }
		public string TrackableName { get { return Trackable == null ? "" : Trackable.Name; } }
		public Status CurrentStatus { get; private set; }

		public void RegisterTrackableEventHandler(ITrackableEventHandler trackableEventHandler) { handlers.Add(trackableEventHandler); }

		internal void SetStatus(Status s)
		{
			if (s == CurrentStatus) return;
			Status prev = CurrentStatus;
			CurrentStatus = s;
			foreach (var h in handlers.ToList())
				try { h.OnTrackableStateChanged(prev, s); } catch (Exception e) { Engine.LogException(e); }
		}
	}
}
