/*
 * Reads Codabar symbols from one scan line of bar and space runs. Decode sets the orientation from
 * the direction hints and tries tryDecode at each black run. tryDecode turns groups of seven
 * widths into 7-character patterns and matches them against characterEncodings, returning the
 * whole symbol with its start and stop characters. Decode can then verify and strip a modulo-16
 * check character through ComputeMod16Char, and can strip the start and stop characters. The
 * hint-derived fields are overwritten on every Decode call and read later in that same call.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Neodynamic.SDK.BarcodeReader;

/// <summary>
/// Decodes Codabar (NW-7) barcodes.
/// </summary>
internal sealed class CodabarDecoder : BarcodeDecoderBase
{
    //fields
    bool enableModuli16;
    bool transmitMod16Char;
    int minSymbolLength;
    bool transmitStartStopChar;
            
    //Dictionary to encode characters
    Dictionary<string, string> characterEncodings = new Dictionary<string, string>();

    /// <summary>
    /// Keys are seven-character strings of 0 and 1, and tryDecode looks up 7-character slices of
    /// its decoded pattern text here; the values A to D are the ones accepted as start and stop
    /// characters.
    /// </summary>
    public CodabarDecoder()
    {
        //char: 0
        characterEncodings.Add("0000011", "0");
        //char: 1
        characterEncodings.Add("0000110", "1");
        //char: 2
        characterEncodings.Add("0001001", "2");
        //char: 3
        characterEncodings.Add("1100000", "3");
        //char: 4
        characterEncodings.Add("0010010", "4");
        //char: 5
        characterEncodings.Add("1000010", "5");
        //char: 6
        characterEncodings.Add("0100001", "6");
        //char: 7
        characterEncodings.Add("0100100", "7");
        //char: 8
        characterEncodings.Add("0110000", "8");
        //char: 9
        characterEncodings.Add("1001000", "9");

        //char: -
        characterEncodings.Add("0001100", "-");
        //char: $
        characterEncodings.Add("0011000", "$");
        //char: :
        characterEncodings.Add("1000101", ":");
        //char: /
        characterEncodings.Add("1010001", "/");
        //char: .
        characterEncodings.Add("1010100", ".");
        //char: +
        characterEncodings.Add("0010101", "+");

        //char: A
        characterEncodings.Add("0011010", "A");
        //char: B
        characterEncodings.Add("0101001", "B");
        //char: C
        characterEncodings.Add("0001011", "C");
        //char: D
        characterEncodings.Add("0001110", "D");

    }

    internal override string[] Decode(ScanLine scanLine, 
                                    byte[] hintDirections, 
                                    BarcodeReaderHints decodingHints, 
                                    out Symbology barcodeType)
    {
        barcodeType = Symbology.Codabar;

        // The hint values are copied into fields on every call, so each decode uses the hints it
        // was given.
        this.minSymbolLength = decodingHints.CodabarMinSymbolLength;
        this.enableModuli16 = decodingHints.CodabarEnableMod16Checksum;
        this.transmitMod16Char = decodingHints.CodabarTransmitMod16Checksum;
        this.transmitStartStopChar = decodingHints.CodabarTransmitStartStopChars;

        List<string> results = new List<string>();

        int blackRunCount = 0;
        BarRun rowEl;

        int idxInRow = 0;
        string r = null;

        int endOffset = 0;

        // Direction 1 reads the runs in loaded order and 2 reads them inverted. With one hint only
        // that direction is used; with two the loop starts at 1 and switches to 2 when the first
        // pass runs out; with none only direction 1 is tried.
        byte offsetDirection = 1;

        int hintDirectionsLength = hintDirections.Length;

        if (hintDirectionsLength == 1)
        {
            offsetDirection = hintDirections[0];
        }


        // Brings the scan line into the chosen orientation, because IsInverted may already be true
        // when Decode is entered.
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
            // idxInRow is moved onto the first black run at or after it, and blackRunCount
            // receives the number of black runs from there to the end of the line.
            rowEl = scanLine.NextRunAfter(idxInRow, out blackRunCount, out idxInRow);

            //skip rows without any detectable barcodes
            if (rowEl.startPosition == -1 || blackRunCount < (this.minSymbolLength * 4) + 8)
            {
                // Reached when no black run is left or too few remain: minSymbolLength data
                // characters plus start and stop, four bars each, need 4 * minSymbolLength + 8
                // black runs, for example 20 for a minimum of 3. With two hints the first
                // exhaustion flips the line and restarts at run 0; otherwise the loop ends.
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
                // endOffset receives the run index just past the decoded symbol.
                r = tryDecode(ref scanLine, idxInRow, out endOffset);

                // The length check asks for the minimum data length plus the start and stop
                // characters.
                if (r != null && r.Length >= this.minSymbolLength + 2)
                {
                    // The check character sits just before the stop character and is recomputed
                    // over every other character, start and stop included: for "A12:B" the sum
                    // over "A12B" is 16 + 1 + 2 + 17 = 36, 36 % 16 = 4, 16 - 4 = 12, giving ':',
                    // so the symbol is accepted.
                    if (this.enableModuli16)
                    {
                        //test for check character (Modulo 16)
                        if (ComputeMod16Char(r.Substring(0, r.Length - 2) + r[r.Length - 1]) == r.Substring(r.Length - 2, 1))
                        {
                            if (this.transmitMod16Char == false)
                            {
                                // Drops the check character but keeps the stop character: "A12:B"
                                // becomes "A12B".
                                r = r.Substring(0, r.Length - 2) + r[r.Length - 1];
                            }
                            if (this.transmitStartStopChar == false)
                            {
                                // Removes the first and last characters, the start and stop, so
                                // "A12B" becomes "12".
                                r = r.Substring(1, r.Length - 2);
                            }
                            results.Add(r);
                            // A match resumes scanning past the symbol; a failed check moves on by
                            // one run.
                            idxInRow = endOffset;
                        }
                        else
                        {
                            idxInRow++;
                        }
                    }
                    else
                    {
                        if (this.transmitStartStopChar == false)
                        {
                            r = r.Substring(1, r.Length - 2);
                        }
                        results.Add(r);
                        idxInRow = endOffset;

                    }
                }
                else
                {
                    // A failed or too short read advances one run, so every later black run is
                    // still tried as a start.
                    idxInRow++;
                }

            }
        } while (offsetDirection <= 2);


        return results.ToArray();
    }

    /// <summary>
    /// Collects seven run widths per character and decodes them with ComputeThresholds and
    /// decodePattern computed from that group alone, treating the following run as the gap before
    /// the next character. Collection stops at the first pattern that is empty or contains '-', or
    /// at a gap narrower than half the narrow width or wider than 1.5 times the wide width; the
    /// character before such a gap has already been kept.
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

        for (int i = offset; i < totalRowElements; i++)
        {
            el = row.Runs()[i];

            // patternState counts the widths collected for the current character; at 7 the current
            // run is the gap, which is checked but not added. At the last run of the line with six
            // widths collected, that run supplies the seventh width.
            if (patternState == 7 || (patternState == 6 && i == totalRowElements - 1))
            {
                //if this is the last element of the row, we add its width even if we did not ended the sequence
                if (patternState == 6 && i == totalRowElements - 1)
                {
                    rowWidths.Add(el.width);
                }

                ComputeThresholds(rowWidths.ToArray(), out narrowWidth, out wideWidth);
                decodedChar = decodePattern(rowWidths.ToArray(), narrowWidth, wideWidth);
                if (decodedChar.Length > 0 && decodedChar.IndexOf('-') == -1)
                {
                    result.Append(decodedChar);

                    if (patternState == 7)
                    {
                        //validate we do have a tight gap (x) after the pattern
                        if (el.width < narrowWidth * 0.5 || el.width > wideWidth * 1.5)
                        {
                            break;
                        }
                    }
                    // Resetting here makes the run after the gap the first width of the next
                    // character.
                    rowWidths.Clear();
                    patternState = 0;
                }
                else
                {
                    break;
                }
            }
            else
            {
                rowWidths.Add(el.width);
                patternState += 1;
            }

        }

        //ok, we found a pattern encoded.  Lets validate it
        string s = result.ToString();

        // The decoded text is read in 7-character slices, and the first slice must map to A, B, C
        // or D.
        if (s.Length >= 7)
        {
            string sTmp = s.Substring(0, 7);
            //validate 1st character is a start/stop character
            if (characterEncodings.ContainsKey(sTmp))
            {
                if ("ABCD".IndexOf(characterEncodings[sTmp]) >= 0)
                {
                    StringBuilder r1 = new StringBuilder();
                    r1.Append(characterEncodings[sTmp]);

                    int step = 7;
                    int len = s.Length;
                    for (int i = step; i < len; i+=step)
                    {
                        if (i + step > len)
                        {
                            //the remaining is just an character gap
                            break;
                        }
                        
                        sTmp = s.Substring(i, step);
                        if (characterEncodings.ContainsKey(sTmp))
                        {
                            //validate last character is a start/stop character
                            if ("ABCD".IndexOf(characterEncodings[sTmp]) >= 0)
                            {
                                //check if all characters are generated or we read some garbage...
                                if (r1.Length > 1)
                                {
                                    // At least one data character must lie between start and stop.
                                    // end counts seven runs per character plus one gap between
                                    // neighbours: five characters give offset + 35 + 4 = offset +
                                    // 39, the run after the stop character.
                                    r1.Append(characterEncodings[sTmp]);
                                    end = offset + (r1.Length * step) + r1.Length - 1;
                                    return r1.ToString();
                                }
                                else //wrong, we should have conted at least the start and stop chars!
                                {
                                    break;
                                }
                            }
                            else
                            {
                                // Data characters, including any check character, are appended in
                                // order until a start or stop character closes the symbol.
                                r1.Append(characterEncodings[sTmp]);
                            }
                        }
                        else //bad read
                        {
                            // An unknown slice rejects the whole attempt instead of ending the
                            // symbol early.
                            return null;
                        }
                    }
                }
            }
        }

        // Also reached when there is no start character, when a start/stop character follows the
        // start directly, or when the slices run out before a stop character.
        return null;
    }

    /// <summary>
    /// Sums each character's index in "0123456789-$:/.+ABCD" (digits 0 to 9, '-' 10 up to '+' 15, A
    /// to D 16 to 19) and returns the character from the first sixteen whose value brings the sum
    /// to a multiple of 16. Returns null for null or empty input or for any character outside that
    /// set.
    /// </summary>
    string ComputeMod16Char(string p)
    {
        if (p != null && p.Length > 0)
        {
            string c16 = "0123456789-$:/.+";
            int sum = 0;

            int j;
            for (int i = 0; i < p.Length; i++)
            {
                j = "0123456789-$:/.+ABCD".IndexOf(p[i]);
                if (j == -1)
                {
                    return null;
                }
                else
                {
                    sum += j;
                }
            }

            // A sum already divisible by 16 gives check value 0, otherwise 16 minus the remainder,
            // so checksum stays within 0 to 15.
            int checksum = sum % 16;
            if (checksum != 0)
                checksum = 16 - checksum;

            try
            {
                return c16[checksum].ToString();
            }
            catch 
            {
                return null;
            }
        }
        else
        {
            return null;
        }



    }


}
