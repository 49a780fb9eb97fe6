using UnityEngine;

using ZXing;
using ZXing.QrCode;
using SelvoZa.ORE.Modules.CalleNo.Scanners;


/// <summary>
/// QRData is used for finding, configuring, and storing a <see cref="QRScanner"/>.
/// Uses the <see cref="ZXing+Unity v1.0"/> library for detecting and decoding QR codes
/// on a camera provided in an <see cref="BaseARAPPMain"/> instance.
/// </summary>
public class QRData : ScannerData
{
    /// <summary>
    /// -1 is turned into a 0 ms pause by QRScanner.Init.
    /// </summary>
    private int scanInterval = -1;

    public QRData(){}

    public QRData(int scanInterval)
    {
        this.scanInterval = scanInterval;
    }

    public override ScannerBase Create(ARManager container)
    {
        var obj = container.gameObject.AddComponent<QRScanner>();
        obj.Init(scanInterval, container.RegisterARStateChange, container.AddTarget);
        return obj;
    }

    public override bool Equals(object obj)
    {
        var who = obj as QRData;

        if (who == null)
        {
            return false;
        }

        // Only the interval decides equality, so two default instances are equal.
        return scanInterval == who.scanInterval;
    }
}
