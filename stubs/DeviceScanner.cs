/*
 * Stand-in for the PaymentSDK network terminal scanner; there is no terminal on this network, so a
 * scan starts and ends without finding one. DeviceFound and DeviceLost are the events a real scan
 * raises for each terminal it finds or loses.
 */
using System;
using Windows.Foundation.Collections;

namespace PaymentSDK
{
    public delegate void ScanStarted();

    public sealed class ScanResult
    {
    }

    public sealed class ScannedDevice
    {
        public string Identifier { get; set; }
        public PsdkDeviceInformation Device { get; set; }
    }

    public sealed class DeviceScanner
    {
        public event ScanStarted ScanStarted;
        public event EventHandler<ScanResult> ScanEnded;
#pragma warning disable CS0067 // raised by a real scan only
        public event EventHandler<ScannedDevice> DeviceFound;
        public event EventHandler<string> DeviceLost;
#pragma warning restore CS0067

        public void StartScan(StringMap options)
        {
            ScanStarted?.Invoke();
        }

        public void EndScan()
        {
            ScanEnded?.Invoke(this, new ScanResult());
        }
    }
}
