/*
 * Stand-in for the PaymentSDK payment SDK, which drives payment terminals and can't be had here.
 * Only the members PaymentSdkUi calls: the device information, its scanner, the accessibility
 * manager, and InitializeFromValues, which takes the device address and connection type.
 */
using Windows.Foundation.Collections;

namespace PaymentSDK
{
    public sealed class PaymentSdk
    {
        public PsdkDeviceInformation DeviceInformation { get; private set; }

        public AccessibilityManager AccessibilityManager { get; } = new AccessibilityManager();

        public DeviceScanner GetDeviceScanner()
        {
            return new DeviceScanner();
        }

        public void InitializeFromValues(StringMap values)
        {
            values.TryGetValue(PsdkDeviceInformation.DEVICE_ADDRESS_KEY, out string address);
            values.TryGetValue(PsdkDeviceInformation.DEVICE_CONNECTION_TYPE_KEY, out string connection_type);
            DeviceInformation = new PsdkDeviceInformation { Address = address, ConnectionType = connection_type };
        }
    }

    public sealed class PsdkDeviceInformation
    {
        public const string DEVICE_ADDRESS_KEY = "device_address";
        public const string DEVICE_CONNECTION_TYPE_KEY = "device_connection_type";

        public string Model;
        public string SerialNumber;
        public string ConnectionType;
        public string Address;
        public string PaymentAppName;
        public string PaymentAppVersion;
        public string PaymentProtocol;
        public string LogicalDeviceId;
        public bool HasNavigator;
    }
}
