/*
 * Checks Code 128 and GS1-128 reading through the public reader. Each symbology is made to reject
 * the other's image, and code set C is read. FNC4 extended characters are tested on symbols drawn
 * from module widths. A turned symbol is read under BarcodeRotation.All, and two symbols are read
 * from one image once the count limit is lifted.
 */
using System.Drawing;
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

    // Start B, FNC4 (100) once or twice, 'A' (33), 'B' (34), 'C' (35), the check word and the
    // stop, as module widths drawn 2 pixels a module.
    [Theory]
    [InlineData("211214 114131 111323 131123 131321 114131 2331112", "\u00C1BC")]
    [InlineData("211214 114131 114131 111323 131123 131321 111341 2331112", "\u00C1\u00C2\u00C3")]
    public void AddsFnc4ToTheNextCharacterOrUpToTheNextDoubleFnc4(string modules, string text)
    {
        // 'A' is 65, and FNC4 adds 128 to give 193, which is U+00C1.
        Bitmap symbol = Draw(modules.Replace(" ", "").Select(m => 2 * (m - '0')));
        Assert.Equal(new[] { text }, Found(Reader(Symbology.Code128), symbol));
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
        // 0 lifts the limit that otherwise stops after the first symbol found.
        reader.Hints.MaxNumOfBarcodes = 0;
        // Sorting makes the check independent of the order in which the two symbols are found.
        Assert.Equal(new[] { "FIRST ONE", "SECOND TWO" }, Found(reader, "two-code128.png").OrderBy(t => t));
    }
}
