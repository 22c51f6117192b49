// Skeleton generated from shared/surface.md; replaced by working stand-ins.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.Purchasing.Extension;
using UnityEngine;
public class DeviceCameraController : global::UnityEngine.MonoBehaviour
{
}
public class QRCodeDecodeController : global::UnityEngine.MonoBehaviour
{
    public event QRScanFinished onQRScanFinished;
    public DeviceCameraController e_DeviceController;
    public void StartWork() { }
    public void StopWork() { }
    public delegate void QRScanFinished(string str);
}
