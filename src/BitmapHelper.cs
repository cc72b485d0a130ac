using System.Drawing;

/// <summary>
/// Reads scanlines out of a bitmap and turns them into the dark/light input of ScanLine.
/// </summary>
internal static class BitmapHelper
{
    /// <summary>
    /// One gray level per position along the strip, averaged across its thickness. Orientation 1
    /// reads left to right across the rectangle, 2 reads top to bottom down it.
    /// </summary>
    internal static byte[] GetScanlineBytes(Bitmap image, Rectangle rect, short orientation, bool invert)
    {
        int length = orientation == 1 ? rect.Width : rect.Height;
        int thickness = orientation == 1 ? rect.Height : rect.Width;
        byte[] levels = new byte[length];

        for (int i = 0; i < length; i++)
        {
            int sum = 0;
            for (int j = 0; j < thickness; j++)
            {
                Color pixel = orientation == 1 ? image.GetPixel(rect.X + i, rect.Y + j) : image.GetPixel(rect.X + j, rect.Y + i);
                sum += (pixel.R * 299 + pixel.G * 587 + pixel.B * 114) / 1000;
            }

            int level = sum / thickness;
            levels[i] = (byte)(invert ? 255 - level : level);
        }

        return levels;
    }

    /// <summary>
    /// Splits the line at the midpoint of its darkest and lightest levels: 0 for dark, 255 for
    /// light.
    /// </summary>
    internal static byte[] ConvertToBinary(byte[] levels)
    {
        int darkest = 255;
        int lightest = 0;
        foreach (byte level in levels)
        {
            if (level < darkest) darkest = level;
            if (level > lightest) lightest = level;
        }

        int threshold = (darkest + lightest + 1) / 2;
        byte[] binary = new byte[levels.Length];
        for (int i = 0; i < levels.Length; i++)
        {
            binary[i] = (byte)(levels[i] < threshold ? 0 : 255);
        }

        return binary;
    }
}
