namespace Neodynamic.SDK.BarcodeReader
{
    /// <summary>
    /// Specifies the rotation barcodes can be found in images.
    /// </summary>
    public enum BarcodeRotation
    {
        /// <summary>
        /// Values are single bits so rotations can be combined with the bitwise OR operator, as All
        /// does.
        /// </summary>
        None = 1,
        /// <summary>
        /// 90 degrees clockwise.
        /// </summary>
        Degrees90 = 2,
        /// <summary>
        /// 180 degrees clockwise.
        /// </summary>
        Degrees180 = 4,
        /// <summary>
        /// 270 degrees clockwise.
        /// </summary>
        Degrees270 = 8,
        /// <summary>
        /// No rotation + 90 degrees + 180 degrees + 270 degrees clockwise.
        /// </summary>
        All = None | Degrees90 | Degrees180 | Degrees270
    }
}
