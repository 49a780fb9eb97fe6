/*
 * Drives a Vuforia image tracker for one configured data set. Init records the settings and calls
 * Setup, which downloads the target assets plus the .dat/.xml pair through IOManager.
 * HandleDataSetIORequestComplete then fetches each target asset into targetDatas via
 * GotTargetAsset and, once Vuforia is ready, LoadOrGetDataSet reuses or loads the data set. It
 * then starts the CreateTrackables coroutine, which hands a QCARTargetData per trackable to
 * addTarget, and activates the set. Activation and deactivation are deferred through
 * WaitInitialized. The tracker and its on/off flag are static, so all instances share them under
 * trackerLock.
 */
using UnityEngine;

using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Utilities;
using Targets;
using SelvoZa.ORE.Modules.CalleNo.Scanners;

public class QCARScanner : ScannerBase, IConnectivityResponder
{
    #region Fields/Properties

    /// <summary>
    /// Taken from the static nextInstanceID counter in Init and used only to prefix log and error
    /// messages, so instances sharing the one tracker can be told apart.
    /// </summary>
    private int instanceID;

    #region Objects

    private string datPath;

    private string xmlPath;

    /// <summary>
    /// Maps trackable IDs, as strings, to asset paths; Setup downloads its values, GotTargetAsset
    /// searches it by value and CreateTrackables matches its keys against each trackable's ID.
    /// </summary>
    private Dictionary<string, string> targetDataPaths;

    /// <summary>
    /// Filled by GotTargetAsset with the loaded asset for each key of targetDataPaths; the first
    /// asset stored for a key is kept and later ones are ignored. CreateTrackables reads it, so a
    /// trackable reached before its asset arrives gets no target.
    /// </summary>
    private Dictionary<string, IInitializableTarget> targetDatas = new Dictionary<string, IInitializableTarget>();

    #endregion

    #region Control

    private bool preload;

    private bool downloadOnly;

    private DataSet dataSet;

    /// <summary>
    /// Set by OnInitialized; until then WaitInitialized only records the pending action.
    /// </summary>
    private bool inited = false;

    /// <summary>
    /// Holds only the latest action passed to WaitInitialized, so earlier pending ones are
    /// replaced. Example: DoActivate then DoDeactivate before initialisation leaves only the
    /// tracker stop to run.
    /// </summary>
    private Action finishedInitAction;

    private object initLock = new object();

    private object dataSetLock = new object();

    /// <summary>
    /// Per-instance flag, unlike the static trackerActive; it flips at once in DoActivate and
    /// DoDeactivate while the tracker call itself may run later.
    /// </summary>
    private bool scannerIsActive = false;

    #endregion

    #endregion

    /// <summary>
    /// Registered in Init through ARManager.WaitVuforiaInitialized; passing null makes
    /// WaitInitialized run whatever action is already pending without replacing it.
    /// </summary>
    public void OnInitialized()
    {
        inited = true;
        WaitInitialized(null);
    }

    /// <summary>
    /// Each call goes through ARManager.WaitVuforiaInitialized; in its callback, under initLock, a
    /// non-null action becomes the pending one, and the pending action runs only once inited is
    /// true. After initialisation a new action therefore runs as soon as that callback fires.
    /// </summary>
    public void WaitInitialized(Action initAction)
    {
        ARManager.WaitVuforiaInitialized(() =>
            {
                lock (initLock)
                {
                    if (initAction != null)
                    {
                        finishedInitAction = initAction;
                    }
                    if (inited && finishedInitAction != null)
                    {
                        finishedInitAction();
                    }
                }
            });
    }

    #region Tracker

    private static ImageTracker sImageTracker
    {
        get
        {
            return TrackerManager.Instance.GetTracker<ImageTracker>();
        }
    }

    /// <summary>
    /// Static, so IDs keep rising across every instance in the process; the first instance gets 1.
    /// </summary>
    private static int nextInstanceID = 1;

    /// <summary>
    /// Shared by all instances because it reflects the single image tracker; each change is made
    /// under trackerLock.
    /// </summary>
    private static bool trackerActive = false;

    private static object trackerLock = new object();

    /// <summary>
    /// Requests the tracker start.  If tracker is active this method does nothing.
    /// </summary>
    private void RequestTrackerStart()
    {
        lock (trackerLock)
        {
            if (trackerActive) return;
            // Stores Start's result, so a failed start leaves the flag false and a later request
            // tries again.
            trackerActive = sImageTracker.Start();
        }
    }

    /// <summary>
    /// Requests the tracker stop.  If tracker is inactive this method does nothing.
    /// </summary>
    private void RequestTrackerStop()
    {
        lock (trackerLock)
        {
            if (!trackerActive) return;
            sImageTracker.Stop();
            trackerActive = false;
        }
    }

    private void RequestTrackerDispose()
    {
    }

    private IEnumerable<DataSet> RequestTrackerDataSets()
    {
        IEnumerable<DataSet> dataSets = null;
        lock (trackerLock)
        {
            dataSets = sImageTracker.GetDataSets();
        }
        return dataSets;
    }

    private DataSet RequestTrackerNewDataSet()
    {
        DataSet dataSet;
        lock (trackerLock)
        {
            dataSet = sImageTracker.CreateDataSet();
        }
        return dataSet;
    }

    private void RequestTrackerActivateDataSet(DataSet dataSet)
    {
        lock (trackerLock)
        {
            // A running tracker is stopped around ActivateDataSet and restarted afterwards;
            // trackerActive is left as it was.
            if (trackerActive)
            {
                sImageTracker.Stop();
            }
            sImageTracker.ActivateDataSet(dataSet);
            if (trackerActive)
            {
                sImageTracker.Start();
            }
        }
    }

    #endregion

    #region IScanner Methods

    public void Init(bool preload, string datPath, string xmlPath, Dictionary<string, string> targetDataPaths, ARManager.ARStateChangedRegister register, bool downloadOnly, Action<ScannerTargetData> addTarget)
    {
        instanceID = nextInstanceID;
        nextInstanceID++;
        Utilities.Log.Debug("QCARScanner::Init - instanceID = " + instanceID);
        base.Init(addTarget);
        this.preload = preload;
        this.datPath = datPath;
        this.xmlPath = xmlPath;
        this.targetDataPaths = targetDataPaths;
        this.downloadOnly = downloadOnly;
        this.addTarget = addTarget;
        RegisterARStateChanged(register);
        // OnInitialized releases any action queued by DoActivate or DoDeactivate once Vuforia is
        // ready; Setup starts the downloads right away without waiting for it.
        ARManager.WaitVuforiaInitialized(OnInitialized);
        Setup();
    }

    private void Setup()
    {
        if (!downloadOnly)
        {
            // Called with false, this removes the instance as a connectivity responder;
            // GotConnectionResponse is reached only while it is registered.
            ListenForConnectivityUpdates(false);
        }
        string[] paths = targetDataPaths.Values.ToArray();
        // A path starting with "#QCAR/" names a bundled resource, so the .dat and .xml are not
        // downloaded. Example: three target paths and a file-based xml give five entries, datPath
        // at index 3 and xmlPath at index 4.
        if (!xmlPath.StartsWith("#QCAR/"))
        {
            Array.Resize(ref paths, paths.Length + 2);
            paths[paths.Length - 2] = datPath;
            paths[paths.Length - 1] = xmlPath;
        }
        // HandleDataSetIORequestComplete receives the outcome; a null or empty error means
        // success.
        IOManager.Download(paths, HandleDataSetIORequestComplete);
    }

    protected override bool DoActivate()
    {
        // Repeated activation only logs a warning and still reports success.
        if (scannerIsActive)
        {
            Log.Warning("(" + instanceID + ")QCARSCanner::DoActivate() instance is already active");
            return true;
        }
        WaitInitialized(() =>
            {
                RequestTrackerStart();
            });
        Utilities.Log.Debug("(" + instanceID + ")QCAR Scanner: Activating");
        // Set straight away although the tracker start waits for initialisation; a DoDeactivate
        // before then replaces the pending start with a stop.
        scannerIsActive = true;
        return true;
    }

    protected override bool DoDeactivate()
    {
        if (!scannerIsActive)
        {
            Log.Warning("(" + instanceID + ")QCARSCanner::DoDeactivate() instance is already inactive");
            return true;
        }
        WaitInitialized(() =>
            {
                RequestTrackerStop();
            });
        Utilities.Log.Debug("(" + instanceID + ")QCAR Scanner: Deactivating");
        scannerIsActive = false;
        return true;
    }

    protected override bool DoDestroy()
    {
        // DestroyTargets runs before dataSet is cleared because it needs the data set to find this
        // instance's trackables.
        Deactivate();
        DestroyTargets();
        dataSet = null;
        RequestTrackerDispose();
        return true;
    }

    #endregion

    #region Target Completions

    private void GotTargetAsset(IInitializableTarget data, string url, string error)
    {
        if (string.IsNullOrEmpty(error))
        {
            // Reverse lookup by value: the first key whose path equals the url. With duplicate
            // paths only that first key gets the asset.
            string key = targetDataPaths.FirstOrDefault(x => x.Value == url).Key;
            // In download-only mode assets are fetched but not kept.
            if (!downloadOnly && !targetDatas.ContainsKey(key))
            {
                targetDatas.Add(key, data);
            }
        }
        else
        {
            ErrorSystem.RaiseHardError(new IOException("QCAR Scanner: Handle Target IO Request Complete: Target Download Error: " + error), GlobalDataKeys.ErrorKeys.DOWNLOAD_ERROR);
        }
    }

    #endregion

    #region Network Requests

    private void HandleDataSetIORequestComplete(string error)
    {
        if (string.IsNullOrEmpty(error))
        {
            // Target assets are fetched unless the scanner only downloads, and even then they are
            // fetched when preload is set.
            if (!downloadOnly || preload)
            {
                foreach (string path in targetDataPaths.Values)
                {
                    IOManager.GetTarget(path, GotTargetAsset, false);
                }
            }
            if (!downloadOnly)
            {
                // The local path of the .xml is resolved now; loading it waits for Vuforia.
                string path = IOManager.GetLocalPath(xmlPath, false);
                ARManager.WaitVuforiaInitialized(() =>
                    {
                        LoadOrGetDataSet(path);
                    });
            }
            // A scanner already activated stays Active; any other state becomes Inactive once the
            // downloads succeed.
            if (Status != ObjectStatus.Active)
            {
                Status = ObjectStatus.Inactive;
            }
        }
        else
        {
            Status = ObjectStatus.Error;
        }
    }

    private void ListenForConnectivityUpdates(bool listen)
    {
        if (listen)
        {
            IOManager.RegisterConnectivityResponder(this);
        }
        else
        {
            IOManager.UnregisterConnectivityResponder(this);
        }
    }

    public void GotConnectionResponse(ConnectivityStatus connectivityStatus)
    {
        if (connectivityStatus == ConnectivityStatus.FullConnectivity)
        {
            Status = ObjectStatus.Init;
            // Status returns to Init and Setup runs again, marshalled onto the main thread through
            // Loom rather than on the thread that delivered the response.
            Loom.QueueOnMainThread(Setup);
        }
    }

    #endregion

    #region Data Management

    /// <summary>
    /// Loads the data set from the given filepath or gets it from memory if already loaded.
    /// </summary>
    /// <param name="path">
    /// A <see cref="String"/>
    /// </param>
    private void LoadOrGetDataSet(string filePath)
    {
        Utilities.Log.Debug("(" + instanceID + ")QCAR Scanner: Load or Get Data Set: " + filePath);

        lock (dataSetLock)
        {
            // Adjust the path to function on all platforms
            filePath = Path.GetFullPath(filePath);

            // Locate an already existing data set that is equal to the one currently being accessed as to not duplicate (memory allocation error)
            DataSet[] ds = RequestTrackerDataSets().Where(loadedSet => String.Compare(Path.GetFullPath(loadedSet.Path), filePath, StringComparison.InvariantCultureIgnoreCase) == 0).ToArray();
            // Data sets are compared by full path, ignoring case, so the same file is not loaded
            // twice. For a "#QCAR/" resource the comparison still uses the passed local path, not
            // the resource name.
            if (ds.Length > 0)
            {
                // This data set is already in memory, so load in all missing Trackables
                this.dataSet = ds[0];
            }
            else
            {
                // Create and load a new data set (when targets/databases are being updated)
                this.dataSet = RequestTrackerNewDataSet();
                if (xmlPath.StartsWith("#QCAR/"))
                {
                    // Remove the keyword
                    string resPath = xmlPath.Remove(0, "#QCAR/".Length);
                    // On load failure the error is raised, Status becomes Error and the method
                    // returns, so neither CreateTrackables nor activation happens.
                    if (!dataSet.Load(resPath))
                    {
                        ErrorSystem.RaiseHardError(new Exception("(" + instanceID + ")QCAR Scanner: Load Data Set: Failed to load data set."), GlobalDataKeys.ErrorKeys.LOCAL_CONTENT_ERROR);
                        Status = ObjectStatus.Error;
                        return;
                    }
                }
                else
                {                    
                    if (!dataSet.Load(filePath, DataSet.StorageType.STORAGE_ABSOLUTE))
                    {                        
                        ErrorSystem.RaiseHardError(new Exception("(" + instanceID + ")QCAR Scanner: Load Data Set: Failed to load data set."), GlobalDataKeys.ErrorKeys.LOCAL_CONTENT_ERROR);
                        Status = ObjectStatus.Error;
                        return;
                    }
                }
            }
            // Started for both reused and new data sets; it pairs each trackable with its asset
            // over several frames.
            StartCoroutine(CreateTrackables());
        }
        // Activate it!
        // This should deactivate all other tracked sources, even other ones that are already loaded, when a new one is chosen/added
        RequestTrackerActivateDataSet(dataSet);        
    }


    private IEnumerator CreateTrackables()
    {
        // Only trackable behaviours belonging to this instance's dataSet are processed; a frame is
        // yielded before each one to spread the work.
        foreach (TrackableBehaviour trackableBehaviour in TrackerManager.Instance.GetStateManager().GetTrackableBehaviours().Where(trackableBehaviour => dataSet.GetTrackables().Contains(trackableBehaviour.Trackable)))
        {
            yield return null;
            Target target = null;
            string targetDataID = null;
            string url = null;
            // Trackable IDs are compared as strings with the dictionary keys. With no match, or no
            // stored asset yet, target stays null and QCARTargetData.Create later reports the
            // failure.
            if (targetDataPaths.ToArray().Length > 0)
            {
                foreach (KeyValuePair<string, string> pair in targetDataPaths)
                {
                    if (pair.Key == trackableBehaviour.Trackable.ID.ToString())
                    {
                        url = pair.Value;
                        yield return null;
                        targetDataID = pair.Key;
                        if (targetDatas.ContainsKey(targetDataID))
                        {
                            target = (Target)targetDatas[targetDataID];
                            if (target != null)
                            {
                                break;
                            }
                        }
                    }
                }
            }
            
            // The size comes from the trackable cast to ImageTarget.
            var createdTarget = new QCARTargetData(target, trackableBehaviour, ((ImageTarget)trackableBehaviour.Trackable).GetSize());
            yield return null;
            addTarget(createdTarget);
            // Only trackables paired with a target are preloaded.
            if (preload && target != null)
            {
                // The target manager initialises the target on its next update; then its chapters can download.
                yield return null;
                Utilities.Log.Debug("QCAR Scanner: Preloading: " + url);
                target.BeginDownloading();
            }
        }
    }

    private void DestroyTargets()
    {
        // Skips all cleanup when the tracker manager, its state manager or dataSet is missing, as
        // after DoDestroy has cleared dataSet.
        if (TrackerManager.Instance == null || TrackerManager.Instance.GetStateManager() == null || dataSet == null)
        {
            Log.Warning("(" + instanceID + ")QCARScanner::DestroyTargets aborting due to null value(s)");
            return;
        }
        IEnumerable<TrackableBehaviour> trackableBehaviours = TrackerManager.Instance.GetStateManager().GetTrackableBehaviours().Where(trackableBehaviour => dataSet.GetTrackables().Contains(trackableBehaviour.Trackable));
        foreach (TrackableBehaviour trackableBehaviour in trackableBehaviours)
        {
            if (trackableBehaviour != null)
            {
                Utilities.Log.Debug("(" + instanceID + ")Destroying " + trackableBehaviour.name);
                // Only the event handler component is removed; the trackable behaviour and its
                // game object stay. Unity destroys the component after the current update loop.
                CoreTrackableEventHandler coreTrackableEventHandler = trackableBehaviour.gameObject.GetComponent<CoreTrackableEventHandler>();
                if (coreTrackableEventHandler != null)
                {
                    UnityEngine.Object.Destroy(coreTrackableEventHandler);
                }
            }
        }
    }
    #endregion
}
