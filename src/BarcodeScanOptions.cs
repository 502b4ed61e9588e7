using System;
using System.Collections.Generic;

namespace PaymentSdkUi
{
    /// <summary>
    /// How BarcodeScannerControl scans. No formats means every format is read.
    /// </summary>
    public sealed class BarcodeScanOptions
    {
        public IList<BarcodeFormat> FormatEnums { get; set; } = new List<BarcodeFormat>();

        /// <summary>
        /// How many recent scans must agree with the newest before it is reported.
        /// </summary>
        public int ConfidenceThreshold { get; set; } = 1;

        public bool ScanOnce { get; set; }

        /// <summary>
        /// How long a repeat of the last reported code is held back.
        /// </summary>
        public TimeSpan DebounceDelay { get; set; }

        public bool ShouldBeep { get; set; }
    }
}
