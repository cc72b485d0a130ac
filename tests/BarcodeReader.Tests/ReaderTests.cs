/*
 * Checks EAN-13 and UPC-A reading through the public reader against the images in the data folder.
 * The cases cover check-digit hints, the three input forms, rotation and inversion hints, the
 * count limit, scan direction and region, argument errors, an invalid licence and the ScanImage
 * example. Each case goes through Scanning.Found, so the texts compared are the ones BarcodeFound
 * reported. The returned results are only checked to be their trial-altered form.
 */
using System;
using System.Drawing;
using System.IO;
using Neodynamic.SDK.BarcodeReader;
using Xunit;
using static Scanning;

public class ReaderTests
{
    [Fact]
    public void ReadsEan13FromAFile()
    {
        Assert.Equal(new[] { "5901234123457" }, Found(Reader(Symbology.Ean13), "ean13.png"));
    }

    [Fact]
    public void LeavesTheCheckDigitOutWhenNotTransmitted()
    {
        BarcodeReader reader = Reader(Symbology.Ean13);
        reader.Hints.EanUpcTransmitChecksum = false;
        // The 13th digit, 7, is the check digit that gets dropped.
        Assert.Equal(new[] { "590123412345" }, Found(reader, "ean13.png"));
    }

    [Fact]
    public void ReadsUpcAAsUpcAOrAsEan13WithItsLeadingZero()
    {
        Assert.Equal(new[] { "036000291452" }, Found(Reader(Symbology.UpcA), "upca.png"));
        // Read as EAN-13, the 12 UPC-A digits gain a leading 0 to make 13.
        Assert.Equal(new[] { "0036000291452" }, Found(Reader(Symbology.Ean13), "upca.png"));
        BarcodeReader reader = Reader(Symbology.Ean13);
        reader.Hints.EanUpcDecodeUpcAasEan13 = false;
        Assert.Empty(Found(reader, "upca.png"));
    }

    [Fact]
    public void ScansBitmapsStreamsAndBytes()
    {
        string path = Data("ean13.png");
        using (Bitmap image = new Bitmap(path))
        {
            // The bitmap, stream and byte-array overloads must all give the same text as the file
            // path.
            Assert.Equal(new[] { "5901234123457" }, Found(Reader(Symbology.Ean13), r => r.Scan(image)));
        }
        using (Stream stream = File.OpenRead(path))
        {
            Assert.Equal(new[] { "5901234123457" }, Found(Reader(Symbology.Ean13), r => r.Scan(stream)));
        }
        Assert.Equal(new[] { "5901234123457" }, Found(Reader(Symbology.Ean13), r => r.Scan(File.ReadAllBytes(path))));
    }

    [Theory]
    [InlineData("ean13-rot90.png", BarcodeRotation.Degrees90, "9780201379624")]
    [InlineData("ean13-rot180.png", BarcodeRotation.Degrees180, "4012345678901")]
    [InlineData("ean13-rot270.png", BarcodeRotation.Degrees270, "8711253001202")]
    public void ReadsTurnedSymbolsOnlyWhenTheRotationIsAsked(string file, BarcodeRotation rotation, string text)
    {
        // Without a rotation hint a turned symbol is not found. Both the matching rotation and All
        // must find it.
        Assert.Empty(Found(Reader(Symbology.Ean13), file));
        foreach (BarcodeRotation asked in new[] { rotation, BarcodeRotation.All })
        {
            BarcodeReader reader = Reader(Symbology.Ean13);
            reader.Hints.BarcodeRotation = asked;
            Assert.Equal(new[] { text }, Found(reader, file));
        }
    }

    [Fact]
    public void ReadsWhiteOnBlackOnlyWhenInverted()
    {
        Assert.Empty(Found(Reader(Symbology.Ean13), "ean13-inverted.png"));
        BarcodeReader reader = Reader(Symbology.Ean13);
        reader.Hints.InvertSourceImage = true;
        Assert.Equal(new[] { "4006381333931" }, Found(reader, "ean13-inverted.png"));
    }

    [Fact]
    public void StopsAtMaxNumOfBarcodesInScanDirectionOrder()
    {
        // By default the scan stops after one symbol, although the image holds two.
        Assert.Single(Found(Reader(Symbology.Ean13), "two-ean13.png"));

        BarcodeReader all = Reader(Symbology.Ean13);
        all.Hints.MaxNumOfBarcodes = 0;
        Assert.Equal(2, Found(all, "two-ean13.png").Count);

        BarcodeReader downwards = Reader(Symbology.Ean13);
        downwards.Hints.ScanDirection = ScanDirection.Downwards;
        // Downwards finds 5000123456789 first, and the top-strip region below finds the same one.
        // Upwards and the lower half find 9780201379624, so the two results show which way each
        // direction runs.
        Assert.Equal(new[] { "5000123456789" }, Found(downwards, "two-ean13.png"));

        BarcodeReader upwards = Reader(Symbology.Ean13);
        upwards.Hints.ScanDirection = ScanDirection.Upwards;
        Assert.Equal(new[] { "9780201379624" }, Found(upwards, "two-ean13.png"));
    }

    [Fact]
    public void ScansOnlyTheRegionAsked()
    {
        BarcodeReader reader = Reader(Symbology.Ean13);
        reader.Hints.MaxNumOfBarcodes = 0;
        // A rectangle reaching past the image is cut to it.
        Assert.Equal(new[] { "5000123456789" }, Found(reader, r => r.Scan(Data("two-ean13.png"), new ScanRegion(new Rectangle(0, 0, 1000, 55)))));
        ScanRegion lowerHalf = new ScanRegion(new ScanRegionPercentage(0, 100, 50, 100));
        Assert.Equal(new[] { "9780201379624" }, Found(reader, r => r.Scan(Data("two-ean13.png"), lowerHalf)));
        // The first pair, 60 and 40, runs backwards, and the constructor refuses it with
        // ArgumentException.
        Assert.Throws<ArgumentException>(() => new ScanRegionPercentage(60, 40, 0, 100));
    }

    [Fact]
    public void RefusesAnEmptySymbologyListAndANullBitmap()
    {
        // The reader has no symbology, so the scan refuses to start.
        Assert.Throws<BarcodeReaderException>(() => new BarcodeReader().Scan(Data("ean13.png")));
        Assert.Throws<ArgumentNullException>(() => Reader(Symbology.Ean13).Scan((Bitmap)null));
    }

    [Fact]
    public void AnInvalidLicenceStaysATrial()
    {
        // The reader still decodes with this key. Found only checks the returned texts against the
        // trial alteration.
        BarcodeReader reader = new BarcodeReader("someone", "NOTAKEY");
        reader.Symbology.Add(Symbology.Ean13);
        Assert.Equal(new[] { "5901234123457" }, Found(reader, "ean13.png"));
    }

    [Fact]
    public void TheExamplePrintsALinePerBarcode()
    {
        StringWriter output = new StringWriter();
        TextWriter console = Console.Out;
        // Output is redirected to capture the example's line, and it is restored in finally so
        // later tests still write to the real console.
        Console.SetOut(output);
        try
        {
            AppDomain.CurrentDomain.ExecuteAssembly(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ScanImage.exe"), new[] { Data("ean13.png"), "Ean13" });
        }
        finally
        {
            Console.SetOut(console);
        }
        // TrimEnd drops the line break, and the tab separates the symbology name from the text.
        string[] fields = output.ToString().TrimEnd().Split('\t');
        Assert.Equal("Ean13", fields[0]);
        // The example prints the returned result, which carries the trial alteration, so it is
        // compared with AssertTrialText and not by plain equality.
        AssertTrialText("5901234123457", fields[1]);
    }
}
