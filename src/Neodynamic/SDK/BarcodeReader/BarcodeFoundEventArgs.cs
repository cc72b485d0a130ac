using System;

namespace Neodynamic.SDK.BarcodeReader
{

    /// <summary>
    /// The object that is passed in BarcodeFound event of the BarcodeReader class.
    /// </summary>
    /// <remarks>
    /// <para>See BarcodeReader class.</para>
    /// </remarks>
    public class BarcodeFoundEventArgs : EventArgs {

        private readonly BarcodeScanResult _barcodeScanResult;



        /// <summary>
        /// Initializes a new instance of the BarcodeFoundEventArgs class.
        /// </summary>
        /// <param name="barcodeScanResult">The barcode scanned. This object contains the information for the Barcode found.</param>
        public BarcodeFoundEventArgs(BarcodeScanResult barcodeScanResult) {
            _barcodeScanResult = barcodeScanResult;
        }



        /// <summary>
        /// Gets the barcode scanned from a BarcodeImage.
        /// </summary>
        public BarcodeScanResult BarcodeScanResult {
            get {
                return _barcodeScanResult;
            }
        }

    }
}
