/*
 * Runs the app's startup and case loading as a persistent singleton. Awake works out the case to
 * load and starts GameActivator, which loads the game scenes, each released episode's global
 * bundle and the current case's room bundle, then raises onGameActivated; that event subscribes
 * the manager to GameManager's state, room and lock events. From then on, state transitions turn
 * the Vuforia camera on for AR and off after a delay otherwise, and load or unload the settings
 * scene. Whenever the asset lock is free, caseToLoad is compared with PlayerManager's current case
 * and CaseChangeSequence runs when they differ. Bundle loads report through the shared
 * bundleLoadStatus field and set isDirty, which later state or room changes clear by unloading
 * unused assets.
 */
using System;
using SELVARIA.DB;
using SELVARIA.Networking;
using SELVARIA.AR;
using SELVARIA.Toolkit;
using SELVARIA.UI;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using Vuforia;
using UnityEngine.SceneManagement;
using UnityEngine;

namespace SELVARIA
{
    /// <summary>
    /// The ApplicationManager manages the application global state machine.
    /// </summary>
    public class ApplicationManager : MonoBehaviour
    {
        public delegate void OnAppUpdateAvailable();
        public delegate void OnGameActivated();
        public delegate void OnEpisodeActivated(EpisodeInfoItem ep);
        public delegate void OnScenesLoading();
        public delegate void OnScenesLoaded();

        /// <summary>
        /// onScenesLoading and onScenesLoaded are raised by AsyncBackgroundLoad, onEpisodeActivated
        /// by EpisodeActivator and onGameActivated by GameActivator.
        /// </summary>
        public OnScenesLoading onScenesLoading;
        public OnScenesLoaded onScenesLoaded;
        public OnGameActivated onGameActivated;
        public OnEpisodeActivated onEpisodeActivated;
        public OnAppUpdateAvailable onAppUpdateAvailable;

        /// <summary>
        /// Set by the first Awake; any later instance destroys its own GameObject.
        /// </summary>
        static ApplicationManager _instance;

        /// <summary>
        /// A unique ID for the user, which is stored on disk.
        /// </summary>
        string _userId;

        /// <summary>
        /// A networking client for the application to talk to the servers.
        /// </summary>
        NetworkingClient _client;

        /// <summary>
        /// EpisodeInfo component on this GameObject, fetched in Awake before GetAppEpisode reads
        /// it.
        /// </summary>
        EpisodeInfo _episodeInfo;

        /// <summary>
        /// When entering the AR state, the camera fades in.  However, Vuforia needs to actually use the whole screen.
        /// The camera view is still rendered underneath the 4KScene, so we need to wait until after the Fader has cleared
        /// to disable the camera.  If we enter the AR state again before the delay has finished, this coroutine is cancelled
        /// without disabling the camera.
        /// </summary>
        public float cameraDisableDelay;

        [SerializeField]
        string settingsName;    //  The name of the settings scene.
        [SerializeField]
        List<string> gameScenes;  //  Names of scenes to initialize on start.

        /// <summary>
        /// Set by AssetBundleLoader and DeactivateMainMenu; cleared only when UnloadUnusedResources
        /// finishes.
        /// </summary>
        bool isDirty;   //  The game has been polluted with assets that need to be unloaded.
        /// <summary>
        /// Guards UnloadUnusedResources so a second call while one is running exits at once.
        /// </summary>
        bool isUnloading;   //  The app is in the process of unloading assets.
        /// <summary>
        /// Starts as GetAppEpisode's result, is rewritten by GameActivator to the case that really
        /// loaded and by CaseChangeSequence; AssetLock_OnReleased compares it with
        /// PlayerManager.currentCase.
        /// </summary>
        int caseToLoad;   //  Which case we should load next.

        /// <summary>
        /// Only AssetBundleLoader's full success path sets Success; on any failure the status stays
        /// at Loading (set by LoadBundle), which callers treat as failure because they test for
        /// anything other than Success.
        /// </summary>
        enum BundleLoadStatus
        {
            Loading,
            Fail,
            Success
        }

        public float updateFrequency = 30.0f; // in seconds

        /// <summary>
        /// The status of the most recent asset bundle load.
        /// </summary>
        BundleLoadStatus bundleLoadStatus;

        /// <summary>
        /// Becomes true only after GameActivator has loaded the current case bundle; ActivateGame
        /// refuses to run once it is set.
        /// </summary>
        bool _gameIsActivated = false;
        /// <summary>
        /// Handle of the pending DisableCameraDelayed coroutine; null after a transition into AR.
        /// </summary>
        Coroutine delayedCameraDeactivation = null;

        public bool runUpdater;

        /// <summary>
        /// Global instance of the application manager.
        /// </summary>
        public static ApplicationManager Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// A unique ID stored on disk.
        /// </summary>
        public string userId
        {
            get { return _userId; }
        }

        /// <summary>
        /// The global networking client.
        /// </summary>
        public NetworkingClient Network
        {
            get { return _client; }
        }

        public EpisodeInfo Episodes
        {
            get { return _episodeInfo; }
        }

        public ArcherAnalytics Analytics
        {
            // Looks the component up on every access rather than caching it.
            get { return GetComponent<ArcherAnalytics>(); }
        }

        public bool gameIsActivated
        {
            get { return _gameIsActivated; }
        }

        private void Awake()
        {
            if (_instance != null && _instance != this)
            {
                Destroy(gameObject);
                return;
            }

            _instance = this;
            Logger.LogAwake(this);

            // don't destroy us, ever.
            DontDestroyOnLoad(gameObject);

            _episodeInfo = GetComponent<EpisodeInfo>();

            // An unset or non-positive delay falls back to 2 seconds.
            if (cameraDisableDelay <= 0.0f)
            {
                cameraDisableDelay = 2.0f;
            }

            // _episodeInfo must already be set here, since GetAppEpisode looks the saved episode
            // up in it.
            _userId = GetUserId();
            caseToLoad = GetAppEpisode();

            Logger.LogHeaderChannel("Core", "[ApplicationManager] Case to load: {0}", caseToLoad);

            _gameIsActivated = false;
            // Clearing the flag first lets ActivateGame proceed unless the LoadingLock is already
            // held.
            ActivateGame();

            // The client gets this MonoBehaviour's StartCoroutine, so any coroutine started
            // through it runs on this object, which survives scene loads.
            _client = new NetworkingClient(StartCoroutine);
            Application.targetFrameRate = 30;
        }

        private void OnEnable()
        {
            Logger.LogEnable(this);
            // Only onGameActivated is subscribed here; the GameManager handlers are added once
            // activation completes, in ApplicationManager_OnGameActivated.
            onGameActivated += ApplicationManager_OnGameActivated;
        }

        private void OnDisable()
        {
            Logger.LogDisable(this);
            // Removes every handler added in OnEnable and ApplicationManager_OnGameActivated;
            // removing a handler that was never added has no effect.
            onGameActivated -= ApplicationManager_OnGameActivated;
            GameManager.onStateTransition -= GameManager_OnStateTransition;
            GameManager.onStateChanged -= GameManager_OnStateChanged;
            GameManager.AssetLock.onReleased -= AssetLock_OnReleased;
            GameManager.LoadingLock.onAcquired -= LoadingLock_OnAcquired;
            GameManager.LoadingLock.onReleased -= LoadingLock_OnReleased;
            GameManager.onRoomChanged -= GameManager_OnRoomChanged;
        }

        /// <summary>
        /// Runs when GameActivator finishes: sets PlayerManager's active case to the case that
        /// really loaded (case 0 after a fallback), and only then starts listening to GameManager
        /// state, room and lock events, so none of those handlers runs before the first content is
        /// in place.
        /// </summary>
        void ApplicationManager_OnGameActivated()
        {
            // Set the active case.
            PlayerManager.SetCase(caseToLoad, true);
            PlayerManager.SetLastItem(PlayerManager.GetLastItem());
            GameManager.onStateTransition += GameManager_OnStateTransition;
            GameManager.onStateChanged += GameManager_OnStateChanged;

            GameManager.AssetLock.onReleased += AssetLock_OnReleased;
            GameManager.LoadingLock.onAcquired += LoadingLock_OnAcquired;
            GameManager.LoadingLock.onReleased += LoadingLock_OnReleased;
            GameManager.onRoomChanged += GameManager_OnRoomChanged;
        }

        /// <summary>
        /// Called when the asset lock frees, and directly from GameManager_OnStateTransition when
        /// it is already free. If PlayerManager's current case differs from the loaded one, for
        /// example caseToLoad 0 while the player has chosen case 3, it starts
        /// CaseChangeSequence(3); when they match it only logs a warning.
        /// </summary>
        void AssetLock_OnReleased()
        {
            Logger.LogCore("[ApplicationManager] AssetLock Released!");

            GameState state = GameManager.state;

            if (state == GameState.Transition)
            {
                state = GameManager.nextState;
            }

            if (caseToLoad == PlayerManager.currentCase)
            {
                Logger.LogCoreWarning("[ApplicationManager] On asset lock release, case remains at {0}, which is the currently loaded case.  Doing nothing.",
                                  caseToLoad);
                return;
            }

            Logger.LogCore("[ApplicationManager] Currently loaded case is {0} while PlayerManager current case is {1}.", caseToLoad, PlayerManager.currentCase);

            StartCoroutine(CaseChangeSequence(PlayerManager.currentCase));
        }

        /// <summary>
        /// Together with LoadingLock_OnReleased, shows the LoadingAlert while the loading lock is
        /// held; both do nothing when no AlertManager exists.
        /// </summary>
        void LoadingLock_OnAcquired()
        {
            if (AlertManager.Instance == null)
            {
                return;
            }

            AlertManager.Instance.DisplayAlert("LoadingAlert");
        }

        void LoadingLock_OnReleased()
        {
            if (AlertManager.Instance == null)
            {
                return;
            }

            AlertManager.Instance.DismissAlert("LoadingAlert");
        }

        /// <summary>
        /// Entering MainMenu without the settings scene loaded loads it additively; any other case
        /// records the state through SetLastState, which keeps only AR, Room and Achievements.
        /// Pending dirty assets are then unloaded.
        /// </summary>
        void GameManager_OnStateChanged()
        {
            if (!IsSceneActive(settingsName) && GameManager.state == GameState.MainMenu)
            {
                Logger.LogUI("Main menu scene not active. Activating...");
                ActivateMainMenu();
            }
            else
            {
                SetLastState(GameManager.state);
            }

            if (isDirty)
            {
                StartCoroutine(UnloadUnusedResources());
            }
        }

        /// <summary>
        /// Any pending camera shutdown is stopped first, so only the latest transition decides the
        /// camera: entering AR turns it on now, anything else schedules DisableCamera after
        /// cameraDisableDelay.
        /// </summary>
        void GameManager_OnStateTransition()
        {
            Logger.LogCore("[ApplicationManager] state transition is starting.");

            if (delayedCameraDeactivation != null)
            {
                StopCoroutine(delayedCameraDeactivation);
            }

            if (GameManager.nextState == GameState.AR)
            {
                EnableCamera();
                delayedCameraDeactivation = null;
            }
            else
            {
                delayedCameraDeactivation = StartCoroutine(DisableCameraDelayed(cameraDisableDelay));
            }

            // Leaving for any state other than MainMenu unloads the settings scene, which then
            // marks the game dirty.
            if (IsSceneActive(settingsName) && GameManager.nextState != GameState.MainMenu)
            {
                Logger.LogUI("Settings scene active. Deactivating...");
                StartCoroutine(DeactivateMainMenu());
            }

            // onReleased fires only on a release, so when nothing holds the lock the case check
            // runs here instead.
            if (!GameManager.AssetLock.Locked)
            {
                AssetLock_OnReleased();
            }
        }

        /// <summary>
        /// Room changes wait 2 seconds before unloading, longer than the 0.25 second default.
        /// </summary>
        void GameManager_OnRoomChanged(string roomName)
        {
            if (isDirty)
            {
                StartCoroutine(UnloadUnusedResources(delay: 2.0f));
            }
        }

        /// <summary>
        /// Collects every loaded scene, additive ones included, by index through SceneManager.
        /// </summary>
        static List<Scene> GetActiveScenes()
        {
            List<Scene> scenes = new List<Scene>();
            int sceneCount = SceneManager.sceneCount;
            for (int i = 0; i < sceneCount; i++)
            {
                scenes.Add(SceneManager.GetSceneAt(i));
            }

            return scenes;
        }

        /// <summary>
        /// True when a loaded scene has this name. Find gives a default Scene when nothing matches,
        /// and the comparison with its name then decides the result.
        /// </summary>
        public static bool IsSceneActive(string sceneName)
        {
            List<Scene> activeScenes = GetActiveScenes();

            return (activeScenes.Find(obj => obj.name == sceneName)).name == sceneName;
        }

        /// <summary>
        /// Returns null for an unknown case number, otherwise that episode's room bundle name.
        /// </summary>
        public string GetCaseBundleName(int caseNum)
        {
            EpisodeInfoItem ep = _episodeInfo.GetEpisode(caseNum);

            if (ep == null) { return null; }

            return ep.roomBundle;
        }

        /// <summary>
        /// Refused while the loading lock is held or after activation has completed.
        /// </summary>
        void ActivateGame()
        {
            if (GameManager.LoadingLock.Locked || gameIsActivated)
            {
                Logger.LogCore("[ApplicationManager] Game activation cancelled.");
                return;
            }

            StartCoroutine(GameActivator());
        }

        /// <summary>
        /// Loads the settings scene additively; AsyncBackgroundLoad does nothing if the loading
        /// lock is held at that moment.
        /// </summary>
        void ActivateMainMenu()
        {
            StartCoroutine(AsyncBackgroundLoad(new List<string> { settingsName }));
        }

        /// <summary>
        /// The game is marked dirty only after the unload finishes, so the next state or room
        /// change frees the scene's leftover assets.
        /// </summary>
        IEnumerator DeactivateMainMenu()
        {
            var operation = SceneManager.UnloadSceneAsync(settingsName);
            yield return operation;
            isDirty = true;
        }

        /// <summary>
        /// When Vuforia has not initialized yet, this call only initializes it and returns without
        /// starting the camera, tracker or video background; a later call made once HasInitialized
        /// is true starts them. A null VuforiaRuntime throws.
        /// </summary>
        public void EnableCamera()
        {
            Logger.LogAR("Trying to enable AR camera features.");

            // Vufoira just leaks memory when enabled and disabled multiple times. We
            // assume that enabling it once and never disabling is as efficient as possible
            Logger.LogAR("Enabling VuforiaAbstractBehaviour!");
            if (VuforiaBehaviour.Instance == null)
            {
                gameObject.AddComponent<VuforiaBehaviour>();
            }
            VuforiaBehaviour.Instance.DoAwake();

            if (VuforiaRuntime.Instance == null)
            {
                throw new UnityException("Vuforia Runtime Instance is null on EnableCamera!");
            }

            if (VuforiaRuntime.Instance.HasInitialized == false)
            {
                Logger.LogARWarning("Vuforia was not initialized when trying to enable camera for AR! Initializing now.");
                VuforiaRuntime.Instance.InitVuforia();
                Logger.LogAR("Vuforia initialized!");
            }
            else
            {
                Logger.LogAR("Vuforia is initialized.  Enabling AR camera features.");
                if (CameraDevice.Instance != null)
                {
                    Logger.LogAR("Setting camera focus mode.");
                    CameraDevice.Instance.Start();
                    // A failed focus-mode request is logged but does not stop tracker or
                    // background startup.
                    if (!CameraDevice.Instance.SetFocusMode(CameraDevice.FocusMode.FOCUS_MODE_CONTINUOUSAUTO))
                    {
                        Logger.LogARError("Setting mode to continuous auto failed");
                    }
                }

                if (TrackerManager.Instance != null)
                {
                    Logger.LogAR("Trying to start ObjectTracker.");

                    var tracker = TrackerManager.Instance.GetTracker<ObjectTracker>();
                    if (tracker != null)
                    {
                        Logger.LogAR("Starting ObjectTracker.");
                        tracker.Start();
                    }
                    else
                    {
                        Logger.LogARError("Failed to start ObjectTracker!!!! TrackerManager.Instance.GetTracker<ObjectTracker>() returned null!");
                    }
                }

                Logger.LogAR("Trying to enable video background.");
                BackgroundPlaneBehaviour bgPlane = FindObjectOfType(typeof(BackgroundPlaneBehaviour)) as BackgroundPlaneBehaviour;
                if (bgPlane != null)
                {
                    Logger.LogAR("Enabling video background.");
                    var bgPlaneMesh = bgPlane.gameObject.GetComponent<MeshRenderer>();
                    if (bgPlaneMesh != null)
                    {
                        bgPlaneMesh.enabled = true;
                    }
                    else
                    {
                        Logger.LogARError("Trying to enable video background!  BGPlaneMesh is null!");
                    }
                }
                else
                {
                    Logger.LogARError("Failed to enable video background!");
                }
            }
        }

        /// <summary>
        /// Undoes EnableCamera in reverse order: hides the video background, stops the
        /// ObjectTracker, then stops the camera device. Returns early when Vuforia is missing or
        /// not initialized.
        /// </summary>
        public void DisableCamera()
        {
            if (VuforiaRuntime.Instance == null)
            {
                Logger.LogARError("Vuforia Runtime Instance is null on DisableCamera!");
                return;
            }

            if (VuforiaRuntime.Instance.HasInitialized == false)
            {
                Logger.LogARError("Vuforia was not initialized when trying to DISABLE camera!  Doing nothing.");
                return;
            }

            Logger.LogAR("Disabling AR camera features.");

            BackgroundPlaneBehaviour bgPlane = FindObjectOfType(typeof(BackgroundPlaneBehaviour)) as BackgroundPlaneBehaviour;
            if (bgPlane != null)
            {
                var bgPlaneMesh = bgPlane.gameObject.GetComponent<MeshRenderer>();
                if (bgPlaneMesh != null)
                {
                    bgPlaneMesh.enabled = false;
                }
            }

            if (TrackerManager.Instance != null)
            {
                var tracker = TrackerManager.Instance.GetTracker<ObjectTracker>();
                if (tracker != null)
                {
                    TrackerManager.Instance.GetTracker<ObjectTracker>().Stop();
                }
            }

            if (CameraDevice.Instance != null)
            {
                CameraDevice.Instance.Stop();
            }
        }

        /// <summary>
        /// Returns the saved episode if EpisodeInfo has it and marks it released, otherwise 0; for
        /// example a saved 4 whose isReleased is false yields 0.
        /// </summary>
        public int GetAppEpisode()
        {
            int saved = PlayerManager.GetSavedEpisode();

            EpisodeInfoItem ep = _episodeInfo.GetEpisode(saved);

            if (ep == null)
            {
                Logger.LogWarning("[ApplicationManager] Episode info not found for episode {0}", saved);
                return 0;
            }

            if (ep.isReleased == false)
            {
                Logger.LogWarning("[ApplicationManager] Saved episode is no longer active: {0}", saved);
                return 0;
            }

            return saved;
        }

        /// <summary>
        /// The first call generates a GUID and stores it under user_id; later calls return the
        /// stored value, so the id stays the same across launches.
        /// </summary>
        public string GetUserId()
        {
            string stored = DataService.GetKeyVal("user_id");
            if (string.IsNullOrEmpty(stored))
            {
                stored = Guid.NewGuid().ToString();
                DataService.SetKeyVal("user_id", stored);
            }

            return stored;
        }

        /// <summary>
        /// False when no database exists yet; otherwise whether the player owns archer_nexus.
        /// </summary>
        public bool HasPlayed()
        {
            if (!DataService.DatabaseExists())
            {
                return false;
            }

            return PlayerManager.HasItem("archer_nexus");
        }

        /// <summary>
        /// Room when nothing is stored; otherwise the stored integer cast back to GameState.
        /// int.Parse throws a FormatException if the stored text is not a number.
        /// </summary>
        public static GameState GetLastState()
        {
            string lastState = DataService.GetKeyVal("lastGameState");
            if (string.IsNullOrEmpty(lastState))
            {
                return GameState.Room;
            }

            return (GameState)int.Parse(lastState);
        }

        /// <summary>
        /// Only AR, Room and Achievements are stored; any other state leaves the earlier value
        /// untouched, so GetLastState returns the latest of those three, or Room.
        /// </summary>
        public static void SetLastState(GameState state)
        {
            switch (state)
            {
                case GameState.AR:
                case GameState.Room:
                case GameState.Achievements:
                    DataService.SetKeyVal("lastGameState", ((int)state).ToString());
                    break;
            }
        }

        /// <summary>
        /// Builds streamingAssetsPath/Bundles/platform folder/bundleName, where the platform folder
        /// comes from Util.GetPlatformForAssetBundles; a bundle named case1 ends the path with
        /// case1.
        /// </summary>
        public static string GetBundleAbsolutePath(string bundleName)
        {
            return Path.Combine(Application.streamingAssetsPath,
                                string.Format("Bundles/{0}/{1}",
                                              Toolkit.Util.GetPlatformForAssetBundles(Application.platform),
                                              bundleName));
        }

        /// <summary>
        /// Started by GameManager_OnStateTransition and stopped there if another transition begins
        /// before the wait ends.
        /// </summary>
        IEnumerator DisableCameraDelayed(float delayInSeconds)
        {
            yield return new WaitForSeconds(delayInSeconds);
            DisableCamera();
        }

        /// <summary>
        /// Resets the status to Loading first, so a Success left from an earlier bundle cannot be
        /// read as this load's result.
        /// </summary>
        IEnumerator LoadBundle(string bundleName)
        {
            bundleLoadStatus = BundleLoadStatus.Loading;
            string absolutePath = GetBundleAbsolutePath(bundleName);
            yield return StartCoroutine(AssetBundleLoader(absolutePath));
        }

        /// <summary>
        /// Loads the global assetbundle for an episode and enables it if it's released.
        /// </summary>
        /// <param name="ep"></param>
        /// <returns></returns>
        IEnumerator EpisodeActivator(EpisodeInfoItem ep)
        {
            // An empty globalBundle skips loading and still marks the episode released.
            if (!String.IsNullOrEmpty(ep.globalBundle))
            {
                Logger.LogCore("Loading global episode bundle {0}", ep.globalBundle);
                yield return StartCoroutine(LoadBundle(ep.globalBundle));

                if (bundleLoadStatus != BundleLoadStatus.Success)
                {
                    Logger.LogError("Failed to load global bundle for {0}!", ep.globalBundle);
                    // Marking the episode unreleased makes GameActivator fall back to episode 0 if
                    // this was the case to load.
                    ep.isReleased = false;
                    yield break;
                }
            }

            ep.isReleased = true;

            if (onEpisodeActivated != null)
            {
                onEpisodeActivated(ep);
            }
        }

        void IncrementLoadingNumber()
        {
            MainMenuLoadingOutput.IncrementLoadQuantity();
        }

        /// <summary>
        /// Formats the message, shows it on the loading screen only during AppInitialization or
        /// MainMenu, and always advances the load counter; LogConsoleError does not advance it.
        /// </summary>
        void LogConsole(object message, params object[] objs)
        {
            string displayMessage = string.Format(message.ToString(), objs);
            if (GameManager.state == GameState.AppInitialization ||
                GameManager.state == GameState.MainMenu)
            {
                if (MainMenuLoadingOutput.Instance != null)
                {
                    MainMenuLoadingOutput.SetConsoleText(displayMessage);
                }
            }

            Logger.LogLoader(displayMessage);
            IncrementLoadingNumber();
        }

        void LogConsoleError(object message, params object[] objs)
        {
            Logger.LogError(message, objs);
        }

        /// <summary>
        /// This coroutine starts the game itself.  It first loads the game scenes and the
        /// released episodes, then loads the content for the current case.
        /// </summary>
        /// <returns></returns>
        IEnumerator GameActivator()
        {
            Logger.LogHeaderChannel("Core", "Game activating!");
            // Waits a single frame for the loading output when it is missing; it is not checked
            // again.
            if (MainMenuLoadingOutput.Instance == null)
            {
                yield return null;
            }

            // The target counts one for the main content, one per released episode library and one
            // for the case content, matching the LogConsole calls below; 3 released episodes give
            // 5.
            MainMenuLoadingOutput.SetLoadQuantity(2 + _episodeInfo.NumberOfReleasedEpisodes());

            LogConsole("Loading main content");

            // If the first game scene is already loaded, scene loading is skipped and the game
            // ends in Room instead of MainMenu.
            bool gamePresent = false;
            if (IsSceneActive(gameScenes[0]))
            {
                gamePresent = true;
            }
            else
            {
                yield return StartCoroutine(AsyncBackgroundLoad(gameScenes));
            }

            // Held across the episode and case bundle loads and released only after
            // onGameActivated has fired.
            GameManager.LoadingLock.Acquire(this);

            foreach (EpisodeInfoItem ep in _episodeInfo.GetEpisodes())
            {
                if (ep.isReleased)
                {
                    if (ep.epNumber > 0)
                    {
                        LogConsole("Loading library for case {0}.", ep.epNumber);
                    }
                    else
                    {
                        LogConsole("Loading library for Archer's Office.");
                    }

                    yield return EpisodeActivator(ep);
                }
                else
                {
                    Logger.LogCore("Episode {0} is not yet released; not loading episode global bundle.", ep.epName);
                }
            }

            // Chooses the case content: the requested case if released, else episode 0; stops with
            // an error when even episode 0 is unreleased.
            EpisodeInfoItem currentEp = _episodeInfo.GetEpisode(caseToLoad);

            if (!currentEp.isReleased)
            {
                currentEp = _episodeInfo.GetEpisode(0);
            }

            if (currentEp.isReleased == false && currentEp.epNumber <= 0)
            {
                LogConsoleError("Tutorial content missing!");
                yield break;
            }

            if (currentEp.epNumber > 0)
            {
                LogConsole("Loading content for case {0}.", currentEp.epNumber);
            }
            else
            {
                LogConsole("Loading content for Archer's Office.");
            }

            yield return StartCoroutine(LoadBundle(currentEp.roomBundle));

            // On failure, retries with episode 0; if the failing load already was episode 0 or
            // lower, the coroutine stops. For example case 2 fails, episode 0 loads, and
            // caseToLoad becomes 0.
            while (bundleLoadStatus != BundleLoadStatus.Success)
            {
                LogConsoleError("Failed to load content for {0}!", currentEp);
                if (currentEp.epNumber <= 0)
                {
                    yield break;
                }
                currentEp = _episodeInfo.GetEpisode(0);
                yield return StartCoroutine(LoadBundle(currentEp.roomBundle));
            }
            // Records the case that really loaded, which AssetLock_OnReleased compares against.
            caseToLoad = currentEp.epNumber;

            _gameIsActivated = true;

            if (onGameActivated != null)
            {
                onGameActivated();
            }

            GameManager.LoadingLock.Release(this);

            if (gamePresent)
            {
                GameManager.state = GameState.Room;
            }
            else
            {
                GameManager.state = GameState.MainMenu;
            }

            MainMenuLoadingOutput.Clear();
            Logger.LogHeaderChannel("Core", "Game activation complete.");
        }

        /// <summary>
        /// Loads the scenes specified asynchronously, in additive mode.
        /// </summary>
        /// <param name="scenes">A list of scene names to load.</param>
        /// <returns></returns>
        IEnumerator AsyncBackgroundLoad(List<string> scenes)
        {
            // Acts as a single check: if another load holds the lock, this logs and ends without
            // loading any scene.
            while (GameManager.LoadingLock.Locked)
            {
                Logger.LogUIError("There is already another mode in the process of loading!");
                yield break;
            }

            // Load the scene in the background
            string tmp = string.Empty;
            foreach (string s in scenes)
            {
                tmp += s + ",";
            }
            Logger.LogUI("Loading scenes: {0}", tmp);

            // Held for all the scene loads, so another AsyncBackgroundLoad started meanwhile exits
            // at the check above.
            GameManager.LoadingLock.Acquire(this);

            // On scenes loading
            if (onScenesLoading != null)
            {
                onScenesLoading();
            }

            yield return new WaitForEndOfFrame();

            // Scenes load one after another, each finished before the next starts.
            foreach (string scene in scenes)
            {
                Logger.LogLoader("Loading scene '{0}'...", scene);
                var operation = SceneManager.LoadSceneAsync(scene, LoadSceneMode.Additive);
                while (!operation.isDone)
                {
                    yield return null;
                }
            }

            GameManager.LoadingLock.Release(this);

            if (onScenesLoaded != null)
            {
                onScenesLoaded();
            }
        }

        /// <summary>
        /// Loads an asset bundle and instantiates all assets contained in it, then unloads the asset bundle.
        /// Assumes only one asset is present in each asset bundle.
        /// </summary>
        /// <param name="bundlePath">The path of the asset bundle to load and unload.  Cannot be null or empty.</param>
        /// <returns></returns>
        public IEnumerator AssetBundleLoader(string bundlePath)
        {
            // Waits frame by frame, logging each time, until both ARContentManager and ContentPool
            // exist.
            while (ARContentManager.Instance == null || ContentPool.Instance == null)
            {
                LogConsoleError("Waiting for ARContentManager");
                yield return null;
            }

        Logger.LogHeaderChannel("Core", "Loading asset bundle {0}: {1}", bundlePath, File.Exists(bundlePath));
        Logger.LogCoreWarning(bundlePath);

        WWW www = new WWW(bundlePath);

        while (!www.isDone)
        {
            yield return www;
        }

        // A download error leaves bundleLoadStatus at Loading, which callers treat as failure.
        if (!String.IsNullOrEmpty(www.error))
        {
            LogConsoleError("WWW Error: {0}", www.error);
            www.Dispose();
            yield break;
        }

        AssetBundle bundle = www.assetBundle;
        AssetBundleRequest request = bundle.LoadAllAssetsAsync();

        while (!request.isDone)
        {
            Logger.LogLoader("Loading {0}...", bundle);
            yield return request;
        }

        Logger.LogLoader("Finished loading {0}", bundle);

        UnityEngine.Object[] assets = request.allAssets;
        if (request.allAssets == null)
        {
            LogConsoleError("No assets in bundle at {0}", bundlePath);
            bundle.Unload(true);
            www.Dispose();
            yield break;
        }

        // A bundle must hold exactly one asset; otherwise the bundle and its loaded assets are
        // unloaded and Success is never set.
        if (assets.Length != 1)
        {
            LogConsoleError("There should only be a single asset in {0}", bundlePath);
            bundle.Unload(true);
            www.Dispose();
            yield break;
        }

        Logger.LogHeaderChannel("Core", "Loading asset {0} from {1}", assets[0].name, bundlePath);

        // The single asset is instantiated as a GameObject and activated.
        GameObject content = Instantiate((assets[0] as GameObject));
        content.SetActive(true);

        assets = new UnityEngine.Object[0];

        // The bundle is then unloaded with false, which frees the bundle but keeps the assets the
        // new object uses; isDirty lets UnloadUnusedResources free leftovers later.
        isDirty = true;

        // Unload the asset bundle 
        
        if (bundle != null) { bundle.Unload(false); }
        www.Dispose();

        Logger.LogHeaderChannel("Core", "Assetbundle load operation complete.");

        // Success is set only here, at the end of the full path.
        bundleLoadStatus = BundleLoadStatus.Success;
        }

        /// <summary>
        /// Otherwise waits delay seconds, unloads unused assets twice 0.25 seconds apart, then
        /// clears both flags.
        /// </summary>
        IEnumerator UnloadUnusedResources(float delay = 0.25f)
        {
            if (isUnloading) { yield break; }
            isUnloading = true;
            yield return new WaitForSeconds(delay);
            yield return Resources.UnloadUnusedAssets();
            yield return new WaitForSeconds(0.25f);
            yield return Resources.UnloadUnusedAssets();
            isUnloading = false;
            isDirty = false;
        }

        /// <summary>
        /// Switches the loaded content to caseId. caseToLoad is updated first, so a later lock
        /// release sees the new case as current. Both locks are held while items from other cases
        /// are cleared, resources freed and the room bundle loaded; a missing episode throws before
        /// any lock is taken, and a failed load releases both locks before throwing.
        /// </summary>
        IEnumerator CaseChangeSequence(int caseId)
        {
            EpisodeInfoItem ep = _episodeInfo.GetEpisode(caseId);

            if (ep == null)
            {
                throw new UnityException(string.Format("No content for case {0}!", caseId));
            }

            Logger.LogHeaderChannel("Core", "Loading content for case {0}", ep.epNumber);

            caseToLoad = caseId;

            string bundleName = ep.roomBundle;
            GameManager.TransitionLock.Acquire(this);
            GameManager.LoadingLock.Acquire(this);

            Library.ClearNonCaseItems(caseId);
            ARContentManager.Instance.ClearNonCaseItems(caseId);
            MessageDisplayManager.Instance.ClearNonCaseIcons(caseId);

            yield return StartCoroutine(UnloadUnusedResources(0.25f));
            yield return StartCoroutine(LoadBundle(bundleName));

            if (bundleLoadStatus != BundleLoadStatus.Success)
            {
                GameManager.LoadingLock.Release(this);
                GameManager.TransitionLock.Release(this);
                throw new UnityException(string.Format("Failed to load content bundle for {0}!", caseId));
            }

            Logger.LogHeaderChannel("Core", "Finished loading content for case {0}", caseId);

            GameManager.LoadingLock.Release(this);
            GameManager.TransitionLock.Release(this);
        }
    }
}
