using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Vuforia;

/// <summary>
/// A manager for all augmented reality tracking in the game.  We use a singleton because, as currently 
/// implemented, only one target can be tracked at a time.
/// This may change in the future!
/// </summary>
namespace SELVARIA.AR
{

    /// <summary>
    /// Manages the AR databases and reports trackables being found or lost.
    /// </summary>
    public class GlobalTracker : MonoBehaviour
    {

        /// <summary>
        /// Represents a callback when a
        /// database is successfully loaded
        /// into the game.
        /// </summary>
        /// <param name="databaseName"></param>  
        public delegate void OnDatabaseLoaded(string databaseName);

        /// <summary>
        /// A callback event hook for when a database is
        /// successfully unloaded from the system.
        /// </summary>
        /// <param name="databaseName"></param>
        public delegate void OnDatabaseUnloaded(string databaseName);

        /// <summary>
        /// A callback event hook for when a trackable
        /// is recognized by the system.
        /// </summary>
        /// <param name="trackableName"></param>
        public delegate void OnTrackableFound(string trackableName);

        /// <summary>
        /// A callback event hook for when a trackable
        /// is no longer recognized by the system.
        /// </summary>
        /// <param name="trackableName"></param>
        public delegate void OnTrackableLost(string trackableName);

        /// <summary>
        /// List of permanent databases to be loaded into Vuforia
        /// </summary>
        public List<string> permanentDatabases;

        /// <summary>
        /// Case databases.  We don't load a database until it's required.
        /// </summary>
        public List<CaseDatabase> caseDatabases;

        /// <summary>
        /// Singleton implementation.
        /// </summary>
        private static GlobalTracker _instance;

        /// <summary>
        /// Reference to Vuforia Behavior.
        /// </summary>
        private VuforiaBehaviour vuforiaBehaviour;

        /// <summary>
        /// Reference to Vuforia object tracker which
        /// handles AR databases.
        /// </summary>
        private ObjectTracker objectTracker; 
        
        /// <summary>
        /// The currently active case database.
        /// </summary>
        private CaseDatabase _currentCaseDatabase;

        /// <summary>
        /// Datasets we have created.
        /// </summary>
        private Dictionary<string, DataSet> datasets = new Dictionary<string, DataSet>();

        /// <summary>
        /// Callback registered for Vuforia initialization errors.
        /// </summary>
        private Action<VuforiaUnity.InitError> initErrorCallback;

        /// <summary>
        /// Event handler for when a database is loaded.
        /// </summary>
        public OnDatabaseLoaded onDatabaseLoad;

        /// <summary>
        /// Event handler for when a database is unloaded.
        /// </summary>
        public OnDatabaseUnloaded onDatabaseUnload;

        /// <summary>
        /// Event handler for when a trackable is detected.
        /// </summary>
        public OnTrackableFound onTrackableFound;

        /// <summary>
        /// Event handler for when a trackable is lost by the
        /// tracking mechanism.
        /// </summary>
        public OnTrackableLost onTrackableLost;

        /// <summary>
        /// The focus mode of our camera.
        /// </summary>
        public CameraFocusMode focusMode;

        /// <summary>
        /// Returns the case database of the current case.
        /// </summary>
        public CaseDatabase currentCaseDatabase
        {

            get
            {
                return _currentCaseDatabase;
            }

        }                 

        /// <summary>
        /// Returns the class instance.
        /// </summary>
        public static GlobalTracker Instance
        {

            get
            {
                return _instance;
            }
            
        }

        /// <summary>
        /// Awake is called when the script instance is being loaded. Use this for initializations
        /// that don't rely on other objects being present, as this is loaded very early in game
        /// code.
        /// </summary>
        void Awake()
        {

            // A second tracker destroys its whole GameObject, not just this component, so nothing
            // else should live on that object; the first instance stays the singleton.
            if (_instance != null && _instance != this)
            {
                Destroy(this.gameObject);
            }
            else
            {
                Logger.LogAwake(this);
                _instance = this;
            }

        }

        /// <summary>
        /// Called when this object is enabled.
        /// </summary>
        void OnEnable()
        {

            Logger.LogEnable(this);

            // The lambda is stored in a field so that OnDisable can unregister the same delegate
            // instance; a fresh lambda there would not match and would stay registered.
            initErrorCallback = (VuforiaUnity.InitError obj) => { OnVuforiaInitFail(); };
            VuforiaRuntime.Instance.RegisterVuforiaInitErrorCallback(initErrorCallback);
            VuforiaARController.Instance.RegisterVuforiaInitializedCallback(OnVuforiaInit);
            VuforiaARController.Instance.RegisterVuforiaStartedCallback(OnVuforiaStart);

            // The background event handler is created and registered here but never unregistered
            // in OnDisable, so each enable adds another one.
            BGEventHandler handler = new BGEventHandler();
            VuforiaARController.Instance.RegisterVideoBgEventHandler(handler);
            VuforiaARController.Instance.RegisterBackgroundTextureChangedCallback(OnVuforiaBackgroundTextureChanged);
            VuforiaARController.Instance.RegisterOnPauseCallback(OnPaused); 
            
            onDatabaseLoad += LogLoad;
            onDatabaseUnload += LogUnload;
            onTrackableFound += LogFound;

            // Enabling assumes ApplicationManager.Instance already exists; if it is null this line
            // throws and the case-change subscription below is skipped.
            ApplicationManager.Instance.onGameActivated += Instance_OnGameActivated;
            PlayerManager.onCaseChanged += PlayerManager_OnCaseChanged;            
                     
        }

        /// <summary>
        /// Called when this object is disabled.
        /// </summary>
        void OnDisable()
        {

            Logger.LogDisable(this);

            Logger.LogCore("DISABLING GLOBAL TRACKER");
            // Only the three logging handlers added in OnEnable are removed; handlers added by
            // other objects to these public delegates remain attached.
            onDatabaseLoad -= LogLoad;
            onDatabaseUnload -= LogUnload;
            onTrackableFound -= LogFound;
            Logger.LogCore("DISABLED GLOBAL TRACKER");

            // The started and background-texture callbacks registered in OnEnable are not
            // unregistered here.
            VuforiaRuntime.Instance.UnregisterVuforiaInitErrorCallback(initErrorCallback);
            VuforiaARController.Instance.UnregisterVuforiaInitializedCallback(OnVuforiaInit);
            VuforiaARController.Instance.UnregisterOnPauseCallback(OnPaused);
            ApplicationManager.Instance.onGameActivated -= Instance_OnGameActivated;
            PlayerManager.onCaseChanged -= PlayerManager_OnCaseChanged;

        }

        /// <summary>
        /// Called when the app is paused or restored from the pause state.
        /// </summary>
        /// <param name="paused"></param>
        private void OnPaused(bool paused)
        {

            // Resuming re-applies the focus mode because the chosen mode is set again from scratch
            // rather than restored from the focusMode field.
            if (!paused)
            {

                Logger.LogAR("Returned from pause");
                SetFocusModeDefault();

            }
            else
            {
                Logger.LogAR("Pausing!");
            }

        }

        /// <summary>
        /// Called when an application is started or resumed.
        /// </summary>
        private void Instance_OnGameActivated()
        {

            // This reloads the current case's dataset on every activation; LoadDataset unloads a
            // set of the same name first, so repeated activations do not add duplicate dictionary
            // keys.
            _currentCaseDatabase = GetDatabaseForCaseNum(PlayerManager.currentCase);

            if (_currentCaseDatabase != null)
            {
                Logger.Log("Loading vuforia database on game activation: {0}", _currentCaseDatabase.databaseName);
                LoadDataset(_currentCaseDatabase.databaseName);
            }

            // Runs even when no case database was found, so it may log only permanent targets or
            // nothing.
            PrintDebugDatabaseTargets();

        }

        /// <summary>
        /// Handler for game manager case changing events.
        /// </summary>
        /// <param name="caseId"></param>
        private void PlayerManager_OnCaseChanged(int caseId)
        {

            // Make sure Vuforia is initialized.
            if (objectTracker == null)
            {
                // Case changes that arrive before OnVuforiaInit has obtained a tracker are
                // dropped, not queued; OnVuforiaInit then loads the current case's dataset.
                Logger.LogError("Cannot load target database - Vuforia is not initialized!");
                return;
            }

            // If we're reloading the same database
            if (_currentCaseDatabase != null && _currentCaseDatabase.caseNum == caseId)
            {
                // This guard compares the stored database's case with caseId, but the lookup below
                // uses PlayerManager.currentCase, so the two are expected to agree.
                Logger.LogError("Cannot load target database - it is already loaded ({0}!", _currentCaseDatabase.caseNum);
                return;
            }

            string loadedDatabaseName = string.Empty;

            if (_currentCaseDatabase != null)
            {
                loadedDatabaseName = _currentCaseDatabase.databaseName;
            }

            // An empty or null database name skips unloading, so a misconfigured entry leaves
            // nothing to remove.
            if (!string.IsNullOrEmpty(loadedDatabaseName))
            {
                Logger.Log("Unloading old database: {0}", loadedDatabaseName);
                UnloadDataset(loadedDatabaseName);
            }

            // Load the new database.
            _currentCaseDatabase = GetDatabaseForCaseNum(PlayerManager.currentCase);

            // When the new case has no database, the old one has already been unloaded and
            // _currentCaseDatabase stays null until a later change or activation.
            if (_currentCaseDatabase == null)
            {
                Logger.LogARWarning("There's no AR database defined for case {0}", PlayerManager.currentCase);
                return;
            }

            Logger.Log("Loadingn new vuforia database: {0}", _currentCaseDatabase.databaseName);
            LoadDataset(_currentCaseDatabase.databaseName);

            PrintDebugDatabaseTargets();

        }

        /// <summary>
        /// Logs the active targets. For debug purposes only.
        /// </summary>
        private void PrintDebugDatabaseTargets()
        {

            foreach (Transform child in this.transform)
            {

                TrackableBehaviour t = child.gameObject.GetComponent<TrackableBehaviour>();

                if (t != null)  
                {
                    Logger.Log("Active target: {0}", t.TrackableName);
                }
            }
        }

        /// <summary>
        /// Called when trackables are updated.
        /// </summary>
        private void OnVuforiaTrackablesUpdated()
        {

            Logger.LogAR("Vuforia Trackables Updated!");

        }

        /// <summary>
        /// Debug only - Called when the background texture is changed by vuforia.
        /// </summary>
        private void OnVuforiaBackgroundTextureChanged()
        {
            Logger.LogAR("Vuforia OnVuforiaBackgroundTextureChanged!");
        }

        /// <summary>
        /// Called on Vuforia start.
        /// </summary>
        private void OnVuforiaStart()
        {
            Logger.LogAR("Vuforia STARTED!");
        }

        /// <summary>
        /// Handles initalization failure.
        /// </summary>
        private void OnVuforiaInitFail()
        {
            Logger.LogARError("Vuforia failed to initialize!");
        }

        /// <summary>
        /// Called when AR tracking is initialized.
        /// </summary>
        void OnVuforiaInit()
        {

            Logger.LogAR("Vuforia Initialized! Starting ObjectTracker!");

            // The tracker must exist before any LoadDataset call, since LoadDataset silently
            // returns false while objectTracker is null.
            objectTracker = TrackerManager.Instance.GetTracker<ObjectTracker>();

            // Workaround for when no ObjectTracker was created.
            if (objectTracker == null)
            {

                Logger.LogARError("Vuforia was initialized, but it did not create an ObjectTracker!!!");

                // An active camera is shut down first so that the tracker can be initialised after
                // a fresh camera init.
                if (CameraDevice.Instance.IsActive())
                {
                    Logger.LogARWarning("Camera was initialized; must deinitialize to activate ObjectTracker.");
                    CameraDevice.Instance.Deinit();
                }

                Logger.LogAR("Enabling camera!");

                if (!CameraDevice.Instance.Init(CameraDevice.CameraDirection.CAMERA_DEFAULT))
                {
                    Logger.LogError("Failed to initialize CameraDevice!!!!");
                }

                Logger.LogAR("Enabling ObjectTracker!");
                // If this still returns null, the permanent databases below all fail to load
                // without further errors.
                objectTracker = TrackerManager.Instance.InitTracker<ObjectTracker>();

                if (objectTracker == null)
                {
                    Logger.LogARError("ObjectTracker is still null!");
                }

            }

            // Load every permanent database we need.
            foreach (string db in permanentDatabases)
            {
                Logger.LogAR("Loading permanent AR database: {0}", db);
                LoadDataset(db);
            }

            // The current case's database, which activation or a case change could not load
            // without a tracker.
            Instance_OnGameActivated();

            // Focus is set after the datasets are loaded and the tracker restarted.
            SetFocusModeDefault();

        }

        /// <summary>
        /// Sets the focus mode to use based on device capabilities.
        /// </summary>
        void SetFocusModeDefault()
        {

            // Prefer Continuous Mode
            if (CameraDevice.Instance.SetFocusMode(CameraDevice.FocusMode.FOCUS_MODE_CONTINUOUSAUTO))
            {
                focusMode = CameraFocusMode.Continuous;
            }
            // Fallback Trigger Mode
            else if (CameraDevice.Instance.SetFocusMode(CameraDevice.FocusMode.FOCUS_MODE_TRIGGERAUTO))
            {
                focusMode = CameraFocusMode.Trigger;
            }
            // Normal Mode
            else if (CameraDevice.Instance.SetFocusMode(CameraDevice.FocusMode.FOCUS_MODE_NORMAL))
            {
                focusMode = CameraFocusMode.Normal;
            }
            // No supported mode.
            else
            {
                focusMode = CameraFocusMode.Unknown;
                Logger.LogARError("Failed to set focus mode (unsupported mode).");
            }

            Logger.LogAR("Set focus mode to {0}", focusMode.ToString());

        }

        /// <summary>
        /// Returns a data set for a given case num, or returns null if we cannot find one.
        /// </summary>
        /// <param name="caseNum"></param>
        /// <returns></returns>
        private CaseDatabase GetDatabaseForCaseNum(int caseNum)
        {

            if (caseDatabases != null)
            {
               // Returns the first entry with a matching caseNum; duplicates after it are ignored,
               // and no match gives null.
               return caseDatabases.Find((obj) => { return obj.caseNum == caseNum; });
            }

            return null;

        }

        /// <summary>
        /// Loads a dataset by name.
        /// </summary>
        /// <param name="datasetName"></param>
        /// <returns></returns>
        bool LoadDataset(string datasetName)
        {

            // If we have a tracker object
            if (objectTracker != null)
            {

                // Stop the tracker to load the set.  The tracker will be restarted
                // after the set is loaded, or after a set that fails to load is dropped.
                objectTracker.Stop();

                // Trash any set that already exists by this name.
                UnloadDataset(datasetName);

                // Create a new dataset.
                datasets.Add(datasetName, objectTracker.CreateDataSet());                

                // Load the dataset
                if (datasets[datasetName].Load(datasetName))
                {

                    // Activate the dataset.
                    if (!objectTracker.ActivateDataSet(datasets[datasetName]))
                    {
                        Logger.LogWarning("Failed to Activate DataSet");
                    }

                    // All trackable behaviours in the state manager are walked, not only those of
                    // this dataset, so earlier targets get renamed and reparented again each time a
                    // set loads; each keeps a single handler.
                    StateManager sm = TrackerManager.Instance.GetStateManager();
                    IEnumerable<TrackableBehaviour> tbs = sm.GetTrackableBehaviours();
                    foreach (TrackableBehaviour tb in tbs)
                    {

                        tb.gameObject.name = tb.TrackableName;
                        // Reparenting under this object is what lets PrintDebugDatabaseTargets
                        // find targets among its direct children.
                        tb.gameObject.transform.SetParent(this.gameObject.transform);

                        if (tb.gameObject.GetComponent<TrackableEventHandler>() == null)
                            tb.gameObject.AddComponent<TrackableEventHandler>();

                    }

                    // Restart our object tracker.
                    objectTracker.Start();

                    if (onDatabaseLoad != null)
                    {
                        onDatabaseLoad(datasetName);
                    }

                    return true;

                }

                // A set that fails to load is dropped and tracking goes on with the others.
                datasets.Remove(datasetName);
                objectTracker.Start();

            }

            // False both when there is no tracker and when Load fails; callers do not distinguish
            // the two.
            return false;

        }

        /// <summary>
        /// Unloads a database that has been previously loaded. 
        /// </summary>
        /// <param name="datasetName"></param>
        /// <returns></returns>
        bool UnloadDataset(string datasetName)
        {

            // If the dataset has been previousley loaded, it should be in here!
            if (datasets.ContainsKey(datasetName))
            {
                // Assumes objectTracker is non-null; an entry can only exist after LoadDataset ran
                // with a tracker.
                objectTracker.Stop();

                StateManager sm = TrackerManager.Instance.GetStateManager();

                foreach (Trackable trackable in datasets[datasetName].GetTrackables())
                {

                    // Passing true also destroys the behaviour GameObjects, so any children added
                    // under a target go with it.
                    sm.DestroyTrackableBehavioursForTrackable(trackable, true);

                }

                objectTracker.DeactivateDataSet(datasets[datasetName]);

                // Activate our object tracker again.
                objectTracker.Start();
                // The entry is removed only after deactivation so the dataset reference is still
                // available above.
                datasets.Remove(datasetName);

                if (onDatabaseUnload != null)
                {
                    onDatabaseUnload(datasetName);
                }

                return true;
            }

            return false;

        }

        /// <summary>
        /// Lets the GlobalTracker Instance handle a trackable being found.
        /// </summary>
        /// <param name="trackableName"></param>
        public void FoundTrackable(string trackableName)
        {
            // Copy-free null check: a handler removed concurrently between the check and the call
            // is not guarded against.
            if (onTrackableFound != null)
            {
                onTrackableFound(trackableName);
            }
        }

        /// <summary>
        /// Lets the GlobalTracker instance handle the loss of a trackable.
        /// </summary>
        /// <param name="trackableName"></param>
        public void LostTrackable(string trackableName)
        {
            if (onTrackableLost != null)
            {
                onTrackableLost(trackableName);
            }
        }
                     
        private void LogLoad(string databaseName)
        {
            Logger.LogAR("[GlobalTracker] Loaded {0}", databaseName);
        }

        private void LogUnload(string databaseName)
        {
            Logger.LogAR("[GlobalTracker] Unloaded {0}", databaseName);
        }

        private void LogFound(string trackableName)
        {
            Logger.LogAR("[GlobalTracker] Found {0}", trackableName);
        }

    }

}
