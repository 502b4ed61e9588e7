/*
 * Shows the payment SDK's current device details in a dialog and lets the user start pairing from
 * it. The constructor reads the device information once and copies it into the text blocks.
 * Pairing hides this dialog, runs the pairing dialog to completion, then shows this one again.
 */
using System;
using System.Runtime.InteropServices;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;

namespace PaymentSdkUi
{
    public sealed partial class SelectedDeviceContentDialog : ContentDialog, ISelectedDeviceContentDialogClass
    {
        private PaymentSDK.PaymentSdk payment_sdk_;

        /// <summary>
        /// Fields are copied as given, and HasNavigator is shown as its ToString text.
        /// </summary>
        private void UpdateUiWithDeviceInfo(PaymentSDK.PsdkDeviceInformation deviceInformation)
        {
            ModelInfoText.Text = deviceInformation.Model;
            SerialInfoText.Text = deviceInformation.SerialNumber;
            ConnectionTypeText.Text = deviceInformation.ConnectionType;
            MacAddressText.Text = deviceInformation.Address;
            PaymentAppText.Text = deviceInformation.PaymentAppName;
            PaymentAppVersionText.Text = deviceInformation.PaymentAppVersion;
            PaymentAppProtocolText.Text = deviceInformation.PaymentProtocol;
            LogicalDeviceIdText.Text = deviceInformation.LogicalDeviceId;
            NavigatorCapabilityText.Text = deviceInformation.HasNavigator.ToString();
        }

        public SelectedDeviceContentDialog([In] PaymentSDK.PaymentSdk payment_sdk)
        {
            InitializeComponent();
            payment_sdk_ = payment_sdk;

            PaymentSDK.PsdkDeviceInformation device_info = payment_sdk_.DeviceInformation;
            // With no device information, the text blocks keep the empty content they have in the
            // markup.
            if (device_info != null)
            {
                UpdateUiWithDeviceInfo(device_info);
            }
        }

        private async void PairDeviceButton_ClickAsync(object sender, RoutedEventArgs e)
        {
            Hide(); // Hide this first as ContentDialog doesn't support having > 1 being active
            // The toggle is read at click time, so its state when Pair is pressed decides whether
            // network devices are included.
            DevicePairingContentDialog pairingDeviceContentDialog = new DevicePairingContentDialog(payment_sdk_, IncludeNetworkDevice.IsOn);
            await pairingDeviceContentDialog.ShowAsync();
            // The constructor does not run again, so the details shown are those read when the
            // dialog was created.
            await ShowAsync();
        }

        private void DismissButton_Click(object sender, RoutedEventArgs e)
        {
            Hide();
        }
    }
}
