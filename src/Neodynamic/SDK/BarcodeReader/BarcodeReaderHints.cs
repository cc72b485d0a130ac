/*
 * Collects the tuning options that BarcodeReader applies during a scan and passes on to its
 * decoders: strip size and spacing, rotation and sweep direction, time and result limits, and
 * per-symbology checksum, length and output choices. A few setters clamp their input, so the scan
 * loop sees a thickness of at least 1, a gap of at least 0 and a result limit of at least 0. The
 * object is shared by reference, so edits apply to the next scan.
 */
using System.Resources;

namespace Neodynamic.SDK.BarcodeReader
{
    /// <summary>
    /// Plain mutable settings object; the only checks are the clamping in three setters, and every
    /// other value is stored as given.
    /// </summary>
    public class BarcodeReaderHints
    {
        public BarcodeReaderHints() { }

        /// <summary>
        /// Strip height in pixels for horizontal passes (width for vertical ones); the setter turns
        /// 0 or negative into 1, and DecodeScan drops it to 1 again when it is larger than the
        /// region.
        /// </summary>
        private int _scanlineThickness = 2;
        public int ScanlineThickness
        {
            get { return _scanlineThickness; }
            set { _scanlineThickness = value <= 0 ? 1 : value; }
        }

        /// <summary>
        /// Gap in pixels between consecutive strips; the default 0 makes strips adjacent, and
        /// negatives become 0. With the default thickness 2 the step is 2 pixels.
        /// </summary>
        private int _scanlineDistance;
        public int ScanlineDistance
        {
            get { return _scanlineDistance; }
            set { _scanlineDistance = value < 0 ? 0 : value; }
        }

        /// <summary>
        /// Passed to BitmapHelper.GetScanlineBytes for every strip.
        /// </summary>
        private bool _invertSourceImage;
        public bool InvertSourceImage
        {
            get { return _invertSourceImage; }
            set { _invertSourceImage = value; }
        }

        /// <summary>
        /// Flags combined with |: None or Degrees180 turn on the horizontal pass, Degrees90 or
        /// Degrees270 the vertical one. The default runs one horizontal pass with a single angle.
        /// </summary>
        private BarcodeRotation _barcodeRotation = BarcodeRotation.None;
        public BarcodeRotation BarcodeRotation
        {
            get { return _barcodeRotation; }
            set { _barcodeRotation = value; }
        }

        /// <summary>
        /// Order of strips within a pass; the default starts at the centre and alternates outwards,
        /// which decides what is found first when a timeout or the result limit ends the scan
        /// early.
        /// </summary>
        private ScanDirection _scanDirection = ScanDirection.MiddleOutwards;
        public ScanDirection ScanDirection
        {
            get { return _scanDirection; }
            set { _scanDirection = value; }
        }

        /// <summary>
        /// Milliseconds measured from the start of the sweep; 0, the default, or any negative value
        /// means no time limit, since this value is not clamped.
        /// </summary>
        private int _scanTimeout;
        public int ScanTimeout
        {
            get { return _scanTimeout; }
            set { _scanTimeout = value; }
        }

        /// <summary>
        /// The default 1 stops at the first distinct result; 0, which negatives also become, means
        /// no limit, because DecodeScan compares the count for equality after each addition.
        /// </summary>
        private int _maxNumOfBarcodes = 1;
        public int MaxNumOfBarcodes
        {
            get { return _maxNumOfBarcodes; }
            set { _maxNumOfBarcodes = value <= 0 ? 0 : value; }
        }

        //Symbologies related...

        //Code39
        private bool _code39EnableMod43Checksum;
        /// <summary>
        /// The per-symbology values from here on are not read by the scan loop; they reach the
        /// decoders through the hints object passed to Decode.
        /// </summary>
        public bool Code39EnableMod43Checksum
        {
            get { return _code39EnableMod43Checksum; }
            set { _code39EnableMod43Checksum = value; }
        }

        private bool _code39TransmitMod43Checksum;
        public bool Code39TransmitMod43Checksum
        {
            get { return _code39TransmitMod43Checksum; }
            set { _code39TransmitMod43Checksum = value; }
        }

        private bool _code39EnableFullAsciiMode;
        public bool Code39EnableFullAsciiMode
        {
            get { return _code39EnableFullAsciiMode; }
            set { _code39EnableFullAsciiMode = value; }
        }

        private int _code39MinSymbolLength = 3;
        /// <summary>
        /// Minimum lengths are stored as given; no setter checks for zero or negative values.
        /// </summary>
        public int Code39MinSymbolLength
        {
            get { return _code39MinSymbolLength; }
            set { _code39MinSymbolLength = value; }
        }

        //Code93
        private int _code93MinSymbolLength = 3;
        public int Code93MinSymbolLength
        {
            get { return _code93MinSymbolLength; }
            set { _code93MinSymbolLength = value; }
        }

        //Code128
        private int _code128MinSymbolLength = 3;
        public int Code128MinSymbolLength
        {
            get { return _code128MinSymbolLength; }
            set { _code128MinSymbolLength = value; }
        }

        //EAN UPC
        private bool _eanUpcTransmitChecksum = true;
        /// <summary>
        /// Defaults to true, unlike the Code39, Codabar and 2-of-5 transmit options, which default
        /// to false.
        /// </summary>
        public bool EanUpcTransmitChecksum
        {
            get { return _eanUpcTransmitChecksum; }
            set { _eanUpcTransmitChecksum = value; }
        }

        private bool _eanUpcConvertUpcEtoUpcA;
        public bool EanUpcConvertUpcEtoUpcA
        {
            get { return _eanUpcConvertUpcEtoUpcA; }
            set { _eanUpcConvertUpcEtoUpcA = value; }
        }

        private bool _eanUpcTransmitLeadZeroOnUpcE = true;
        public bool EanUpcTransmitLeadZeroOnUpcE
        {
            get { return _eanUpcTransmitLeadZeroOnUpcE; }
            set { _eanUpcTransmitLeadZeroOnUpcE = value; }
        }

        private bool _eanUpcDecodeUpcAasEan13 = true;
        /// <summary>
        /// Read only when the EAN-13 decoder is created, once per scan; the UPC-A decoder does not
        /// receive it.
        /// </summary>
        public bool EanUpcDecodeUpcAasEan13
        {
            get { return _eanUpcDecodeUpcAasEan13; }
            set { _eanUpcDecodeUpcAasEan13 = value; }
        }

        //Codabar
        private bool _codabarEnableMod16Checksum;
        public bool CodabarEnableMod16Checksum
        {
            get { return _codabarEnableMod16Checksum; }
            set { _codabarEnableMod16Checksum = value; }
        }

        private bool _codabarTransmitMod16Checksum;
        public bool CodabarTransmitMod16Checksum
        {
            get { return _codabarTransmitMod16Checksum; }
            set { _codabarTransmitMod16Checksum = value; }
        }

        private int _codabarMinSymbolLength = 5;
        /// <summary>
        /// Defaults to 5, above the 3 used for Code39, Code93, Code128 and Industrial 2 of 5.
        /// </summary>
        public int CodabarMinSymbolLength
        {
            get { return _codabarMinSymbolLength; }
            set { _codabarMinSymbolLength = value; }
        }

        private bool _codabarTransmitStartStopChars;
        public bool CodabarTransmitStartStopChars
        {
            get { return _codabarTransmitStartStopChars; }
            set { _codabarTransmitStartStopChars = value; }
        }

        //Industrial2of5
        private bool _industrial2of5EnableMod10Checksum;
        public bool Industrial2of5EnableMod10Checksum
        {
            get { return _industrial2of5EnableMod10Checksum; }
            set { _industrial2of5EnableMod10Checksum = value; }
        }

        private bool _industrial2of5TransmitMod10Checksum;
        public bool Industrial2of5TransmitMod10Checksum
        {
            get { return _industrial2of5TransmitMod10Checksum; }
            set { _industrial2of5TransmitMod10Checksum = value; }
        }

        private int _industrial2of5MinSymbolLength = 3;
        public int Industrial2of5MinSymbolLength
        {
            get { return _industrial2of5MinSymbolLength; }
            set { _industrial2of5MinSymbolLength = value; }
        }

        //Interleaved2of5
        private bool _interleaved2of5EnableMod10Checksum;
        public bool Interleaved2of5EnableMod10Checksum
        {
            get { return _interleaved2of5EnableMod10Checksum; }
            set { _interleaved2of5EnableMod10Checksum = value; }
        }

        private bool _interleavedTransmitMod10Checksum;
        public bool InterleavedTransmitMod10Checksum
        {
            get { return _interleavedTransmitMod10Checksum; }
            set { _interleavedTransmitMod10Checksum = value; }
        }

        private int _interleaved2of5MinSymbolLength = 6;
        /// <summary>
        /// Defaults to 6, the highest default minimum length in this class.
        /// </summary>
        public int Interleaved2of5MinSymbolLength
        {
            get { return _interleaved2of5MinSymbolLength; }
            set { _interleaved2of5MinSymbolLength = value; }
        }

    }
}
