/*
 * Checks that a terminal found by the network scan becomes a device-list entry with the network
 * connection type, its identifier as Id and at the end of Name, and its address as Ip.
 */
using PaymentSDK;
using Xunit;

namespace PaymentSdkUi.Tests
{
    public class DeviceInformationElementTests
    {
        [Fact]
        public void ScannedTerminalBecomesANetworkEntryWithItsAddress()
        {
            var scanned = new ScannedDevice { Identifier = "T-1042", Device = new PsdkDeviceInformation { Address = "127.0.0.1" } };

            var element = new DeviceInformationElement(scanned);

            Assert.Equal(DeviceInformationElement.Network, element.ConnectionType);
            Assert.Equal("T-1042", element.Id);
            Assert.EndsWith(": T-1042", element.Name);
            Assert.Equal("127.0.0.1", element.Ip);
            // Such an entry is expected to offer no pairing and to carry no device information.
            Assert.False(element.CanPair);
            Assert.Null(element.DeviceInformation);
        }
    }
}
