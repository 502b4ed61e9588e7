/*
 * Keeps two bound terminal lists current while the dialog is open, then saves the terminal the
 * user picks. Opening the dialog starts a watcher over serial devices and, when the constructor's
 * network flag is set, the SDK's network scanner. Their callbacks hand additions, updates and
 * removals to the UI thread. Picking an entry disables both lists and pairs the device if it can
 * pair. The entry's address and connection type are then written into the SDK configuration, and
 * the dialog hides. Closing the dialog by cancel, by persisting or by any other route detaches the
 * handlers and stops the sources.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using Windows.ApplicationModel.Core;
using Windows.Devices.Bluetooth;
using Windows.Devices.Enumeration;
using Windows.Devices.Radios;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.UI.Core;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Input;

// The Content Dialog item template is documented at https://go.microsoft.com/fwlink/?LinkId=234238

namespace PaymentSdkUi
{
    public sealed partial class DevicePairingContentDialog : ContentDialog
    {
        /// <summary>
        /// Assigned once in the constructor; decides whether the SDK network scanner runs alongside
        /// the serial watcher.
        /// </summary>
        private bool show_network_;
        /// <summary>
        /// Set on Closing, so that a start still waiting for the Bluetooth lookup starts nothing.
        /// </summary>
        private bool closed_;
        private const string SelectorQueryString = "(System.Devices.Aep.ProtocolId:=\"{e0cbf06c-cd8b-4647-bb8a-263b43f0f974}\") AND (System.Devices.Aep.CanPair:=System.StructuredQueryType.Boolean#True OR System.Devices.Aep.IsPaired:=System.StructuredQueryType.Boolean#True) ";

        PaymentSDK.PaymentSdk payment_sdk_;
        /// <summary>
        /// Assigned only when show_network_ is true, which is why StopDeviceWatcher checks it for
        /// null.
        /// </summary>
        PaymentSDK.DeviceScanner device_scanner_;
        DeviceWatcher usb_device_watcher_;

        /// <summary>
        /// Kept in fields so that StopDeviceWatcher can remove the same delegate instances; a fresh
        /// lambda with the same body would not unsubscribe anything.
        /// </summary>
        TypedEventHandler<DeviceWatcher, DeviceInformation> handler_pairable_device_added_;
        TypedEventHandler<DeviceWatcher, DeviceInformationUpdate> handler_pairable_device_removed_;
        TypedEventHandler<DeviceWatcher, DeviceInformationUpdate> handler_pairable_device_updated_;
        TypedEventHandler<DeviceWatcher, object> handler_enum_completed_;
        TypedEventHandler<DeviceWatcher, object> handler_stopped_;

        /// <summary>
        /// Scanner callbacks are stored for the same reason, so they can be detached after EndScan.
        /// </summary>
        EventHandler<PaymentSDK.ScanResult> scan_ended_;
        EventHandler<PaymentSDK.ScannedDevice> device_found_;
        EventHandler<string> device_lost_;
        PaymentSDK.ScanStarted scan_started_;

        /// <summary>
        /// The instance is fixed after construction and the ListView follows its change
        /// notifications, so every change must go through this collection on the UI thread.
        /// </summary>
        private ObservableCollection<DeviceInformationElement> pairable_devices_
        {
            get;
        }
        /// <summary>
        /// Bound to the known-devices list; the update and removal handlers search it before
        /// pairable_devices_, so a match here takes precedence.
        /// </summary>
        private ObservableCollection<DeviceInformationElement> recent_devices_
        {
            get;
        }

        /// <summary>
        /// Only stores the arguments and wires the open and close events; no scanning starts until
        /// the dialog is shown.
        /// </summary>
        public DevicePairingContentDialog(PaymentSDK.PaymentSdk payment_sdk, bool network)
        {
            this.InitializeComponent();

            pairable_devices_ = new ObservableCollection<DeviceInformationElement>();
            recent_devices_ = new ObservableCollection<DeviceInformationElement>();

            // Opened starts the device sources and Closing stops them. Closing is also raised by
            // Hide(), so the sources only run while the dialog is visible.
            this.Opened += ShowDevicePairing;
            this.Closing += HideDevicePairing;

            this.show_network_ = network;
            this.payment_sdk_ = payment_sdk;
        }

        private void ShowDevicePairing(ContentDialog sender, ContentDialogOpenedEventArgs args)
        {
            this.DataContext = this;
            closed_ = false;
            // Fire-and-forget: the async void method returns to this handler at its first await,
            // and any exception it throws is not seen here.
            StartDeviceWatcherAsync();
        }

        private void HideDevicePairing(ContentDialog sender, ContentDialogClosingEventArgs args)
        {
            closed_ = true;
            StopDeviceWatcher();
        }

        private async void StartDeviceWatcherAsync()
        {
            // The watcher and scanner setup below begins only after the adapter and radio lookups
            // finish.
            await IsBluetoothEnabledAsync();
            if (closed_) return;

            // Empty handlers are still created so they can be subscribed now and unsubscribed by
            // reference later.
            scan_started_ = () => { };
            scan_ended_ = (object sender, PaymentSDK.ScanResult result) => { };
            // Scanner callbacks can arrive off the UI thread, so the add and the removal are
            // dispatched. No Id check is made, so a device reported twice is listed twice.
            device_found_ = async (object sender, PaymentSDK.ScannedDevice device) =>
            {
                await Dispatcher.RunAsync(CoreDispatcherPriority.High, delegate
                {
                    pairable_devices_.Add(new DeviceInformationElement(device));
                });
            };

            device_lost_ = async (object sender, string identifier) =>
            {
                await Dispatcher.RunAsync(CoreDispatcherPriority.High, delegate
                {
                    foreach (var device in pairable_devices_)
                    {
                        if (identifier.Equals(device.Id))
                        {
                            pairable_devices_.Remove(device);
                            return;
                        }
                    }
                });
            };

            if (true == this.show_network_)
            {
                device_scanner_ = this.payment_sdk_.GetDeviceScanner();

                device_scanner_.ScanStarted += scan_started_;
                device_scanner_.ScanEnded += scan_ended_;
                device_scanner_.DeviceFound += device_found_;
                device_scanner_.DeviceLost += device_lost_;

                // The handlers are attached before StartScan so that early results are not missed;
                // the scan starts with an empty option map.
                device_scanner_.StartScan(new StringMap());
            }

            // Setup for all watchers for USB
            usb_device_watcher_ = DeviceInformation.CreateWatcher(Windows.Devices.SerialCommunication.SerialDevice.GetDeviceSelector());

            // Setup the handlers for all watchers

            // Setup the handler for the Added event (happens when the watcher finds a device)
            handler_pairable_device_added_ = async (DeviceWatcher watcher, DeviceInformation deviceInfo) =>
            {
                // Since we have the collection databound to a UI element, we need to update the collection on the UI thread.
                await Dispatcher.RunAsync(CoreDispatcherPriority.Low, delegate
                {
                    pairable_devices_.Add(new DeviceInformationElement(deviceInfo));
                });
            };
            // Attached before Start() at the end of this method, so that the initial enumeration's
            // Added events are caught.
            this.usb_device_watcher_.Added += this.handler_pairable_device_added_;

            // Setup the handler for the Updated event (device info for a found device has changed)
            this.handler_pairable_device_updated_ = async (DeviceWatcher watcher, DeviceInformationUpdate deviceInfoUpdate) =>
            {
                // Only the first entry with a matching Id is updated, and the recent list is
                // searched first. For example, if Id "A" is in both lists, only the recent copy
                // changes.
                await Dispatcher.RunAsync(CoreDispatcherPriority.Low, async delegate
                {
                    foreach (var device in recent_devices_)
                    {
                        if (device.Id == deviceInfoUpdate.Id)
                        {
                            await device.UpdateAsync(deviceInfoUpdate);
                            return;
                        }
                    }

                    foreach (var device in pairable_devices_)
                    {
                        if (device.Id == deviceInfoUpdate.Id)
                        {
                            await device.UpdateAsync(deviceInfoUpdate);
                            break;
                        }
                    }
                });
            };
            this.usb_device_watcher_.Updated += this.handler_pairable_device_updated_;

            // Setup the handler for the Removed event (lost a device)
            this.handler_pairable_device_removed_ = async (DeviceWatcher watcher, DeviceInformationUpdate deviceInfoUpdate) =>
            {
                // An entry in the recent list is kept and only refreshed. Only entries in the
                // pairable list are actually removed.
                await Dispatcher.RunAsync(CoreDispatcherPriority.Low, async delegate
                {
                    foreach (var device in recent_devices_)
                    {
                        if (device.Id == deviceInfoUpdate.Id)
                        {
                            await device.UpdateAsync(deviceInfoUpdate);
                            return;
                        }
                    }

                    foreach (var device in pairable_devices_)
                    {
                        if (device.Id == deviceInfoUpdate.Id)
                        {
                            // The break right after Remove matters, because continuing to
                            // enumerate a modified ObservableCollection throws.
                            pairable_devices_.Remove(device);
                            break;
                        }
                    }
                });
            };
            this.usb_device_watcher_.Removed += this.handler_pairable_device_removed_;

            // Setup the handler for the EnumerationCompleted event
            this.handler_enum_completed_ = (DeviceWatcher watcher, object obj) =>
            {
            };
            // The EnumerationCompleted and Stopped handlers do nothing, but they are kept in
            // fields like the others.
            this.usb_device_watcher_.EnumerationCompleted += this.handler_enum_completed_;

            // Setup the handler for the Stopped event
            this.handler_stopped_ = (DeviceWatcher watcher, object obj) =>
            {
            };
            this.usb_device_watcher_.Stopped += this.handler_stopped_;

            // Call to start the Device Watcher
            this.usb_device_watcher_.Start();
        }

        /// <summary>
        /// Can run twice for one close, because PersistDevice and the cancel button call it and the
        /// Hide() that follows raises Closing, which calls it again.
        /// </summary>
        private void StopDeviceWatcher()
        {
            if (null != device_scanner_)
            {
                device_scanner_.EndScan();

                device_scanner_.ScanStarted -= scan_started_;
                device_scanner_.ScanEnded -= scan_ended_;
                device_scanner_.DeviceFound -= device_found_;
                device_scanner_.DeviceLost -= device_lost_;
            }

            if (null != this.usb_device_watcher_)
            {
                this.usb_device_watcher_.Added -= this.handler_pairable_device_added_;
                this.usb_device_watcher_.Updated -= this.handler_pairable_device_updated_;
                this.usb_device_watcher_.Removed -= this.handler_pairable_device_removed_;
                this.usb_device_watcher_.EnumerationCompleted -= this.handler_enum_completed_;
                this.usb_device_watcher_.Stopped -= this.handler_stopped_;

                // DeviceWatcher.Stop throws unless the watcher is Started or EnumerationCompleted,
                // so the status is checked first; this also covers a repeated call while it is
                // already stopping.
                if (((DeviceWatcherStatus.Started == this.usb_device_watcher_.Status) ||
                    (DeviceWatcherStatus.EnumerationCompleted == this.usb_device_watcher_.Status)))
                {
                    this.usb_device_watcher_.Stop();
                }
            }

            return;
        }

        /// <summary>
        /// Returns false when there is no default adapter. Otherwise it returns true only when the
        /// adapter's radio reports On.
        /// </summary>
        private static async Task<bool> IsBluetoothEnabledAsync()
        {
            BluetoothAdapter adaptor = await BluetoothAdapter.GetDefaultAsync();
            if (null == adaptor)
            {
                return false;
            }
            Radio radio = await adaptor.GetRadioAsync();

            return (radio.State == RadioState.On);
        }

        private async void PairDevice(DeviceInformationElement element)
        {
            // On Paired the device is persisted; on any other status the lists are re-enabled
            // below so the user can pick again.
            var result = await element.DeviceInformation.Pairing.PairAsync();
            if (result.Status == DevicePairingResultStatus.Paired)
            {
                // user has paired the device, so persist it and we can be done here
                PersistDevice(element);
            }
            PairableResultsListView.IsEnabled = true;
            KnownDevicesResultsListView.IsEnabled = true;
        }

        /// <summary>
        /// Only a Network entry produces a configuration. Every other type returns early, which
        /// leaves the dialog open and the lists as they were.
        /// </summary>
        private void PersistDevice(DeviceInformationElement deviceInformationElement)
        {
            var configuration = new StringMap();
            switch (deviceInformationElement.ConnectionType)
            {
                case DeviceInformationElement.Network:
                    // The address is the element's Ip, and "tcpip" is stored as the connection
                    // type under the SDK's own key constants.
                    configuration.Add(PaymentSDK.PsdkDeviceInformation.DEVICE_ADDRESS_KEY, deviceInformationElement.Ip);
                    configuration.Add(PaymentSDK.PsdkDeviceInformation.DEVICE_CONNECTION_TYPE_KEY, "tcpip");
                    break;
                case DeviceInformationElement.Bluetooth:
                    return;
                case DeviceInformationElement.Usb:
                    return;
                default:
                    return;
            }

            // The sources are stopped before the configuration is handed to the SDK, so no late
            // callback touches the lists after the dialog hides.
            this.StopDeviceWatcher();
            this.payment_sdk_.InitializeFromValues(configuration);
            this.Hide();
        }

        private void ResultsListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Both ListViews share this handler, so the sender tells which list fired.
            // SelectedItem is null when the selection is cleared, which is ignored.
            DeviceInformationElement element = (DeviceInformationElement)((sender as ListView).SelectedItem);
            if (null == element) return;

            // Both lists are disabled to block a second pick while pairing or persisting runs;
            // PairDevice, or this method after a persist that saves nothing, re-enables them.
            PairableResultsListView.IsEnabled = false;
            KnownDevicesResultsListView.IsEnabled = false;
            if (true == element.CanPair)
            {
                PairDevice(element);
            }
            else
            {
                PersistDevice(element);
                PairableResultsListView.IsEnabled = true;
                KnownDevicesResultsListView.IsEnabled = true;
            }
        }

        /// <summary>
        /// Stops the sources before hiding. The Closing event that Hide raises calls
        /// StopDeviceWatcher again.
        /// </summary>
        private void CancelPairingButton_Click(object sender, RoutedEventArgs e)
        {
            StopDeviceWatcher();
            this.Hide();
        }
    }
}
