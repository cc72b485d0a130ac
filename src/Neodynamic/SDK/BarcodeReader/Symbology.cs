namespace Neodynamic.SDK.BarcodeReader
{
    /// <summary>
    /// Represents the symbology of each kind of supported barcode.
    /// </summary>
    public enum Symbology
    {
        /// <summary>
        /// Explicit values keep each symbology's number fixed if members are reordered.
        /// </summary>
        Code39 = 0,
        Code93 = 1,
        Code128 = 2,
        GS1_128 = 3,
        Ean13 = 4,
        Ean8 = 5,
        UpcA = 6,
        UpcE = 7,
        Code39TriOptic = 8,
        Codabar = 9,
        Industrial2of5 = 10,
        Interleaved2of5 = 11,
    };
}
