using UnityEngine;

using System;
using System.Threading;

using ZXing;
using ZXing.QrCode;

using Utilities;
using SelvoZa.ORE.Modules.CalleNo.Scanners;

/// <summary>
/// <para>
/// This class is used to hold and run code for detecting and decoding a QR code through an attached <see cref="Camera"/>. 
/// Its functionality is based on and uses the <see cref="ZXing+Unity v1.0"/> library.
/// Implements the <see cref="IScanner"/> interface.
/// </para>
/// 
/// <seealso cref="Camera"/>
/// </summary>
public class QRScanner : ScannerBase
{
    /// <summary>
    /// The scanning thread shuts down if this value is different at the start of a scan
    /// </summary>
    volatile int threadKey;

    /// <summary>
    /// Thread used to scan for QR codes
    /// </summary>
    Thread qrThread;

    /// <summary>
    /// A reader of QR codes (liked that :)
    /// </summary>
    private readonly QRCodeReader qrReader = new QRCodeReader();

    /// <summary>
    /// Scan interval in milliseconds between Read-Decode-Scan (RDS) cycles.
    /// </summary>
    private int scanInterval = -1;
    
    public void Init(int scanInterval, ARManager.ARStateChangedRegister register, Action<ScannerTargetData> addTarget)
    {
        Status = ObjectStatus.Init;
        Init(addTarget);
        RegisterARStateChanged(register);
        // The setting is in seconds; a negative one scans without a pause.
        this.scanInterval = Math.Max(0, scanInterval * 1000);
        Status = ObjectStatus.Inactive;
    }

    /// <summary>
    /// Scanning reads grayscale camera images and feeds them to the decoder as Gray8, so the
    /// grayscale frame format must be enabled first.
    /// </summary>
    protected override bool DoActivate()
    {
        Utilities.Log.Debug("QR Scanner: Activating");
        ARManager.WaitVuforiaInitialized(() =>
        {
            Loom.QueueOnMainThread(() =>
            {
                CameraDevice.Instance.SetFrameFormat(Image.PIXEL_FORMAT.GRAYSCALE, false);
                CameraDevice.Instance.SetFrameFormat(Image.PIXEL_FORMAT.GRAYSCALE, true);
                // At most one thread is started per activation. After a deactivation qrThread is
                // null, so a new thread can start while the old one finishes its last cycle.
                if (qrThread == null)
                {
                    threadKey++;
                    qrThread = new Thread(Scan);
                    qrThread.Start();
                }
            });
        });
        return true;
    }

    protected override bool DoDeactivate()
    {
        Utilities.Log.Debug("QR Scanner: Deactivating");
        if (qrThread != null)
        {
            // Changing the key makes the running loop exit after its current sleep. The thread is
            // not joined.
            threadKey++;
            qrThread = null;
        }
        return true;
    }

    protected override bool DoDestroy()
    {
        if (Status == ObjectStatus.Active)
        {
            Deactivate();
        }
        Utilities.Log.Debug("QRScanner: Destroying");
        return true;
    }

    /// <summary>
    /// The loop that seeks and scans for a QR code in all detectable space.
    /// </summary>
    private void Scan()
    {
        // Cache thread key; a code is handed on once a run, as the main thread may take a while to act on it
        int key = threadKey;
        string handedOn = null;
        do
        {
            Image camImage = CameraDevice.Instance.GetCameraImage(Image.PIXEL_FORMAT.GRAYSCALE);
            if (camImage != null)
            {
                // Create a BinaryBitmap from the given camera image
                BinaryBitmap binaryBitmap = new BinaryBitmap(new ZXing.Common.HybridBinarizer(new RGBLuminanceSource(camImage.Pixels, camImage.BufferWidth, camImage.BufferHeight, RGBLuminanceSource.BitmapFormat.Gray8)));

                // Decode the Binary Bitmap/search for QR codes in the camera's view
                Result result = qrReader.decode(binaryBitmap);

                // Found a QR code
                if (result != null && result.Text != handedOn)
                {
                    // Only consecutive repeats are skipped. A sequence A, B, A hands on A twice.
                    handedOn = result.Text;
                    addTarget(new QRTargetData(result.Text));
                }
            }
            // With a 0 interval this only yields the time slice, so the loop scans continuously.
            Thread.Sleep(scanInterval);
        } 
        while (key == threadKey && Status == ObjectStatus.Active);
    }
}
