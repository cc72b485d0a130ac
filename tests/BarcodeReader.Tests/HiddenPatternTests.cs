using System;
using System.Linq;
using Neodynamic.SDK.BarcodeReader;
using Xunit;
using static Scanning;

/// <summary>
/// These symbologies' start, stop or digit patterns are hidden behind the StringTable stand-in;
/// their decoders still have to build and run on every scanline.
/// </summary>
public class HiddenPatternTests
{
    [Theory]
    [InlineData("code39.png", Symbology.Code39)]
    [InlineData("trioptic.png", Symbology.Code39TriOptic)]
    [InlineData("code93.png", Symbology.Code93)]
    [InlineData("ean8.png", Symbology.Ean8)]
    [InlineData("upce.png", Symbology.UpcE)]
    [InlineData("interleaved2of5.png", Symbology.Interleaved2of5)]
    public void ScansWithoutThrowing(string file, Symbology symbology)
    {
        BarcodeReader reader = Reader(symbology);
        reader.Hints.Code39EnableMod43Checksum = true;
        reader.Hints.Code39EnableFullAsciiMode = true;
        reader.Hints.EanUpcConvertUpcEtoUpcA = true;
        Found(reader, file);
    }

    [Fact]
    public void AllTwelveSymbologiesStillFindCode128AndEan13()
    {
        BarcodeReader reader = Reader((Symbology[])Enum.GetValues(typeof(Symbology)));
        reader.Hints.MaxNumOfBarcodes = 0;
        Assert.Equal(new[] { "4006381333931", "TOP 128" }, Found(reader, "code128-and-ean13.png").OrderBy(t => t));
    }
}
