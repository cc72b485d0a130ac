namespace Neodynamic.SDK.BarcodeReader
{
    /// <summary>
    /// Specifies the direction to start the search for barcodes in images.
    /// </summary>
    public enum ScanDirection
    {
        /// <summary>
        /// MiddleOutwards starts from the image centre rather than an edge.
        /// </summary>
        Downwards = 0,
        MiddleOutwards = 1,
        Upwards = 2

    }
}
