/*
 * Looks up localized strings in the "PaymentSdkUi/Resources" map through one loader created at
 * construction.
 */
using Windows.ApplicationModel.Resources;
using Windows.ApplicationModel.Resources.Core;

namespace PaymentSdkUi {
    internal sealed class LocalizedAssets {
        readonly ResourceLoader resource_loader_;

        internal LocalizedAssets() {
            this.resource_loader_ = ResourceLoader.GetForCurrentView("PaymentSdkUi/Resources");
        }

        /// <summary>
        /// The looked-up value is handed back through the out parameter, not as a return value.
        /// </summary>
        public void GetString(string resourceName, out string resourceValue) {
            resourceValue = resource_loader_.GetString(resourceName);
        }
    }
}
