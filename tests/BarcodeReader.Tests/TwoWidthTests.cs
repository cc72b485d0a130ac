/*
 * Tests the reader on Codabar and Industrial 2 of 5, using sample images and symbols drawn from
 * element strings. Each checksum test enables the check hint and shows the sample image is then
 * rejected. It then reads a drawn symbol with a valid check character, first with that character
 * stripped and then transmitted.
 */
using System.Drawing;
using System.Linq;
using Neodynamic.SDK.BarcodeReader;
using Xunit;
using static Scanning;

public class TwoWidthTests
{
    /// <summary>
    /// Draws narrow ('0') and wide ('1') elements as 2 and 6 pixels.
    /// </summary>
    static Bitmap Draw(string elements)
    {
        return Scanning.Draw(elements.Select(e => e == '1' ? 6 : 2));
    }

    [Fact]
    public void ReadsCodabarWithOrWithoutItsStartAndStop()
    {
        Assert.Equal(new[] { "40156" }, Found(Reader(Symbology.Codabar), "codabar.png"));
        BarcodeReader reader = Reader(Symbology.Codabar);
        reader.Hints.CodabarTransmitStartStopChars = true;
        Assert.Equal(new[] { "A40156B" }, Found(reader, "codabar.png"));
    }

    [Fact]
    public void ChecksTheCodabarMod16Character()
    {
        BarcodeReader reader = Reader(Symbology.Codabar);
        reader.Hints.CodabarEnableMod16Checksum = true;
        // With the check enabled the sample image yields nothing, so its last character fails the
        // mod 16 test.
        Assert.Empty(Found(reader, "codabar.png"));
        // A 4 0 1 5 5 B, where the last 5 brings the sum to a multiple of 16.
        string symbol = string.Join("0", "0011010", "0010010", "0000011", "0000110", "1000010", "1000010", "0101001");
        // Joining with "0" puts a narrow gap between characters; with A as 16 and B as 17 the sum
        // is 16+4+0+1+5+5+17 = 48.
        Assert.Equal(new[] { "4015" }, Found(reader, Draw(symbol)));
        reader.Hints.CodabarTransmitMod16Checksum = true;
        Assert.Equal(new[] { "40155" }, Found(reader, Draw(symbol)));
    }

    [Fact]
    public void ReadsIndustrial2of5AndNotAsInterleaved()
    {
        Assert.Equal(new[] { "1234567" }, Found(Reader(Symbology.Industrial2of5), "industrial2of5.png"));
        Assert.Empty(Found(Reader(Symbology.Interleaved2of5), "industrial2of5.png"));
    }

    [Fact]
    public void ChecksTheIndustrial2of5Mod10Digit()
    {
        BarcodeReader reader = Reader(Symbology.Industrial2of5);
        reader.Hints.Industrial2of5EnableMod10Checksum = true;
        Assert.Empty(Found(reader, "industrial2of5.png"));
        // Start, 1 2 3 4 5 6 7 and the check digit 0, stop: five bars a character, narrow spaces.
        string bars = string.Concat("110", "10001", "01001", "11000", "00101", "10100", "01100", "00011", "00110", "101");
        // Each bar is followed by a narrow space, because Industrial 2 of 5 carries its data in
        // the bars only.
        string symbol = string.Join("0", bars.Select(bar => bar.ToString()));
        // The check digit is 0 because weighting from the right by 3 and 1 gives
        // 3·7+6+3·5+4+3·3+2+3·1 = 60, a multiple of 10.
        Assert.Equal(new[] { "1234567" }, Found(reader, Draw(symbol)));
        reader.Hints.Industrial2of5TransmitMod10Checksum = true;
        Assert.Equal(new[] { "12345670" }, Found(reader, Draw(symbol)));
    }
}
