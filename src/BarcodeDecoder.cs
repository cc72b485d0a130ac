using System.Drawing.Imaging;
using Neodynamic.SDK.BarcodeReader;

/// <summary>
/// Implementations return the decoded texts and report the found symbology through the out
/// parameter.
/// </summary>
internal abstract class BarcodeDecoder
{

    //
    // Summary:
    //     Decodes the barcodes found in an image.
    //
    // Parameters:
    //   scanLine:
    //     The scan line settings used while decoding.
    //
    //   directions:
    //     The reading directions to try: 1 forward, 2 reversed.
    //
    //   hints:
    //     Hints for the decoding process.
    //
    //   symbology:
    //     The symbology of the decoded barcode
    //
    // Returns:
    //     The texts of the decoded barcodes.
    internal abstract string[] Decode(ScanLine scanLine, byte[] directions, BarcodeReaderHints hints, out Symbology symbology);
}
