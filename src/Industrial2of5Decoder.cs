/*
 * Finds Industrial 2 of 5 symbols along one scan line and returns their digit strings. Decode sets
 * the line's inversion for each direction it is asked for, walks the line with NextRunAfter, and
 * passes each candidate position to tryDecode. tryDecode matches a five-width start, then
 * nine-width digit groups each followed by a gap width, then a stop, and reports the element index
 * just past the stop. ComputeThresholds (overridden here) and the inherited decodePattern turn
 * each group of widths into a '0'/'1' string that is looked up in characterEncodings. The three
 * fields are reloaded from the hints on every Decode call and read by tryDecode.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Neodynamic.SDK.BarcodeReader;

/// <summary>
/// Decodes Industrial 2 of 5 barcodes.
/// </summary>
internal sealed class Industrial2of5Decoder : BarcodeDecoderBase
{
    //fields
    bool enableModuli10;
    bool transmitMod10Digit;
    int minSymbolLength;

    //Dictionary to encode characters
    Dictionary<string, string> characterEncodings = new Dictionary<string, string>();

    public Industrial2of5Decoder()
    {

        // In every key the odd positions are '0' and exactly two of the five even positions are
        // '1', so a group with a wide width at an odd position never matches. For example
        // "000010100" has '1' only at positions 4 and 6.
        characterEncodings.Add("000010100", "0");
        characterEncodings.Add("100000001", "1");
        characterEncodings.Add("001000001", "2");
        characterEncodings.Add("101000000", "3");
        characterEncodings.Add("000010001", "4");
        characterEncodings.Add("100010000", "5");
        characterEncodings.Add("001010000", "6");
        characterEncodings.Add("000000101", "7");
        characterEncodings.Add("100000100", "8");
        characterEncodings.Add("001000100", "9");

    }

    internal override string[] Decode(ScanLine scanLine, 
                                    byte[] hintDirections, 
                                    BarcodeReaderHints decodingHints, 
                                    out Symbology barcodeType)
    {
        barcodeType = Symbology.Industrial2of5;

        // These are set before any tryDecode call, because tryDecode reads minSymbolLength for its
        // length check.
        this.minSymbolLength = decodingHints.Industrial2of5MinSymbolLength;
        this.enableModuli10 = decodingHints.Industrial2of5EnableMod10Checksum;
        this.transmitMod10Digit = decodingHints.Industrial2of5TransmitMod10Checksum;

        List<string> results = new List<string>();

        int blackRunCount = 0;
        BarRun rowEl;

        int idxInRow = 0;
        string r = null;

        int endOffset = 0;

        byte offsetDirection = 1;

        int hintDirectionsLength = hintDirections.Length;

        // With a single hint that value is the only direction used. With two hints, direction 1
        // runs first and direction 2 follows. Any other count runs direction 1 alone.
        if (hintDirectionsLength == 1)
        {
            offsetDirection = hintDirections[0];
        }


        // The line's IsInverted state is brought to match the direction: not inverted for 1,
        // inverted for 2.
        if (offsetDirection == 1 && scanLine.IsInverted())
        {
            scanLine.Invert();
        }
        else if (offsetDirection == 2 && scanLine.IsInverted() == false)
        {
            scanLine.Invert();
        }

        do
        {
            // idxInRow is advanced by the call. A returned run with startPosition -1 means nothing
            // more was found.
            rowEl = scanLine.NextRunAfter(idxInRow, out blackRunCount, out idxInRow);

            //skip rows without any detectable barcodes
            if (rowEl.startPosition == -1 || blackRunCount < (this.minSymbolLength * 5) + 6)
            {
                // This branch covers an exhausted line and one with too few runs for
                // minSymbolLength digits plus 6 (5 per digit; minSymbolLength 4 needs 26). With
                // two hints, direction 1 switches to 2 by inverting the line and restarting at
                // element 0. Every other case breaks, and that break is the only way the loop
                // ends, since offsetDirection never goes past 2.
                if (offsetDirection == 1 && hintDirectionsLength == 2)
                {
                    offsetDirection += 1;
                    scanLine.Invert();
                    idxInRow = 0;
                }
                else
                {
                    break;
                }

            }
            else
            {
                // endOffset is only used when r is accepted.
                r = tryDecode(ref scanLine, idxInRow, out endOffset);

                if (r != null && r.Length >= this.minSymbolLength)
                {
                    // The last decoded digit is taken as the check digit of the ones before it.
                    // For "1236", ComputeMod10Char("123") gives "6", so the result is accepted and
                    // sent as "123" when transmission is off. A one-digit r checks against an
                    // empty string, which gives null and is therefore never accepted.
                    if (this.enableModuli10)
                    {
                        //test for check character (Modulo 10)
                        if (ComputeMod10Char(r.Substring(0, r.Length - 1)) == r.Substring(r.Length - 1, 1))
                        {
                            if (this.transmitMod10Digit == false)
                            {
                                r = r.Substring(0, r.Length - 1);
                            }
                            results.Add(r);
                            // Scanning resumes just past the stop, so the same symbol is not read
                            // twice but later symbols on the line still can be.
                            idxInRow = endOffset;
                        }
                        else
                        {
                            // A failed candidate moves on by one element and tries again from
                            // there.
                            idxInRow++;
                        }
                    }
                    else
                    {
                        results.Add(r);
                        idxInRow = endOffset;
                    }
                }
                else
                {
                    idxInRow++;
                }
            }
        } while (offsetDirection <= 2);

        return results.ToArray();
    }

    /// <summary>
    /// Reads one symbol whose start pattern begins at element offset. Returns its digits and sets
    /// end, or returns null with end left at offset.
    /// </summary>
    string tryDecode(ref ScanLine row, int offset, out int end)
    {

        end = offset;

        int totalRowElements = row.Runs().Count;

        BarRun el;

        int patternState = 0;

        List<int> rowWidths = new List<int>();

        int narrowWidth = 0;
        int wideWidth = 0;

        StringBuilder result = new StringBuilder();
        string decodedChar = null;

        bool patternFound = false;
        bool finished = false;

        for (int i = offset; i < totalRowElements; i++)
        {
            el = row.Runs()[i];

            if (patternFound == false)
            {
                //make sure we detect a Start Char
                if (patternState < 15)
                {
                    // The first 15 widths are the 5 start widths, the gap after them and the 9
                    // widths of the first digit.
                    rowWidths.Add(el.width);
                    patternState += 1;
                }
                else
                {
                    int[] rowTmp = new int[5];
                    rowTmp[0] = rowWidths[0];
                    rowTmp[1] = rowWidths[1];
                    rowTmp[2] = rowWidths[2];
                    rowTmp[3] = rowWidths[3];
                    rowTmp[4] = rowWidths[4];


                    // Only the five start widths set the thresholds for the start check and for
                    // the gap in rowWidths[5].
                    ComputeThresholds(rowTmp, out narrowWidth, out wideWidth);
                    decodedChar = decodePattern(rowTmp, narrowWidth, wideWidth);

                    //validate Start character (it starts at rowWidths[0])
                    if (decodedChar == "10100" && rowWidths[5] >= narrowWidth * 0.5 && rowWidths[5] <= wideWidth * 1.5)
                    {
                        // Removing the start and its gap leaves the first digit's 9 widths, and
                        // patternState drops to 9. The current element i was never stored and
                        // serves as the gap after that digit.
                        patternFound = true;
                        //clear the row actual row widths collected
                        rowWidths.RemoveRange(0, 6);
                        patternState-=6;

                        //now decode the actual pattern
                        ComputeThresholds(rowWidths.ToArray(), out narrowWidth, out wideWidth);
                        decodedChar = decodePattern(rowWidths.ToArray(), narrowWidth, wideWidth);
                        //check if all characters are generated or we read some garbage...
                        if (decodedChar.Length > 0 && decodedChar.IndexOf('-') == -1 && characterEncodings.ContainsKey(decodedChar))
                        {
                            result.Append(decodedChar);

                            if (patternState == 9)
                            {
                                //validate we do have a tight gap (x) after the pattern                                
                                el = row.Runs()[i];
                                // A gap must lie between half the narrow width and 1.5 times the
                                // wide width. With narrow 2 and wide 6 that is 1 to 9. A gap
                                // outside this range breaks with the digit still in rowWidths, and
                                // the stop check after the loop then decides the result.
                                if (el.width < narrowWidth * 0.5 || el.width > wideWidth * 1.5)
                                {
                                    break;
                                }
                            }

                            rowWidths.Clear();
                            patternState = 0;
                        }
                        else
                        {
                            // A group that is not a digit is tested as the stop. The loop ends
                            // either way.
                            finished = IsStopPattern(rowWidths.ToArray());
                            break;
                        }
                    }
                    else
                    {
                        // No start pattern here, so patternFound stays false and null is returned.
                        break;
                    }
                }
            }
            else
            {
                //if we found a pattern, look for the stop char that should be an After = (5bars+4spaces=9elements) or End=(4bars +3spaces+ 1bar = 8 elements)
                //note: no need to test for last element of pattern and finished = false, cause patternState 9 and 8 will call decodePattern anyways!
                if (patternState == 9 || (patternState == 8 && i == totalRowElements - 1))
                {
                    //if this is the last element of the row, we add its width even if we did not ended the sequence
                    if (patternState == 8 && i == totalRowElements - 1)
                    {
                        // On the last element 8 stored widths plus this one make a full 9-width
                        // group. Without this step a line ending exactly there would never decode
                        // its final group.
                        rowWidths.Add(el.width);
                    }

                    // Each group gets its own thresholds, so width drift along the line does not
                    // carry over from one digit to the next.
                    ComputeThresholds(rowWidths.ToArray(), out narrowWidth, out wideWidth);
                    decodedChar = decodePattern(rowWidths.ToArray(), narrowWidth, wideWidth);
                    if (decodedChar.Length > 0 && decodedChar.IndexOf('-') == -1 && characterEncodings.ContainsKey(decodedChar))
                    {
                        result.Append(decodedChar);

                        if (patternState == 9)
                        {
                            //validate we do have a tight gap (x) after the pattern                                
                            el = row.Runs()[i];
                            if (el.width < narrowWidth * 0.5 || el.width > wideWidth * 1.5)
                            {
                                break;
                            }
                        }
                        rowWidths.Clear();
                        patternState = 0;

                    }
                    else
                    {
                        finished = IsStopPattern(rowWidths.ToArray());
                        break;
                    }
                }
                else
                {
                    // The element that completes a group of 9 is not stored. It is the gap tested
                    // above.
                    rowWidths.Add(el.width);
                    patternState += 1;
                }

            }

        }

        // The line ran out before a group was complete, for example 5 stop widths followed by the
        // end of the line. The widths collected so far are tested as the stop.
        if (patternFound && finished == false)
        {
            finished = IsStopPattern(rowWidths.ToArray());
        }


        //ok, we found a pattern encoded.  Lets validate it
        if (patternFound == false || finished == false)
        {
            return null;
        }

        string s = result.ToString();

        // result holds nine pattern characters per digit, so the length bound is minSymbolLength *
        // 9.
        if (s.Length >= this.minSymbolLength * 9)
        {
            string sTmp;
            StringBuilder r1 = new StringBuilder();

            int step = 9;
            int len = s.Length;
            for (int i = 0; i < len; i+=step)
            {
                if (i + step > len)
                {
                    //the remaining is just an character gap
                    break;
                }
                
                sTmp = s.Substring(i, step);
                if (characterEncodings.ContainsKey(sTmp))
                {
                    r1.Append(characterEncodings[sTmp]);
                }
                else //bad read
                {
                    return null;
                }
            }

            // Each digit spans 10 elements (9 widths and a gap), plus 6 for the start and its gap
            // and 5 for the stop. Three digits from offset 20 give 20 + 30 + 11 = 61.
            end = offset + r1.Length * (step + 1) + 11;
            return r1.ToString();
        }

        return null;
    }

    /// <summary>
    /// Unlike the base version, a set with no step up of more than 1.5 times counts every width as
    /// wide and leaves narrow at 0. So [3,3,3,3,3] gives narrow 0 and wide 3, and decodePattern
    /// reads it as "11111". [2,2,2,6,6] splits at index 3 and gives narrow 2 and wide 6.
    /// </summary>
    protected override void ComputeThresholds(int[] allWidths, out int narrowWidth, out int wideWidth)
    {
        // Both starting values are always overwritten below.
        narrowWidth = 1;
        wideWidth = 2;

        int len = allWidths.Length;
        int[] clonned = new int[len];
        Array.Copy(allWidths, clonned, len);
        Array.Sort(clonned);

        //locate wide and small widths in array
        int wideWidthIndex = 0;
        int tempValue = clonned[0];
        int i;
        for (i = 1; i < len; i++)
        {
            // tempValue follows the previous sorted width, so the split falls at the first jump
            // between neighbours.
            if (clonned[i] > (tempValue * 1.5))
            {
                wideWidthIndex = i;
                break;
            }
            tempValue = clonned[i];
        }

        int narrowSum = 0;
        int narrowTotal = 0;
        int wideSum = 0;
        int wideTotal = 0;

        for (i = 0; i < len; i++)
        {
            if (i < wideWidthIndex)
            {
                narrowSum += clonned[i];
                narrowTotal++;
            }
            else
            {
                wideSum += clonned[i];
                wideTotal++;
            }
        }

        // A side with no widths keeps a sum of 0 and a divisor of 1, so its width comes out as 0.
        if (narrowTotal == 0)
        {
            narrowTotal = 1;
        }
        if (wideTotal == 0)
        {
            wideTotal = 1;
        }


        narrowWidth = (Int32)NumberUtil.RoundToDecimals((decimal)narrowSum / narrowTotal, 0);
        wideWidth = (Int32)NumberUtil.RoundToDecimals((decimal)wideSum / wideTotal, 0);

    }

    /// <summary>
    /// Returns true when the first five widths read "10001". A full 9-width group must also have a
    /// sixth width wider than the wide width. Fewer than 5 or more than 9 widths always give false.
    /// </summary>
    protected bool IsStopPattern(int[] p)
    {
        int len = p.Length;

        int narrowWidth, wideWidth;
        int[] newPattern;
        string s;

        if (len >= 5 && len < 9)
        {
            newPattern = new int[5];
            newPattern[0] = p[0];
            newPattern[1] = p[1];
            newPattern[2] = p[2];
            newPattern[3] = p[3];
            newPattern[4] = p[4];
            ComputeThresholds(newPattern, out narrowWidth, out wideWidth);
            s = decodePattern(newPattern, narrowWidth, wideWidth);

            return s == "10001";
        }
        else if (len == 9)
        {
            newPattern = new int[5];
            newPattern[0] = p[0];
            newPattern[1] = p[1];
            newPattern[2] = p[2];
            newPattern[3] = p[3];
            newPattern[4] = p[4];
            ComputeThresholds(newPattern, out narrowWidth, out wideWidth);
            s = decodePattern(newPattern, narrowWidth, wideWidth);
            if (s == "10001" && p[5] > wideWidth)
            {
                return true;
            }
        }

        return false;
    }


    /// <summary>
    /// Weights the digits 3, 1, 3, ... starting from the rightmost, and returns the digit that
    /// brings the sum to a multiple of 10. For "123": odd = 3 + 1 = 4, even = 2, sum = 14, 14 % 10
    /// = 4, giving check digit 6.
    /// </summary>
    string ComputeMod10Char(string p)
    {
        if (p != null && p.Length > 0)
        {
            int oddSum = 0;
            int evenSum = 0;
            bool isOdd = true;

            int sum = 0;

            int len = p.Length;
            for (int i = len-1; i >= 0; i--)
            {
                if (isOdd)
                {
                    // Subtracting 48 turns a character '0' to '9' into its value 0 to 9.
                    oddSum += ((byte)p[i]) - 48;
                }
                else
                {
                    evenSum += ((byte)p[i]) - 48;
                }
                isOdd = !isOdd;
            }

            sum = oddSum * 3 + evenSum;

            int checkDigit = sum % 10;
            // A remainder of 0 keeps check digit 0 instead of 10.
            if (checkDigit != 0)
            {
                checkDigit = 10 - checkDigit;
            }


            return checkDigit.ToString();
        }
        else
        {
            // An empty or null input gives null, which never equals a digit string in Decode.
            return null;
        }



    }


}
