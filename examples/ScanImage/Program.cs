using System;
using Neodynamic.SDK.BarcodeReader;

// Usage: ScanImage IMAGE SYMBOLOGY [SYMBOLOGY...]
// Prints one line per barcode found: Symbology<TAB>Text.
class Program
{
    static void Main(string[] args)
    {
        BarcodeReader reader = new BarcodeReader();
        for (int i = 1; i < args.Length; i++)
        {
            reader.Symbology.Add((Symbology)Enum.Parse(typeof(Symbology), args[i], true));
        }

        foreach (BarcodeScanResult result in reader.Scan(args[0]))
        {
            Console.WriteLine(result.Symbology + "\t" + result.Text);
        }
    }
}
