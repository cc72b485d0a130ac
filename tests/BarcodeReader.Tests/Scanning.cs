using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Neodynamic.SDK.BarcodeReader;
using Xunit;

/// <summary>
/// Scans the test images through the public reader and checks what BarcodeFound saw and what
/// the scan returned.
/// </summary>
static class Scanning
{
    internal static string Data(string file)
    {
        return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", file);
    }

    internal static BarcodeReader Reader(params Symbology[] symbologies)
    {
        BarcodeReader reader = new BarcodeReader();
        reader.Symbology.AddRange(symbologies);
        return reader;
    }

    /// <summary>
    /// Scans the file and returns the texts BarcodeFound saw, checking that each returned result
    /// holds the same text in its trial-altered form.
    /// </summary>
    internal static List<string> Found(BarcodeReader reader, Func<BarcodeReader, List<BarcodeScanResult>> scan)
    {
        List<string> seen = new List<string>();
        reader.BarcodeFound += (sender, e) => seen.Add(e.BarcodeScanResult.Text);
        List<BarcodeScanResult> results = scan(reader);
        Assert.Equal(seen.Count, results.Count);
        for (int i = 0; i < results.Count; i++)
        {
            AssertTrialText(seen[i], results[i].Text);
        }
        return seen;
    }

    internal static List<string> Found(BarcodeReader reader, string file)
    {
        return Found(reader, r => r.Scan(Data(file)));
    }

    internal static List<string> Found(BarcodeReader reader, Bitmap image)
    {
        using (image)
        {
            return Found(reader, r => r.Scan(image));
        }
    }

    /// <summary>
    /// Draws bars and spaces in turn, starting with a bar, of the given pixel widths, with
    /// 24-pixel quiet zones.
    /// </summary>
    internal static Bitmap Draw(IEnumerable<int> widths)
    {
        Bitmap image = new Bitmap(48 + widths.Sum(), 40);
        using (Graphics graphics = Graphics.FromImage(image))
        {
            graphics.Clear(Color.White);
            int x = 24;
            bool bar = true;
            foreach (int width in widths)
            {
                if (bar)
                {
                    graphics.FillRectangle(Brushes.Black, x, 0, width, 40);
                }
                x += width;
                bar = !bar;
            }
        }
        return image;
    }

    /// <summary>
    /// The trial alteration inserts the trial mark at some position and drops the character
    /// after it.
    /// </summary>
    internal static void AssertTrialText(string text, string altered)
    {
        string mark = StringTable.Get(1490754741);
        Assert.Contains(altered, Enumerable.Range(0, text.Length).Select(p => text.Insert(p, mark).Remove(p + 1, 1)));
    }
}
