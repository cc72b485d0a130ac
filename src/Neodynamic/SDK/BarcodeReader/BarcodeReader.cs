/*
 * Finds and decodes linear barcodes in an image that comes from a file, a bitmap, a stream or a
 * byte array. Every Scan overload ends in DecodeScan. DecodeScan fixes a region of interest and
 * sweeps thin pixel strips across it horizontally, vertically or both, as the rotation hint asks.
 * It binarizes each strip into runs and hands those to one decoder per requested symbology.
 * Distinct results are raised through BarcodeFound as they appear, and the license outcome, cached
 * on the first decode, decides whether their text is scrambled before return.
 */
using System;
using System.Configuration;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Resources;
using System.Text;

namespace Neodynamic.SDK.BarcodeReader
{
        /// <summary>
        /// Holds the symbology list, the hints and the license state that every scan on this
        /// instance reuses; the license state is settled on the first decode and kept for the
        /// instance's lifetime, while decoders are rebuilt inside each scan call.
        /// </summary>
        public class BarcodeReader
        {
                /// <summary>
                /// Multicast delegate behind BarcodeFound; it is changed only by the
                /// compare-and-swap loops in the event accessors, and DecodeScan copies it to a
                /// local before raising it.
                /// </summary>
                private BarcodeFoundEventHandler _barcodeFound;

                /// <summary>
                /// License owner and key, either passed to the two-argument constructor or read
                /// from application settings by the default one; they stay empty until one of those
                /// runs.
                /// </summary>
                private string _licenseOwner = string.Empty;
                private string _licenseKey = string.Empty;
            /// <summary>
            /// True until the first DecodeScan call runs the license check, then false, so the
            /// check runs at most once per instance.
            /// </summary>
            private bool _voidFirstUse = true;
            /// <summary>
            /// Starts true and is then replaced by the license check's result; while it is true,
            /// ShowTrialText rewrites the text of every result before it is returned.
            /// </summary>
            private bool _isTrial = true;
                /// <summary>
                /// Symbologies tried on every strip, in list order; DecodeScan throws when this
                /// list is empty at the start of a scan.
                /// </summary>
                private List<Symbology> _symbology = new List<Symbology>();
                /// <summary>
                /// Scanning options that DecodeScan reads on each scan and passes whole to every
                /// decoder.
                /// </summary>
                private BarcodeReaderHints _hints = new BarcodeReaderHints();

                /// <summary>
                /// Takes the license owner and key from the application configuration instead of
                /// from arguments.
                /// </summary>
                public BarcodeReader()
                {
                        SetLicenseByConfig();
                }

                /// <summary>
                /// Stores the given license values and skips the configuration lookup; they are
                /// checked only when the first scan runs.
                /// </summary>
                public BarcodeReader(string licenseOwner, string licenseKey)
                {
                        _licenseOwner = licenseOwner;
                        _licenseKey = licenseKey;
                }

                /// <summary>
                /// Raised synchronously on the scanning thread, once for each result that was not
                /// already in the current scan's list.
                /// </summary>
                public event BarcodeFoundEventHandler BarcodeFound
                {
                        add
                        {
                                BarcodeFoundEventHandler oldHandler, newHandler;

                                // Lock-free add: build the combined delegate from a snapshot and
                                // publish it only if the field still holds that snapshot; if
                                // another thread changed it meanwhile, CompareExchange returns the
                                // newer value and the loop retries from it.
                                do
                                {
                                        oldHandler = _barcodeFound;
                                        newHandler = (BarcodeFoundEventHandler)Delegate.Combine(oldHandler, value);
                                } while (System.Threading.Interlocked.CompareExchange<
                BarcodeFoundEventHandler>(ref _barcodeFound, newHandler, oldHandler) != oldHandler);
                        }
                        remove
                        {
                                BarcodeFoundEventHandler oldHandler, newHandler;

                                // Same retry loop as add, built with Delegate.Remove; removing a
                                // handler that was never added leaves the list as it was.
                                do
                                {
                                        oldHandler = _barcodeFound;
                                        newHandler = (BarcodeFoundEventHandler)Delegate.Remove(oldHandler, value);
                                } while (System.Threading.Interlocked.CompareExchange<
                BarcodeFoundEventHandler>(ref _barcodeFound, newHandler, oldHandler) != oldHandler);
                        }

                }


                /// <summary>
                /// Returns the live list rather than a copy, so callers can add symbologies to it
                /// directly and the next scan sees them.
                /// </summary>
                public List<Symbology> Symbology
                {
                        get
                        {
                                return _symbology;
                        }

                        set
                        {
                                _symbology = value;
                        }
                }

                /// <summary>
                /// Shared by reference; edits to the returned object take effect on the next scan.
                /// </summary>
                public BarcodeReaderHints Hints
                {
                        get
                        {
                                return _hints;
                        }

                        set
                        {
                                _hints = value;
                        }
                }

                /// <summary>
                /// Scans the whole image at filePath; ScanRegion.Empty makes DetermineRoi use the
                /// full image.
                /// </summary>
                public List<BarcodeScanResult> Scan(string filePath)
                {
                        return Scan(filePath, ScanRegion.Empty);
                }

                /// <summary>
                /// The loaded image is disposed as soon as decoding ends. If the file loads as an
                /// Image that is not a Bitmap, the cast yields null and DecodeScan throws
                /// ArgumentNullException.
                /// </summary>
                public List<BarcodeScanResult> Scan(string filePath, ScanRegion regionOfInterest)
                {
                        Bitmap image;

                        using (image = Image.FromFile(filePath) as Bitmap)
                        {
                                return DecodeScan(image, regionOfInterest);
                        }
                }

                /// <summary>
                /// Scans an already loaded bitmap in full; the caller keeps ownership of it and it
                /// is not disposed here.
                /// </summary>
                public List<BarcodeScanResult> Scan(Bitmap image)
                {
                        return Scan(image, ScanRegion.Empty);
                }

                /// <summary>
                /// Reads the caller's bitmap directly, without a copy and without disposing it.
                /// </summary>
                public List<BarcodeScanResult> Scan(Bitmap image, ScanRegion regionOfInterest)
                {
                        return DecodeScan(image, regionOfInterest);
                }

                /// <summary>
                /// Scans the whole image read from the stream.
                /// </summary>
                public List<BarcodeScanResult> Scan(Stream imageStream)
                {
                        return Scan(imageStream, ScanRegion.Empty);
                }

                /// <summary>
                /// Builds a Bitmap from the stream and disposes it before returning; the stream
                /// itself stays open and remains the caller's to close.
                /// </summary>
                public List<BarcodeScanResult> Scan(Stream imageStream, ScanRegion regionOfInterest)
                {
                        Bitmap image;
                        List<BarcodeScanResult> rv;

                        try
                        {
                                using (image = Image.FromStream(imageStream) as Bitmap)
                                {
                                        rv = DecodeScan(image, regionOfInterest);
                                }
                        }
                        catch (System.Exception ex)
                        {
                                throw ex;
                        }

                        return rv;
                }

                /// <summary>
                /// Scans the whole image encoded in the buffer.
                /// </summary>
                public List<BarcodeScanResult> Scan(byte[] imageBuffer)
                {
                        return Scan(imageBuffer, ScanRegion.Empty);
                }

                /// <summary>
                /// Wraps the buffer in a MemoryStream that lives only for this call, then reuses
                /// the stream overload.
                /// </summary>
                public List<BarcodeScanResult> Scan(byte[] imageBuffer, ScanRegion regionOfInterest)
                {
                        List<BarcodeScanResult> rv;

                        using (MemoryStream stm = new MemoryStream(imageBuffer))
                        {
                                rv = Scan(stm, regionOfInterest);
                        }

                        return rv;
                }

                #region Privates

                /// <summary>
                /// Runs up to two orientation passes (1 for horizontal strips, 2 for vertical
                /// strips), each sweeping strip positions, each strip trying every symbology.
                /// Returns early once MaxNumOfBarcodes distinct results are found or after
                /// ScanTimeout milliseconds, and every exit runs ShowTrialText first.
                /// </summary>
                private List<BarcodeScanResult> DecodeScan(Bitmap image, ScanRegion regionOfInterest)
                {
                        //Check if there is at least 1 symbology
                        if (_symbology.Count == 0)
                        {
                                throw new BarcodeReaderException(StringTable.Get(1490753076));
                        }

                        if (image == null)
                        {
                                // Reached when the caller passes null, or when a file or stream
                                // loads as an image that is not a Bitmap.
                                throw new System.ArgumentNullException(StringTable.Get(1490753214));
                        }


                        // The license is evaluated lazily on the first scan only; its result is
                        // cached in _isTrial for every later scan on this instance.
                        if (_voidFirstUse)
                        {
                                _isTrial = LicenseChecker.CheckLicense(_licenseOwner, _licenseKey, LicenseChecker.KeyOne, LicenseChecker.KeyTwo, LicenseChecker.KeyThree);
                                _voidFirstUse = false;
                        }

                        //image size
                        int imgWidth = image.Width;
                        int imgHeight = image.Height;

                        //realRoi = image itself if roi is empty or roi area
                        Rectangle realRoi = DetermineRoi(imgWidth, imgHeight, regionOfInterest);

                        // Distinct results in discovery order; the duplicate test uses
                        // BarcodeScanResult.Equals, so two results match when symbology and text
                        // are the same.
                        List<BarcodeScanResult> rv = new List<BarcodeScanResult>();

                        // Decoders are created on the first strip that needs them and reused for
                        // the rest of this call, so a symbology listed twice shares one instance;
                        // none are kept between scans.
                        BarcodeDecoder currDecoding = null;
                        Code39Decoder decodingCode39 = null;
                        Code93Decoder decodingCode93 = null;
                        Code128Decoder decodingCode128 = null;
                        Code128Decoder decodingCode128Gs1 = null;
                        EanUpcDecoder decodingEan13 = null;
                        EanUpcDecoder decodingUpcA = null;
                        Ean8Reader decodingEan8 = null;
                        UpcEDecoder decodingUpcE = null;
                        Code39Decoder decodingCode39TriOptic = null;
                        CodabarDecoder decodingCodabar = null;
                        Industrial2of5Decoder decodingIndustrial2of5 = null;
                        Interleaved2of5Decoder decodingInterleaved2of5 = null;

                        //HV Scanning if the hint is None and/or Degrees180
                        //or V Scanning if the hint is Degrees90 and/or Degrees270
                        byte numOfScan = 0;
                        // numOfScan is the last orientation pass to run: 1 when a horizontal angle
                        // (None or Degrees180) is requested, raised to 2 when a vertical angle
                        // (Degrees90 or Degrees270) is; if no test matches it stays 0 and no pass
                        // runs.
                        if ((this.Hints.BarcodeRotation & BarcodeRotation.None) == BarcodeRotation.None ||
                            (this.Hints.BarcodeRotation & BarcodeRotation.Degrees180) == BarcodeRotation.Degrees180)
                        {
                                numOfScan = 1;
                        }
                        if ((this.Hints.BarcodeRotation & BarcodeRotation.Degrees90) == BarcodeRotation.Degrees90 ||
                            (this.Hints.BarcodeRotation & BarcodeRotation.Degrees270) == BarcodeRotation.Degrees270)
                        {
                                numOfScan = 2;
                        }

                        //Set the bitmap orientation property
                        //V barcodes if Degrees90, or Degrees270 or filter has Degrees90 and/or Degrees270 but not Degree180
                        byte bitmapOrientation = 1;
                        // Pass to start from: 2, skipping the horizontal pass, when only vertical
                        // angles are requested, else 1. Examples: None gives passes 1 to 1;
                        // Degrees90 gives 2 to 2; None with Degrees270 gives 1 to 2, both passes.
                        if (this.Hints.BarcodeRotation == BarcodeRotation.Degrees90 ||
                            this.Hints.BarcodeRotation == BarcodeRotation.Degrees270 ||
                            ((this.Hints.BarcodeRotation & BarcodeRotation.None) != BarcodeRotation.None &&
                            (this.Hints.BarcodeRotation & BarcodeRotation.Degrees180) != BarcodeRotation.Degrees180 &&
                            ((this.Hints.BarcodeRotation & BarcodeRotation.Degrees90) == BarcodeRotation.Degrees90 ||
                            (this.Hints.BarcodeRotation & BarcodeRotation.Degrees270) == BarcodeRotation.Degrees270)))
                        {
                                bitmapOrientation = 2;
                        }

                        //Timeouts
                        Stopwatch timeoutStopWatch = null;
                        // A ScanTimeout of zero or less leaves the stopwatch null, which turns off
                        // both timeout checks below; otherwise time counts from here, after the
                        // license check and the region setup.
                        if (this.Hints.ScanTimeout > 0)
                        {
                                timeoutStopWatch = Stopwatch.StartNew();
                        }

                        // Each iteration is one orientation pass; bitmapOrientation is advanced at
                        // the end of the body.
                        while (bitmapOrientation <= numOfScan)
                        {
                                //rotation angles array. if rotation is bitmapOrientation(H) 0,180, Vertical 90,270 etc
                                byte[] rotationAngles = ToRotationAngleArray(bitmapOrientation, this.Hints.BarcodeRotation);

                                //Scanline thickness
                                int scanlineThickness = this.Hints.ScanlineThickness;
                                // A strip thicker than the region across the sweep would never
                                // fit, so it drops to one pixel; for example, thickness 5 on a
                                // region 3 pixels high becomes 1.
                                if ((bitmapOrientation == 1) && scanlineThickness > realRoi.Height)
                                {
                                        scanlineThickness = 1;
                                }
                                else if ((bitmapOrientation == 2) && scanlineThickness > realRoi.Width)
                                {
                                        scanlineThickness = 1;
                                }

                                //Scanline distance
                                int scanlineDistance = this.Hints.ScanlineDistance;
                                // A negative gap falls back to twice the thickness, so thickness 2
                                // gives a 4-pixel gap between strips.
                                if (scanlineDistance < 0)
                                {
                                        scanlineDistance = scanlineThickness * 2;
                                }

                                //Line distance to scan
                                int scanTo = (bitmapOrientation == 1) ? realRoi.Height : realRoi.Width;

                                //scanRect
                                Rectangle scanRect = new Rectangle();

                                //initial position
                                int scannedDistance = 0;
                                // scanlineOffset is the strip's start measured from the region's
                                // edge. Downwards starts at 0, MiddleOutwards just above the
                                // centre, Upwards at the last full strip; with scanTo 100 and
                                // thickness 2 the last two give 48 and 98.
                                int scanlineOffset = 0;
                                // currScanline and scanDirection drive the MiddleOutwards
                                // alternation: the direction flips sign after each strip, and the
                                // distance index grows after each strip placed below the centre.
                                int currScanline = 1;

                                if (this.Hints.ScanDirection == ScanDirection.MiddleOutwards)
                                {
                                        scanlineOffset = (scanTo / 2) - scanlineThickness;
                                }
                                else if (this.Hints.ScanDirection == ScanDirection.Upwards)
                                {
                                        scanlineOffset = scanTo - scanlineThickness;
                                }

                                short scanDirection = -1;
                                // One ScanLine is reused for every strip, and LoadRuns refills it
                                // from each binarized buffer.
                                ScanLine binaryBitmap = new ScanLine(null);

                                //perform decoding foreach scanline...
                                while (scannedDistance <= scanTo)
                                {
                                        //copy/crop current scanline
                                        if (bitmapOrientation == 1)
                                        {
                                                // Horizontal strip: the full region width,
                                                // scanlineThickness rows deep, starting at the
                                                // current offset.
                                                scanRect.X = realRoi.X;
                                                scanRect.Y = realRoi.Y + scanlineOffset;
                                                scanRect.Width = realRoi.Width;
                                                scanRect.Height = scanlineThickness;
                                        }
                                        else
                                        {
                                                // Vertical strip: the full region height,
                                                // scanlineThickness columns wide, starting at the
                                                // current offset.
                                                scanRect.X = realRoi.X + scanlineOffset;
                                                scanRect.Y = realRoi.Y;
                                                scanRect.Width = scanlineThickness;
                                                scanRect.Height = realRoi.Height;

                                        }

                                        //update scanlineOffset
                                        if (this.Hints.ScanDirection == ScanDirection.Upwards)
                                        {
                                                // The offset for the next strip is computed here,
                                                // after scanRect already holds this strip's
                                                // position. Upwards moves up by thickness plus gap
                                                // until the offset turns negative, and those strips
                                                // then fail the bounds test and are skipped.
                                                scanlineOffset = scanlineOffset - (scanlineThickness + scanlineDistance);
                                        }
                                        else if (this.Hints.ScanDirection == ScanDirection.Downwards)
                                        {
                                                // Downwards moves toward the far edge by thickness
                                                // plus gap; strips that run past the image fail the
                                                // bounds test and are skipped.
                                                scanlineOffset = scanlineOffset + (scanlineThickness + scanlineDistance);
                                        }
                                        else if (this.Hints.ScanDirection == ScanDirection.MiddleOutwards)
                                        {
                                                // Alternates around the centre: with scanTo 100,
                                                // thickness 2 and gap 4 (step 6) the strips start at
                                                // 48, 44, 56, 38, 62, 32, 68 and so on, as
                                                // scanDirection flips each strip and currScanline
                                                // grows every second strip.
                                                scanlineOffset = (scanTo / 2) + ((scanlineThickness + scanlineDistance) * (scanDirection * currScanline));
                                        }

                                        //make sure scanRect is within the image limits
                                        if (scanRect.X >= 0 && (scanRect.X + scanRect.Width) <= imgWidth &&
                                        scanRect.Y >= 0 && (scanRect.Y + scanRect.Height) <= imgHeight)
                                        {
                                                //binaryBitmap
                                                byte[] scanlineBytes = BitmapHelper.GetScanlineBytes(image, scanRect, bitmapOrientation, this.Hints.InvertSourceImage);
                                                // Only strips lying fully inside the image get here;
                                                // the strip's pixels are taken in the pass's
                                                // orientation, inverted if the hint asks, then
                                                // binarized, and a null buffer skips the strip.
                                                byte[] binaryBitmapBuffer = BitmapHelper.ConvertToBinary(scanlineBytes);

                                                // A null buffer, or a strip with no runs, is skipped
                                                // without calling any decoder.
                                                if (binaryBitmapBuffer != null)
                                                {
                                                        //set binaryBitmap buffer
                                                        binaryBitmap.LoadRuns(binaryBitmapBuffer);

                                                        //Determine all lines 
                                                        if (binaryBitmap.Runs().Count > 0)
                                                        {
                                                                // Every requested symbology is tried on every strip,
                                                                // in list order, so results from earlier entries are
                                                                // added and announced first.
                                                                for (int i = 0; i < _symbology.Count; i++)
                                                                {
                                                                        if (_symbology[i] == Neodynamic.SDK.BarcodeReader.Symbology.Code39)
                                                                        {
                                                                                if (decodingCode39 == null)
                                                                                {
                                                                                        // Code39 and Code39TriOptic share Code39Decoder; the
                                                                                        // constructor flag, false here and true below,
                                                                                        // selects between them.
                                                                                        decodingCode39 = new Code39Decoder(false);
                                                                                }
                                                                                currDecoding = decodingCode39;
                                                                        }
                                                                        else if (_symbology[i] == Neodynamic.SDK.BarcodeReader.Symbology.Code93)
                                                                        {
                                                                                if (decodingCode93 == null)
                                                                                {
                                                                                        decodingCode93 = new Code93Decoder();
                                                                                }
                                                                                currDecoding = decodingCode93;
                                                                        }
                                                                        else if (_symbology[i] == Neodynamic.SDK.BarcodeReader.Symbology.Code128)
                                                                        {
                                                                                if (decodingCode128 == null)
                                                                                {
                                                                                        decodingCode128 = new Code128Decoder(false);
                                                                                }
                                                                                currDecoding = decodingCode128;
                                                                        }
                                                                        else if (_symbology[i] == Neodynamic.SDK.BarcodeReader.Symbology.GS1_128)
                                                                        {
                                                                                if (decodingCode128Gs1 == null)
                                                                                {
                                                                                        // Same decoder class as Code128, with the flag set
                                                                                        // to true for GS1-128.
                                                                                        decodingCode128Gs1 = new Code128Decoder(true);
                                                                                }
                                                                                currDecoding = decodingCode128Gs1;
                                                                        }
                                                                        else if (_symbology[i] == Neodynamic.SDK.BarcodeReader.Symbology.Ean13)
                                                                        {
                                                                                if (decodingEan13 == null)
                                                                                {
                                                                                        // Only the EAN-13 decoder takes
                                                                                        // EanUpcDecodeUpcAasEan13, read when it is first
                                                                                        // created during this scan; the UPC-A decoder is
                                                                                        // built with a true first flag and fixed false flags
                                                                                        // after it.
                                                                                        decodingEan13 = new EanUpcDecoder(false, this.Hints.EanUpcDecodeUpcAasEan13, false);
                                                                                }
                                                                                currDecoding = decodingEan13;
                                                                        }
                                                                        else if (_symbology[i] == Neodynamic.SDK.BarcodeReader.Symbology.UpcA)
                                                                        {
                                                                                if (decodingUpcA == null)
                                                                                {
                                                                                        decodingUpcA = new EanUpcDecoder(true, false, false);
                                                                                }
                                                                                currDecoding = decodingUpcA;
                                                                        }
                                                                        else if (_symbology[i] == Neodynamic.SDK.BarcodeReader.Symbology.Ean8)
                                                                        {
                                                                                if (decodingEan8 == null)
                                                                                {
                                                                                        decodingEan8 = new Ean8Reader(false);
                                                                                }
                                                                                currDecoding = decodingEan8;
                                                                        }
                                                                        else if (_symbology[i] == Neodynamic.SDK.BarcodeReader.Symbology.UpcE)
                                                                        {
                                                                                if (decodingUpcE == null)
                                                                                {
                                                                                        decodingUpcE = new UpcEDecoder(false);
                                                                                }
                                                                                currDecoding = decodingUpcE;
                                                                        }
                                                                        else if (_symbology[i] == Neodynamic.SDK.BarcodeReader.Symbology.Code39TriOptic)
                                                                        {
                                                                                if (decodingCode39TriOptic == null)
                                                                                {
                                                                                        decodingCode39TriOptic = new Code39Decoder(true);
                                                                                }
                                                                                currDecoding = decodingCode39TriOptic;
                                                                        }
                                                                        else if (_symbology[i] == Neodynamic.SDK.BarcodeReader.Symbology.Codabar)
                                                                        {
                                                                                if (decodingCodabar == null)
                                                                                {
                                                                                        decodingCodabar = new CodabarDecoder();
                                                                                }
                                                                                currDecoding = decodingCodabar;
                                                                        }
                                                                        else if (_symbology[i] == Neodynamic.SDK.BarcodeReader.Symbology.Industrial2of5)
                                                                        {
                                                                                if (decodingIndustrial2of5 == null)
                                                                                {
                                                                                        decodingIndustrial2of5 = new Industrial2of5Decoder();
                                                                                }
                                                                                currDecoding = decodingIndustrial2of5;
                                                                        }
                                                                        else if (_symbology[i] == Neodynamic.SDK.BarcodeReader.Symbology.Interleaved2of5)
                                                                        {
                                                                                if (decodingInterleaved2of5 == null)
                                                                                {
                                                                                        decodingInterleaved2of5 = new Interleaved2of5Decoder();
                                                                                }
                                                                                currDecoding = decodingInterleaved2of5;
                                                                        }


                                                                        Symbology outSymbology;
                                                                        // Decode gets the shared ScanLine, the angle list
                                                                        // for this pass and all hints, and reports through
                                                                        // outSymbology which symbology its texts belong to;
                                                                        // every text from one call is tagged with that
                                                                        // value.
                                                                        string[] decodingResults = currDecoding.Decode(binaryBitmap, rotationAngles, this.Hints, out outSymbology);

                                                                        if (decodingResults != null && decodingResults.Length > 0)
                                                                        {
                                                                                int numOfResults = decodingResults.Length;
                                                                                for (int j = 0; j < numOfResults; j++)
                                                                                {

                                                                                        // Raw bytes start null; BarcodeScanResult derives
                                                                                        // them from the text when they are read.
                                                                                        BarcodeScanResult barcodeScanResult = new BarcodeScanResult(decodingResults[j], null, outSymbology);
                                                                                        // The same text in the same symbology, seen on many
                                                                                        // strips or in both passes, is kept and announced
                                                                                        // only once.
                                                                                        if (!rv.Contains(barcodeScanResult))
                                                                                        {
                                                                                                rv.Add(barcodeScanResult);

                                                                                                // The handler list is copied to a local so a
                                                                                                // concurrent unsubscribe cannot null the field
                                                                                                // between the check and the call; an exception
                                                                                                // thrown by a handler propagates out of Scan.
                                                                                                BarcodeFoundEventHandler barcodeFound = _barcodeFound;
                                                                                                if (barcodeFound != null)
                                                                                                {
                                                                                                        barcodeFound.Invoke(this, new BarcodeFoundEventArgs(barcodeScanResult));
                                                                                                }

                                                                                                // Numero Barcodes Process
                                                                                                int barcodesFound = rv.Count;
                                                                                                if (barcodesFound > 0)
                                                                                                {
                                                                                                        // Stops as soon as the count equals
                                                                                                        // MaxNumOfBarcodes: with the default 1 the scan
                                                                                                        // returns after the first distinct result, and with
                                                                                                        // 0 the count, already at least 1, never matches, so
                                                                                                        // there is no limit.
                                                                                                        if (barcodesFound == this.Hints.MaxNumOfBarcodes)
                                                                                                        {
                                                                                                                ShowTrialText(ref rv);
                                                                                                                return rv;
                                                                                                        }
                                                                                                }

                                                                                        }
                                                                                }
                                                                        }

                                                                        //Timeout restriction
                                                                        if (timeoutStopWatch != null)
                                                                        {
                                                                                // Checked after every symbology attempt, so a long
                                                                                // symbology list cannot run far past ScanTimeout
                                                                                // milliseconds.
                                                                                if (timeoutStopWatch.ElapsedMilliseconds > this.Hints.ScanTimeout)
                                                                                {
                                                                                        ShowTrialText(ref rv);
                                                                                        return rv;
                                                                                }
                                                                        }
                                                                }
                                                        }
                                                }
                                        }

                                        // scannedDistance counts steps whatever direction the
                                        // offset moves, so each pass tries about scanTo / step + 1
                                        // positions; for example, scanTo 100 and step 6 give 17
                                        // (0, 6, ... 96).
                                        scannedDistance = scannedDistance + (scanlineThickness + scanlineDistance);


                                        if (this.Hints.ScanDirection == ScanDirection.MiddleOutwards)
                                        {
                                                // scanDirection is -1 for the first strip of each
                                                // pair; currScanline increments only after the +1
                                                // strip, so the distance from the centre grows every
                                                // two strips.
                                                if (scanDirection > 0)
                                                {
                                                        currScanline++;
                                                }
                                                scanDirection *= -1;
                                        }


                                        //Timeout restriction
                                        if (timeoutStopWatch != null)
                                        {
                                                // Also checked once per strip, which covers strips
                                                // where no decoder ran because they were out of
                                                // bounds or had no runs.
                                                if (timeoutStopWatch.ElapsedMilliseconds > this.Hints.ScanTimeout)
                                                {
                                                        ShowTrialText(ref rv);
                                                        return rv;
                                                }
                                        }
                                }

                                //now do Vertical Scan
                                bitmapOrientation += 1;
                                // Resets the alternation state so the next pass starts from its
                                // own centre; offset and distance are set again at the top of the
                                // loop.
                                currScanline = 1;
                                scanDirection = -1;
                        }//all angles or rotations (if any)

                        // Normal end after all passes; results come back in discovery order.
                        ShowTrialText(ref rv);

                        return rv;

                }//DecodeScan

                /// <summary>
                /// Turns the requested region into a rectangle inside a width by height image: the
                /// full image when the region is empty, RegionRect when it is set, otherwise the
                /// percentage box; an explicit or percentage box is then clamped to the image.
                /// </summary>
                private Rectangle DetermineRoi(int width, int height, ScanRegion scanRegion)
                {
                        Rectangle realRoi = new Rectangle(0, 0, width, height);

                        bool setRoi = false;

                        //if roi is rectangle set roi
                        if (!scanRegion.RegionRect.IsEmpty)
                        {
                                realRoi = scanRegion.RegionRect;
                                setRoi = true;
                        }
                        else
                        {
                                if (!scanRegion.RegionPercentage.IsZero())
                                {
                                        // Percentages of the image size, truncated to whole
                                        // pixels; for example, width 200 with StartX 25 and EndX
                                        // 75 gives X 50 and Width 150 - 50 = 100.
                                        realRoi.X = (int)(scanRegion.RegionPercentage.StartX / 100d * width);
                                        realRoi.Width = (int)(scanRegion.RegionPercentage.EndX / 100d * width) - realRoi.X;
                                        realRoi.Y = (int)(scanRegion.RegionPercentage.StartY / 100d * height);
                                        realRoi.Height = (int)(scanRegion.RegionPercentage.EndY / 100d * height) - realRoi.Y;
                                        setRoi = true;
                                }
                        }


                        if (setRoi) //if roi has been set we need to check the measures of the roi
                        {
                                //check Width
                                if ((realRoi.Width <= 0) || (realRoi.Width > width))
                                {
                                        // A non-positive or oversize width falls back to the full
                                        // image width before the position is clamped.
                                        realRoi.Width = width;
                                }

                                if (realRoi.X < 0) { realRoi.X = 0; }
                                if ((realRoi.X + realRoi.Width) > width)
                                {
                                        // Trims a box that runs past the right edge: in an image
                                        // 200 wide, X 150 with Width 100 becomes Width 50.
                                        realRoi.Width = width - realRoi.X;
                                }

                                //check Heigt
                                if ((realRoi.Height <= 0) || (realRoi.Height > height))
                                {
                                        // A non-positive or oversize height falls back to the full
                                        // image height, mirroring the width checks.
                                        realRoi.Height = height;
                                }
                                if (realRoi.Y < 0) { realRoi.Y = 0; }

                                if ((realRoi.Y + realRoi.Height) > height)
                                {
                                        // Trims a box that runs past the bottom edge, for example
                                        // image height 100, Y 80 and Height 40 become Height 20.
                                        realRoi.Height = height - realRoi.Y;
                                }
                        }

                        return realRoi;
                }


                /// <summary>
                /// Lists which of the pass's two angles the decoders should try: in the horizontal
                /// pass 1 stands for None and 2 for Degrees180, in the vertical pass 1 for
                /// Degrees90 and 2 for Degrees270; returns null when neither of the pass's angles
                /// is requested.
                /// </summary>
                private byte[] ToRotationAngleArray(byte orientation, BarcodeRotation rotation)
                {

                        if (orientation == 1)
                        {
                                // Both angles of the axis requested gives {1, 2}; this test runs
                                // first, so each single-angle test below is reached only when the
                                // other flag is absent.
                                if ((rotation & BarcodeRotation.None) == BarcodeRotation.None &&
                                (rotation & BarcodeRotation.Degrees180) == BarcodeRotation.Degrees180)
                                {
                                        return new byte[]{
                                                1,
                                                2
                                        };
                                }

                                if ((rotation & BarcodeRotation.None) == BarcodeRotation.None)
                                {
                                        return new byte[]{
                                                1
                                };
                                }

                                if ((rotation & BarcodeRotation.Degrees180) == BarcodeRotation.Degrees180)
                                {
                                        return new byte[]{
                                                2
                                };
                                }


                        }
                        else
                        {
                                // Vertical counterpart: Degrees90 and Degrees270 together give {1,
                                // 2}, checked before the single-angle cases.
                                if ((rotation & BarcodeRotation.Degrees90) == BarcodeRotation.Degrees90 &&
                                (rotation & BarcodeRotation.Degrees270) == BarcodeRotation.Degrees270)
                                {
                                        return new byte[]{
                                                1,
                                                2
                                        };
                                }

                                if ((rotation & BarcodeRotation.Degrees90) == BarcodeRotation.Degrees90)
                                {
                                        return new byte[]{
                                                1
                                };
                                }

                                if ((rotation & BarcodeRotation.Degrees270) == BarcodeRotation.Degrees270)
                                {
                                        return new byte[]{
                                                2
                                };
                                }

                        }

                        return null;
                }

                /// <summary>
                /// If this is a trial version, replaces the text of each result with its trial form.
                /// </summary>
                /// <param name="rv"></param>
                private void ShowTrialText(ref List<BarcodeScanResult> rv)
                {
                        // Results are changed in place through their internal text field, so the
                        // objects in the returned list carry the rewritten text; an empty list is
                        // left alone.
                        if (_isTrial && rv.Count > 0)
                        {
                                foreach (BarcodeScanResult sc in rv)
                                {
                                        sc.text = LicenseChecker.Scramble(sc.text);
                                }
                        }
                }

        /// <summary>
        /// Looks up the owner and key in appSettings under the key names held by EncodedStrings; a
        /// missing key yields null.
        /// </summary>
        private void SetLicenseByConfig()
        {
            _licenseOwner = ConfigurationManager.AppSettings[EncodedStrings.ValueThird];
            _licenseKey = ConfigurationManager.AppSettings[EncodedStrings.ValueFourth];
        }

        #endregion

    }

}
