using System.IO;
using Neodynamic.SDK.BarcodeReader;
using Xunit;

public class SmokeTests
{
    [Fact]
    public void Ean13()
    {
        var reader = new BarcodeReader();
        reader.Symbology.Add(Symbology.Ean13);
        var r = reader.Scan(Path.Combine("data", "ean13.png"));
        Assert.Single(r);
    }
}
