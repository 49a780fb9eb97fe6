/*
 * Holds the access key, secret key and error timeout for a VWSScanner and builds one on an
 * ARManager's game object, passing along the manager's state-change register and target callback.
 */
using Utilities;
using SelvoZa.ORE.Modules.CalleNo.Scanners;

public class VWSData : ScannerData
{
    private string accessKey;
    private string secretKey;

    /// <summary>
    /// Used when the parameterless constructor is chosen.
    /// </summary>
    private double errorTimeoutSeconds = 7.5;

    public VWSData() { }

    public VWSData(string accessKey, string secretKey, double errorTimeoutSeconds)
    {
        this.accessKey = accessKey;
        this.secretKey = secretKey;
        this.errorTimeoutSeconds = errorTimeoutSeconds;
    }

    public override ScannerBase Create(ARManager container)
    {
        var obj = container.gameObject.AddComponent<VWSScanner>();
        obj.Init(accessKey, secretKey, errorTimeoutSeconds, container.RegisterARStateChange, container.AddTarget);
        return obj;
    }

    public override bool Equals(object obj)
    {
        var who = obj as VWSData;

        if (who == null)
        {
            return false;
        }

        // Equality compares only the two keys; errorTimeoutSeconds does not take part.
        return accessKey == who.accessKey
            && secretKey == who.secretKey;
    }
}
