/*
 * Wraps a decoded barcode's text and its converted type so that two results compare equal, and
 * hash alike, exactly when both the text and the type match.
 */
using System.Collections.Generic;

namespace PaymentSdkUi
{
    public sealed partial class BarcodeScanResult : IBarcodeScanResultClass
    {
        private ZebraBarcodeConverter barcode_converter_ = new ZebraBarcodeConverter();

        public string Text { get; }

        public BarcodeFormat Type { get; }

        /// <summary>
        /// The ZXing type is converted once here, so Type holds the converter's value and every
        /// later comparison uses that value rather than the ZXing type.
        /// </summary>
        internal BarcodeScanResult(string text, ZXing.BarcodeType type)
        {
            Text = text;
            Type = barcode_converter_.ZebraBarcodeTypeToEnum(type);
        }

        public override bool Equals(object obj)
        {
            BarcodeScanResult other = obj as BarcodeScanResult;
            return other != null &&
                   Text == other.Text &&
                   Type == other.Type;
        }

        public override int GetHashCode()
        {
            var hashCode = 467094139;
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Text);
            hashCode = hashCode * -1521134295 + Type.GetHashCode();
            return hashCode;
        }
    }
}
