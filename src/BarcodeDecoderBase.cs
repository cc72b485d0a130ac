using System;
using System.Text;

/// <summary>
/// Shared narrow/wide reading for the decoders whose characters are made of two element widths.
/// </summary>
internal abstract class BarcodeDecoderBase : BarcodeDecoder
{
    /// <summary>
    /// Splits the sorted widths at the first step up of more than 1.5 times and averages each
    /// side. When there is no such step every width is narrow, and wide is taken as three narrows.
    /// </summary>
    protected virtual void ComputeThresholds(int[] widths, out int narrow, out int wide)
    {
        int[] sorted = (int[])widths.Clone();
        Array.Sort(sorted);

        int split = sorted.Length;
        for (int i = 1; i < sorted.Length; i++)
        {
            if (sorted[i] > sorted[i - 1] * 1.5)
            {
                split = i;
                break;
            }
        }

        int narrowSum = 0;
        int wideSum = 0;
        for (int i = 0; i < sorted.Length; i++)
        {
            if (i < split)
                narrowSum += sorted[i];
            else
                wideSum += sorted[i];
        }

        narrow = (int)NumberUtil.RoundToDecimals((decimal)narrowSum / Math.Max(split, 1), 0);
        wide = split < sorted.Length ? (int)NumberUtil.RoundToDecimals((decimal)wideSum / (sorted.Length - split), 0) : narrow * 3;
    }

    /// <summary>
    /// One character per width: '0' nearer narrow, '1' nearer wide, and '-' below half the narrow
    /// width or above one and a half times the wide width.
    /// </summary>
    protected string decodePattern(int[] widths, int narrow, int wide)
    {
        StringBuilder pattern = new StringBuilder();
        foreach (int width in widths)
        {
            if (width < narrow * 0.5 || width > wide * 1.5)
                pattern.Append('-');
            else
                pattern.Append(width * 2 < narrow + wide ? '0' : '1');
        }

        return pattern.ToString();
    }
}
