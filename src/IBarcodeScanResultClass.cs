namespace PaymentSdkUi
{
    /// <summary>
    /// The class interface of BarcodeScanResult.
    /// </summary>
    public interface IBarcodeScanResultClass
    {
        string Text { get; }
        BarcodeFormat Type { get; }
    }
}
