namespace PaymentSdkUi
{
    /// <summary>
    /// The barcode formats a host can ask BarcodeScannerControl to read, one for each format of the
    /// ZXing reader.
    /// </summary>
    public enum BarcodeFormat
    {
        AZTEC, CODABAR, CODE_39, CODE_93, CODE_128, DATA_MATRIX, EAN_8, EAN_13, ITF, MAXICODE, PDF_417,
        QR_CODE, RSS_14, RSS_EXPANDED, UPC_A, UPC_E, UPC_EAN_EXTENSION, MSI, PLESSEY, IMB, PHARMA_CODE
    }
}
