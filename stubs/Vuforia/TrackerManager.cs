// Stand-in for Vuforia (QCAR 3.x): TrackerManager, StateManager, ImageTracker and DataSet. A data set loads
// from a Vuforia target database (.xml with a .dat beside it): one GameObject with a TrackableBehaviour per
// <ImageTarget name="..." size="w h"/> of the xml, in xml order. Nothing is recognised here (see TrackableBehaviour).
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using UnityEngine;

public class TrackerManager
{
  private static TrackerManager instance;
  public static TrackerManager Instance { get { return instance ?? (instance = new TrackerManager()); } }
  internal static void ResetInstance() { instance = null; }
  static TrackerManager() { EngineHost.Resetting += ResetInstance; }

  private readonly StateManager stateManager = new StateManager();
  private ImageTracker imageTracker;

  /// <summary>The tracker once initialised, else null (only the ImageTracker exists here).</summary>
  public T GetTracker<T>() where T : class
  {
    return imageTracker as T;
  }

  public T InitTracker<T>() where T : class
  {
    if (typeof(T) == typeof(ImageTracker) && imageTracker == null)
      imageTracker = new ImageTracker();
    return GetTracker<T>();
  }

  public StateManager GetStateManager()
  {
    return stateManager;
  }
}

public class StateManager
{
  private readonly List<TrackableBehaviour> trackableBehaviours = new List<TrackableBehaviour>();

  internal void Add(TrackableBehaviour trackableBehaviour)
  {
    trackableBehaviours.Add(trackableBehaviour);
  }

  /// <summary>The trackables' behaviours that have not been destroyed.</summary>
  public IEnumerable<TrackableBehaviour> GetTrackableBehaviours()
  {
    return trackableBehaviours.Where(tb => tb != null).ToArray();
  }
}

public class ImageTracker
{
  private readonly List<DataSet> dataSets = new List<DataSet>();
  private readonly List<DataSet> activeDataSets = new List<DataSet>();
  private bool started;

  internal ImageTracker() { }

  public bool Start()
  {
    started = true;
    return true;
  }

  /// <summary>With no tracking, every trackable in view is lost.</summary>
  public void Stop()
  {
    started = false;
    foreach (TrackableBehaviour tb in activeDataSets.SelectMany(ds => ds.Behaviours).Where(tb => tb != null))
      if (tb.CurrentStatus >= TrackableBehaviour.Status.DETECTED)
        tb.SetStatus(TrackableBehaviour.Status.NOT_FOUND);
  }

  public DataSet CreateDataSet()
  {
    DataSet dataSet = new DataSet();
    dataSets.Add(dataSet);
    return dataSet;
  }

  public bool ActivateDataSet(DataSet dataSet)
  {
    if (dataSet == null || !dataSet.Loaded || !dataSets.Contains(dataSet))
      return false;
    if (!activeDataSets.Contains(dataSet))
      activeDataSets.Add(dataSet);
    return true;
  }

  public IEnumerable<DataSet> GetDataSets()
  {
    return dataSets.ToArray();
  }

  /// <summary>Extended-tracked trackables are lost.</summary>
  public bool ResetExtendedTracking()
  {
    foreach (TrackableBehaviour tb in activeDataSets.SelectMany(ds => ds.Behaviours).Where(tb => tb != null))
      if (tb.CurrentStatus == TrackableBehaviour.Status.EXTENDED_TRACKED)
        tb.SetStatus(TrackableBehaviour.Status.NOT_FOUND);
    return true;
  }

  internal bool IsTracking(DataSet dataSet)
  {
    return started && activeDataSets.Contains(dataSet);
  }
}

public class DataSet
{
  public enum StorageType { STORAGE_APP, STORAGE_APPRESOURCE, STORAGE_ABSOLUTE }

  private readonly List<Trackable> trackables = new List<Trackable>();
  internal readonly List<TrackableBehaviour> Behaviours = new List<TrackableBehaviour>();

  internal DataSet() { }

  internal bool Loaded { get; private set; }

  /// <summary>Full path of the xml given to Load (kept also when the load failed); null before.</summary>
  public string Path { get; private set; }

  /// <summary>A data set shipped with the app: StreamingAssets/QCAR/name.xml.</summary>
  public bool Load(string name)
  {
    return Load("QCAR/" + name + ".xml", StorageType.STORAGE_APPRESOURCE);
  }

  public bool Load(string path, StorageType storageType)
  {
    if (Loaded)
      return false;
    if (storageType != StorageType.STORAGE_ABSOLUTE)
      path = System.IO.Path.Combine(storageType == StorageType.STORAGE_APP ? Application.persistentDataPath : Application.streamingAssetsPath, path);
    Path = System.IO.Path.GetFullPath(path);
    if (!File.Exists(path) || !File.Exists(System.IO.Path.ChangeExtension(path, ".dat")))
      return false;
    XElement[] targets;
    try
    {
      targets = XDocument.Load(path).Descendants().Where(e => e.Name.LocalName == "ImageTarget").ToArray();
    }
    catch (XmlException)
    {
      return false;
    }
    Loaded = true;
    for (int i = 0; i < targets.Length; i++)
    {
      string name = (string)targets[i].Attribute("name");
      float[] size = ((string)targets[i].Attribute("size") ?? "0 0").Split(' ').Select(n => float.Parse(n, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
      TrackableBehaviour tb = new GameObject(name).AddComponent<TrackableBehaviour>();
      tb.Trackable = new ImageTargetImpl(i + 1, name, new Vector2(size[0], size[1]), this);
      trackables.Add(tb.Trackable);
      Behaviours.Add(tb);
      TrackerManager.Instance.GetStateManager().Add(tb);
    }
    return true;
  }

  public IEnumerable<Trackable> GetTrackables()
  {
    return trackables.ToArray();
  }
}
