namespace Neodynamic.SDK.BarcodeReader
{
    /// <summary>
    /// Event handler that notifies a barcode has been found.
    /// </summary>
    public delegate void BarcodeFoundEventHandler(object sender, BarcodeFoundEventArgs e);
}
