namespace PaymentSdkUi
{
    /// <summary>
    /// The class interface of SelectedDeviceContentDialog.
    /// </summary>
    public interface ISelectedDeviceContentDialogClass
    {
    }
}
