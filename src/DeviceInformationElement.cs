/*
 * Wraps either a Windows device-enumeration result or a network-scanned terminal as a bindable
 * list entry. Each constructor fills the display properties from its source and sets
 * ConnectionType to one of three fixed labels. A glyph image is then loaded from the wrapped
 * DeviceInformation, and PropertyChanged tells bound views about the new values. UpdateAsync
 * applies enumeration updates to the wrapped object, copies its new name and pairing state and
 * re-announces its properties.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using Windows.Devices.Enumeration;
using Windows.UI.Xaml.Media.Imaging;
using PaymentSDK;

namespace PaymentSdkUi
{
    /// <summary>
    /// Provides a device friendly name for display and an id for lookup.
    /// </summary>
    internal class DeviceInformationElement : INotifyPropertyChanged
    {
        /// <summary>
        /// These constants are the only values ConnectionType is given, so code comparing
        /// ConnectionType can use them instead of string literals.
        /// </summary>
        internal const string Bluetooth = "Bluetooth";
        internal const string Usb = "USB";
        internal const string Network = "Network";

        /// <summary>
        /// Gets the id of the device element.
        /// </summary>
        public string Id { get; } = "-1";

        /// <summary>
        /// Gets the name of the device element.
        /// </summary>
        public string Name { get; private set; } = "Unknown";

        /// <summary>
        /// Gets the IP of the device element.
        /// </summary>
        public string Ip { get; } = "";

        /// <summary>
        /// Gets the device kind of the device element.
        /// </summary>
        public DeviceInformationKind Kind;

        /// <summary>
        /// Gets the dictionary with the devices properties.
        /// </summary>
        public IReadOnlyDictionary<string, object> Properties;

        /// <summary>
        /// Gets a value indicating whether the the device can pair.
        /// </summary>
        public bool CanPair
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets a value indicating whether the the device is paired.
        /// </summary>
        public bool IsPaired
        {
            get;
            private set;
        }

        public string ConnectionType
        {
            get;
            private set;
        }

        public BitmapImage GlyphBitmapImage
        {
            get;
            private set;
        }

        public DeviceInformation DeviceInformation
        {
            get;
            set;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Constructor for the DeviceInformationElement class.
        /// </summary>
        /// <param name="deviceInfoIn">The device information in.</param>
        public DeviceInformationElement(DeviceInformation deviceInfoIn)
        {
            this.DeviceInformation = deviceInfoIn;

            // AssociationEndpoint is treated as Bluetooth; every other kind, for example
            // DeviceInterface, is labelled USB.
            if (deviceInfoIn.Kind == DeviceInformationKind.AssociationEndpoint)
            {
                ConnectionType = Bluetooth;
            }
            else
            {
                ConnectionType = Usb;
            }

            // When Pairing is null, IsPaired and CanPair keep their default of false.
            if (DeviceInformation.Pairing != null)
            {
                this.IsPaired = DeviceInformation.Pairing.IsPaired;
                this.CanPair = DeviceInformation.Pairing.CanPair;
            }

            Id = DeviceInformation.Id;
            Name = DeviceInformation.Name;
            Kind = DeviceInformation.Kind;
            Properties = DeviceInformation.Properties;

            OnPropertyChanged("Kind");
            OnPropertyChanged("Id");
            OnPropertyChanged("Name");
            OnPropertyChanged("DeviceInformation");
            OnPropertyChanged("CanPair");
            OnPropertyChanged("IsPaired");

            // The returned task is not awaited, so the glyph may arrive after the constructor
            // returns; bound views learn of it through the GlyphBitmapImage notification.
            UpdateGlyphBitmapImage();
        }

        /// <summary>
        /// Used for terminals found by a network scan. DeviceInformation, Kind and Properties stay
        /// null here, and CanPair and IsPaired stay false.
        /// </summary>
        public DeviceInformationElement(ScannedDevice device)
        {
            ConnectionType = Network;
            // The display name is a fixed prefix followed by the scanned identifier, which is also
            // used as Id.
            Name = "Ixdara: " + device.Identifier;
            Id = device.Identifier;
            Ip = device.Device.Address;
            // DeviceInformation is null on this path, so this only raises the change notification
            // and GlyphBitmapImage stays null.
            UpdateGlyphBitmapImage();
        }

        // Update DeviceInformation wrapped object and notify listeners.
        public async Task UpdateAsync(DeviceInformationUpdate deviceInfoUpdate)
        {
            // Dereferences DeviceInformation, so this method only works on elements built from a
            // DeviceInformation, not on network ones.
            this.DeviceInformation.Update(deviceInfoUpdate);
            Name = DeviceInformation.Name;
            if (DeviceInformation.Pairing != null)
            {
                this.IsPaired = DeviceInformation.Pairing.IsPaired;
                this.CanPair = DeviceInformation.Pairing.CanPair;
            }

            OnPropertyChanged("Kind");
            OnPropertyChanged("Id");
            OnPropertyChanged("Name");
            OnPropertyChanged("DeviceInformation");
            OnPropertyChanged("CanPair");
            OnPropertyChanged("IsPaired");
            await UpdateGlyphBitmapImage();
        }

        /// <summary>
        /// Update the bitmap used in UI based on a changed device thumbnail source.
        /// </summary>
        /// <returns>The task.</returns>
        private async Task UpdateGlyphBitmapImage()
        {
            if (DeviceInformation != null)
            {
                var deviceThumbnail = await DeviceInformation.GetGlyphThumbnailAsync();
                var image = new BitmapImage();

                // The bitmap is published only after its source has loaded, so bindings never see
                // a half-initialised image.
                await image.SetSourceAsync(deviceThumbnail);
                deviceThumbnail.Dispose();
                GlyphBitmapImage = image;
                OnPropertyChanged("GlyphBitmapImage");
            }
            else
            {
                OnPropertyChanged("GlyphBitmapImage");
            }
        }

        protected void OnPropertyChanged(string name)
        {
            // The null-conditional call makes notifications harmless when no view has subscribed
            // yet.
            this.PropertyChanged?.Invoke(this, new
                PropertyChangedEventArgs(name));
        }
    }
}
