// Stand-in for the QR Code / Barcode Scanner asset (DeviceCameraController, QRCodeDecodeController):
// no camera here; while the decoder works, the code it "reads" is the one the user gives through
// StandIn.Device ("barcode", answered with the number).
using StandIn;
using UnityEngine;

public class DeviceCameraController : MonoBehaviour
{
}

public class QRCodeDecodeController : MonoBehaviour
{
    public delegate void QRScanFinished(string str);

    public event QRScanFinished onQRScanFinished;

    public DeviceCameraController e_DeviceController;

    bool m_working;

    /// <summary>Starts decoding: asks the user for the barcode the camera would see.</summary>
    public void StartWork()
    {
        if (m_working)
            return;
        m_working = true;
        Device.Ask("barcode", answer =>
        {
            if (!m_working)
                return;
            m_working = false;
            onQRScanFinished?.Invoke(answer);
        });
    }

    /// <summary>Stops decoding; a barcode not yet given is no longer asked for.</summary>
    public void StopWork()
    {
        if (!m_working)
            return;
        m_working = false;
        Device.Withdraw("barcode");
    }
}
