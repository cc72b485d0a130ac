using System.Linq;
using Neodynamic.SDK.BarcodeReader;
using Xunit;
using static Scanning;

public class Code128Tests
{
    [Fact]
    public void ReadsCode128AndNotGs1128()
    {
        Assert.Equal(new[] { "Code 128 Test" }, Found(Reader(Symbology.Code128), "code128.png"));
        Assert.Empty(Found(Reader(Symbology.Code128), "gs1-128.png"));
    }

    [Fact]
    public void ReadsGs1128AndNotPlainCode128()
    {
        Assert.Equal(new[] { "010950110153000310ABC123" }, Found(Reader(Symbology.GS1_128), "gs1-128.png"));
        Assert.Empty(Found(Reader(Symbology.GS1_128), "code128.png"));
    }

    // code128.png is code set B with lower case, gs1-128.png switches from C to B.
    [Fact]
    public void ReadsCodeSetC()
    {
        Assert.Equal(new[] { "1234567890" }, Found(Reader(Symbology.Code128), "code128-digits.png"));
    }

    [Fact]
    public void ReadsATurnedSymbolWithAllRotations()
    {
        BarcodeReader reader = Reader(Symbology.Code128);
        reader.Hints.BarcodeRotation = BarcodeRotation.All;
        Assert.Equal(new[] { "Turned 90" }, Found(reader, "code128-rot90.png"));
    }

    [Fact]
    public void ReadsEverySymbolInTheImage()
    {
        BarcodeReader reader = Reader(Symbology.Code128);
        reader.Hints.MaxNumOfBarcodes = 0;
        Assert.Equal(new[] { "FIRST ONE", "SECOND TWO" }, Found(reader, "two-code128.png").OrderBy(t => t));
    }
}
