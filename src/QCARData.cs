using System;
using System.Collections.Generic;
using System.Linq;
using SelvoZa.ORE.Modules.CalleNo.Scanners;

/// <summary>
/// <para>
/// The QCARData class is used for finding, configuring, and storing a <see cref="QCARScanner"/>.
/// </para>
/// </summary>
/// 
/// <details>
/// 
/// <para>
/// QCARData uses the <see cref="Vuforia"/> framework, a powerful Augmented Reality platform capable 
/// of detecting a wide range of 2D (<see cref="UnityEngine.Texture2D"/>) and 3D (<see cref="UnityEngine.GameObject"/> 
/// or <see cref="UnityEngine.Mesh"/>) objects that must be imported into the scene beforehand, 
/// and can be used in any <see cref="BaseARAPPMain"/> instance that employs an instance of <see cref="QCARScanner"/>.
/// </para>
/// 
/// <para>
/// For more information about the process of creating and importing <see cref="Textures.ImageTarget"/>s and <see cref="Targets.ObjectTarget"/>s 
/// for use inside Unity, please follow the book building steps.
/// </para>
/// </details>
public class QCARData : ScannerData
{
    /// <summary>
    /// <para>
    /// If this is true, the system will continue to load and cache all <see cref="Textures.ImageTarget"/>s and 
    /// <see cref="Targets.ObjectTarget"/>s after they come into range.
    /// </para>
    /// <para>
    /// If it is false, the system will download the Target Data the first time a <see cref="Textures.ImageTarget"/> or 
    /// <see cref="Targets.ObjectTarget"/> gets triggered.
    /// </para>
    /// </summary>
    /// <value><c>true</c> if preload; otherwise, <c>false</c>.</value>
    private bool preload;

    /// <summary>
    /// <para>
    /// Used for cleanly downloading large assets.
    /// </para>
    /// <para>
    /// Once the QCAR asset bundles are downloaded to the device, QCAR assets will not need to be
    /// triggered because the TargetsLoadingManager will be setup to simply load the QCAR asset bundles.
    /// </para>
    /// </summary>
    /// <value><c>true</c> if download only; otherwise, <c>false</c>.</value>
    private bool downloadOnly;

    /// <summary>
    /// <para>
    /// The location of the .dat file for the book within the Assets/StreamingAssets folder.
    /// </para>
    /// </summary>
    /// <value>The path to the .dat file.</value>
    private string datPath;

    /// <summary>
    /// <para>
    /// The location of the .xml file for the book within the Assets/StreamingAssets folder.
    /// </para>
    /// </summary>
    /// <value>The path to the .xml file.</value>
    private string xmlPath;

    /// <summary>
    /// <para>
    /// This dictionary holds the name and path for the QCAR Targets paired with the IDs of each Target.
    /// </para>
    /// <para>
    /// The paths of targets must be relative to the QCART asset bundles 
    /// unless the path is a resource path that starts with "#QCAR/". 
    /// </para>
    /// <para>
    /// If the path starts with "#QCAR/" then the rest of the 
    /// path will be usded as a resource path.
    /// </para>
    /// <para>
    /// The key must be the ID of the corresponding target in the .dat file.
    /// </para>
    /// </summary>
    /// <value>The target data paths android.</value>
    private Dictionary<string, string> targetDataPathsAndroid;

    public QCARData()
    {
        targetDataPaths = new Dictionary<string, string>();
    }
    
    public QCARData(bool preload, string datPath, string xmlPath, Dictionary<string, string> targetDataPaths, bool downloadOnly = false)
    {
        this.preload = preload;
        this.datPath = datPath;
        this.xmlPath = xmlPath;
        // The dictionary is stored, not copied, so later changes by the caller show up here, in
        // Equals and in the scanner.
        this.targetDataPaths = targetDataPaths;
        this.downloadOnly = downloadOnly;
    }

    /// <summary>
    /// The scanner is added to the ARManager's own GameObject, so its lifetime follows that object.
    /// </summary>
    public override ScannerBase Create(ARManager container)
    {
        var obj = container.gameObject.AddComponent<QCARScanner>();
        // The same dictionary instance is handed to the scanner, so the scanner reads whatever the
        // caller placed in it.
        obj.Init(preload, datPath, xmlPath, targetDataPaths, container.RegisterARStateChange, downloadOnly, container.AddTarget);
        return obj;
    }

    private Dictionary<string, string> targetDataPaths
    {
        get 
        { 
            return targetDataPathsAndroid; 
        }
        set 
        { 
            targetDataPathsAndroid = value; 
        }
    }

    /// <summary>
    /// Two instances are equal only when they hold the same key set with equal paths and the same
    /// flags and file paths.
    /// </summary>
    public override bool Equals(object obj)
    {
        var who = obj as QCARData;

        if (who == null)
        {
            return false;
        }

        // With equal counts, finding every own key in the other dictionary proves both key sets
        // are identical.
        if (targetDataPaths.Keys.Count != who.targetDataPaths.Keys.Count) return false;
        foreach (var key in targetDataPaths.Keys)
        {
            string theirs;
            // A null path on the other side never matches, so two instances that both hold null
            // under the same key compare unequal.
            if (!who.targetDataPaths.TryGetValue(key, out theirs) || theirs == null || targetDataPaths[key] != theirs) return false;
        }

        return preload == who.preload
            && datPath == who.datPath
            && xmlPath == who.xmlPath
            && downloadOnly == who.downloadOnly 
            ;
    }
}
