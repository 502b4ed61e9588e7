/*
 * Replacement for the ZXing WinRT component, which no registry here serves: the BarcodeReader,
 * ReadResult and BarcodeType that PaymentSdkUi calls, handing the decoding on to ZXing.Net.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Graphics.Imaging;

namespace ZXing
{
    /// <summary>
    /// Named as ZXing.Net's BarcodeFormat, which the reader converts to and from by name.
    /// </summary>
    public enum BarcodeType
    {
        AZTEC, CODABAR, CODE_39, CODE_93, CODE_128, DATA_MATRIX, EAN_8, EAN_13, ITF, MAXICODE, PDF_417,
        QR_CODE, RSS_14, RSS_EXPANDED, UPC_A, UPC_E, UPC_EAN_EXTENSION, MSI, PLESSEY, IMB, PHARMA_CODE
    }

    public sealed class ReadResult
    {
        public string Text { get; internal set; }
        public BarcodeType Type { get; internal set; }
    }

    public sealed class BarcodeReader
    {
        private readonly BarcodeReaderGeneric reader_ = new BarcodeReaderGeneric();

        public BarcodeReader(bool tryHarder) : this(tryHarder, false) { }

        public BarcodeReader(bool tryHarder, bool autoRotate) : this(tryHarder, autoRotate, null) { }

        /// <summary>
        /// With no formats given, every format ZXing.Net reads is tried.
        /// </summary>
        public BarcodeReader(bool tryHarder, bool autoRotate, BarcodeType[] formats)
        {
            reader_.Options.TryHarder = tryHarder;
            reader_.AutoRotate = autoRotate;
            if (formats != null && formats.Length > 0)
            {
                reader_.Options.PossibleFormats = formats.Select(f => Enum.Parse<BarcodeFormat>(f.ToString())).ToList();
            }
        }

        /// <summary>
        /// Reads a Bgra8 bitmap of the given size; null when no barcode is found.
        /// </summary>
        public ReadResult Read(SoftwareBitmap bitmap, int width, int height)
        {
            var pixels = new byte[4 * width * height];
            bitmap.CopyToBuffer(pixels.AsBuffer());
            Result result = reader_.Decode(pixels, width, height, RGBLuminanceSource.BitmapFormat.BGRA32);
            if (result == null) return null;
            return new ReadResult { Text = result.Text, Type = Enum.Parse<BarcodeType>(result.BarcodeFormat.ToString()) };
        }
    }
}
