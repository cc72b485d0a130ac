/*
 * Reads Code 128, or GS1-128 when the constructor flag is set, from one scan line of runs. The
 * constructor derives a lookup key for each code value from its module widths and builds the three
 * code-set tables. Decode picks the orientation from the direction hints and calls tryDecode at
 * each black run. tryDecode turns groups of six widths into code values through ComputeCc and
 * ComputePairModules, locates start and stop, checks the modulo-103 check value with
 * ComputeCheckDigit, and passes the values to decodeFromCodeWords, which follows code-set
 * switches, shifts and FNC4 to build the text.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Neodynamic.SDK.BarcodeReader;

internal sealed class Code128Decoder : BarcodeDecoder
{
    //fields
    int[] CODE_TABLE_C;
    int[] CODE_TABLE_A;
    int[] CODE_TABLE_B;

    string[] CODE_SELECTORS;
    int[] CODE_SELECTORS_VALUES;

    bool enableExtendedMode;
    bool enableGS1Mode;
    int minSymbolLength;

    /// <summary>
    /// enableGS1Mode makes tryDecode require FNC1 right after the start code and lets
    /// decodeFromCodeWords accept FNC1 in first position; it also selects the reported symbology.
    /// </summary>
    internal Code128Decoder(bool enableGS1Mode)
    {
        this.enableGS1Mode = enableGS1Mode;

        // Bar and space widths in modules of the first six elements of each code value; 106 is
        // the stop character.
        string[] widths = {
            "212222", "222122", "222221", "121223", "121322", "131222", "122213", "122312", "132212", "221213",
            "221312", "231212", "112232", "122132", "122231", "113222", "123122", "123221", "223211", "221132",
            "221231", "213212", "223112", "312131", "311222", "321122", "321221", "312212", "322112", "322211",
            "212123", "212321", "232121", "111323", "131123", "131321", "112313", "132113", "132311", "211313",
            "231113", "231311", "112133", "112331", "132131", "113123", "113321", "133121", "313121", "211331",
            "231131", "213113", "213311", "213131", "311123", "311321", "331121", "312113", "312311", "332111",
            "314111", "221411", "431111", "111224", "111422", "121124", "121421", "141122", "141221", "112214",
            "112412", "122114", "122411", "142112", "142211", "241211", "221114", "413111", "241112", "134111",
            "111242", "121142", "121241", "114212", "124112", "124211", "411212", "421112", "421211", "212141",
            "214121", "412121", "111143", "111341", "131141", "114113", "114311", "411113", "411311", "113141",
            "114131", "311141", "411131", "211412", "211214", "211232", "233111" };

        // The selector is the key ComputeCc builds from the four adjacent pair sums, and the
        // selector value is the width of the three bars.
        CODE_SELECTORS = new string[widths.Length];
        CODE_SELECTORS_VALUES = new int[widths.Length];
        for (int v = 0; v < widths.Length; v++)
        {
            int[] w = new int[6];
            for (int i = 0; i < 6; i++)
            {
                w[i] = widths[v][i] - '0';
            }
            // For "212222" the pair sums are 3, 3, 4 and 4, giving key "3344", and the bars total
            // 2 + 2 + 2 = 6 modules.
            CODE_SELECTORS[v] = (w[0] + w[1]).ToString() + (w[1] + w[2]) + (w[2] + w[3]) + (w[3] + w[4]);
            CODE_SELECTORS_VALUES[v] = w[0] + w[2] + w[4];
        }

        // Start 103 reads CODE_TABLE_A, code set A; start 104 reads CODE_TABLE_B, code set B;
        // start 105 reads CODE_TABLE_C, code set C. Special values: 300 FNC1,
        // 301 FNC2, 302 FNC3, 303 FNC4, 304 Shift, 305/306/307 switch to code set A/B/C.
        CODE_TABLE_B = new int[103];
        CODE_TABLE_A = new int[103];
        CODE_TABLE_C = new int[103];
        for (int v = 0; v < 96; v++)
        {
            // Set A maps values 0 to 63 to characters 32 to 95 and 64 to 95 to control characters
            // 0 to 31; set B maps 0 to 95 to characters 32 to 127; set C keeps 0 to 99 as
            // two-digit numbers.
            CODE_TABLE_A[v] = v < 64 ? v + 32 : v - 64;
            CODE_TABLE_B[v] = v + 32;
        }
        for (int v = 0; v < 100; v++)
        {
            CODE_TABLE_C[v] = v;
        }
        int[] setA = { 302, 301, 304, 307, 306, 303, 300 };
        int[] setB = { 302, 301, 304, 307, 303, 305, 300 };
        // Values 96 to 102 of sets A and B, and 100 to 102 of set C, hold the special codes; 102
        // is FNC1 in all three sets, which the GS1 check in tryDecode depends on.
        Array.Copy(setA, 0, CODE_TABLE_A, 96, 7);
        Array.Copy(setB, 0, CODE_TABLE_B, 96, 7);
        CODE_TABLE_C[100] = 306;
        CODE_TABLE_C[101] = 305;
        CODE_TABLE_C[102] = 300;
    }

    internal override string[] Decode(ScanLine scanLine, 
                                    byte[] hintDirections,
                                    BarcodeReaderHints decodingHints,
                                    out Symbology barcodeType)
    {
        // The reported symbology follows the constructor flag, not the hints.
        barcodeType = this.enableGS1Mode ? Symbology.GS1_128 : Symbology.Code128;
        this.minSymbolLength = decodingHints.Code128MinSymbolLength;

        List<string> results = new List<string>();

        int blackRunCount = 0;
        BarRun rowEl;

        int idxInRow = 0;
        string r = null;

        int endOffset = 0;

        // One hint fixes direction 1 (loaded order) or 2 (inverted); two hints try 1, then invert
        // and restart at run 0 for 2; with no hints only direction 1 is tried.
        byte offsetDirection = 1;

        int hintDirectionsLength = hintDirections.Length;

        if (hintDirectionsLength == 1)
        {
            offsetDirection = hintDirections[0];
        }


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
            // Moves idxInRow onto the next black run and counts the black runs from it to the end
            // of the line.
            rowEl = scanLine.NextRunAfter(idxInRow, out blackRunCount, out idxInRow);

            //skip rows without any detectable barcodes
            if (rowEl.startPosition == -1 || blackRunCount < (this.minSymbolLength + 3) * 3)
            {
                // Reached when no black run remains or fewer than (minSymbolLength + 3) * 3 do,
                // three bars per character for the data plus start, check and stop; a minimum of 4
                // needs 21. With two hints the first exhaustion switches to the inverted pass;
                // otherwise decoding ends.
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
                r = tryDecode(ref scanLine, idxInRow, out endOffset);

                // The minimum is compared with the decoded text, so in code set C each code value
                // counts as two characters.
                if (r != null && r.Length >= this.minSymbolLength)
                {
                    results.Add(r);
                    // A hit resumes after the symbol; anything else advances one run so each black
                    // run is tried as a start.
                    idxInRow = endOffset;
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
    /// Splits the runs from offset into back-to-back groups of six widths, turns each into a code
    /// value with ComputeCc and stops at the first group that is not valid. Values before the first
    /// start code (103 to 105) are skipped, a stop (106) must follow, and the value just before the
    /// stop must equal the modulo-103 check of the values from the start on. Returns null on any
    /// failure.
    /// </summary>
    string tryDecode(ref ScanLine row, int offset, out int end)
    {
        
        end = offset;

        int totalRowElements = row.Runs().Count;
        
        BarRun el;

        int patternState = 0; 

        List<int> rowWidths = new List<int>();

        int cc = -1;

        List<int> codeWords = new List<int>();

        bool startFound = false;
        bool stopFound = false;

        for (int i = offset; i < totalRowElements; i++)
        {
            // At patternState 6 the current run already belongs to the next group: the six
            // collected widths are decoded, then this run is added below as the first width of the
            // next group, since the characters follow each other without a separating gap.
            el = row.Runs()[i];

            //6th element of the pattern or the last element of the pattern is tested
            if (patternState == 6 || (patternState == 5 && i == totalRowElements - 1))
            {
                //if this is the last element of the row, we add its width even if we did not ended the sequence
                if (patternState == 5 && i == totalRowElements - 1)
                {
                    rowWidths.Add(el.width);
                }
                
                //get the Cc (Character value) that is encoded in this pattern
                cc = ComputeCc(rowWidths.ToArray());
                if (cc < 0)
                {
                    // The first group that fails ends collection; the values already found are
                    // still validated below.
                    break;
                }
                codeWords.Add(cc);
                
                //set the start characters found
                if (startFound == false)
                {
                    if (cc == 103 || cc == 104 || cc == 105)
                    {
                        startFound = true;
                    }
                }
                
                //set the stop character found
                if (stopFound == false)
                {
                    if (cc == 106)
                    {
                        stopFound = true;
                    }
                }


                rowWidths.Clear();
                patternState = 0;
            }

            rowWidths.Add(el.width);
            patternState += 1;

        }

        int codeLen = codeWords.Count;

        bool failed = codeWords.IndexOf(-1) >= 0;
        if (failed == false)
        {
            
            if (startFound)
            {
                // At least four values in total are needed, enough for a start, one data value, a
                // check value and the stop.
                if (stopFound && codeLen > 3)
                {
                    List<int> arrTemp = new List<int>();
                    startFound = false;
                    stopFound = false;
                    // Each code value spans six runs; the end offset below relies on it.
                    int validatedCodeWeight = 6;
                    for (int i = 0; i < codeLen; i++)
                    {
                        cc = codeWords[i];
                        if (startFound == false)
                        {
                            if (cc == 103 || cc == 104 || cc == 105)
                            {
                                arrTemp.Add(cc);
                                startFound = true;
                                // In GS1 mode the value right after the start must be 102, FNC1 in
                                // every code set; a missing or different value rejects the read.
                                if (enableGS1Mode)
                                {
                                    if (i + 1 < codeLen)
                                    {
                                        if (codeWords[i + 1] != 102)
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
                        }
                        else
                        {
                            if (cc == 106)
                            {

                                // arrTemp holds the start, the data and, last, the check value,
                                // which ComputeCheckDigit leaves out. Example: start B (104) and
                                // 'A' (33) give 104 + 1 * 33 = 137, 137 % 103 = 34, so [104, 33,
                                // 34] passes.
                                int checkDigit = ComputeCheckDigit(arrTemp.ToArray(), false);
                                if (checkDigit != arrTemp[arrTemp.Count - 1])
                                {
                                    break;
                                }

                                // end counts six runs for each start, data and check value plus
                                // one: for [104, 33, 34] that is offset + 19.
                                end = offset + arrTemp.Count * validatedCodeWeight + 1;
                                return decodeFromCodeWords(arrTemp.ToArray(), false);

                            }
                            arrTemp.Add(cc);
                        }
                    }
                }
            }
        }

        return null;

    }

    /// <summary>
    /// Turns six run widths into a code value. The total width is taken as 11 modules, each
    /// adjacent pair sum is rounded to 2 to 7 modules by ComputePairModules, the four results form
    /// the key looked up in CODE_SELECTORS, and the three bar widths must lie within 1.75 modules
    /// of that value's expected bar total. Returns -1 for any other group size, an out-of-range
    /// pair, an unknown key or a failed bar check.
    /// </summary>
    int ComputeCc(int[] p)
    {
        int len = p.Length;

        if (len != 6)
        {
            return -1;    
        }

        int p0 = p[0];
        int p2 = p[2];
        int p4 = p[4];
        int sum1 = p[0] + p[1];
        int sum2 = p[1] + p[2];
        int sum3 = p[2] + p[3];
        int sum4 = p[3] + p[4];
        // sumall is the sum of all six widths, written through the pair sums.
        int sumall = p0 + sum2 + sum4 + p[5];

        sum1 = ComputePairModules(sum1, sumall);
        if (sum1 == -1)
        {
            return -1;
        }
        sum2 = ComputePairModules(sum2, sumall);
        if (sum2 == -1)
        {
            return -1;
        }
        sum3 = ComputePairModules(sum3, sumall);
        if (sum3 == -1)
        {
            return -1;
        }
        sum4 = ComputePairModules(sum4, sumall);
        if (sum4 == -1)
        {
            return -1;
        }

        string keyCc = sum1.ToString() + sum2.ToString();
        keyCc += sum3.ToString() + sum4.ToString();

        // Array.IndexOf gives the first code value with this key, and that index is the code value
        // itself.
        int cc = Array.IndexOf(CODE_SELECTORS, keyCc);

        if (cc == -1)
        {
            return -1;
        }
        else
        {

            // Example: widths 4, 2, 4, 4, 4, 4 total 22 pixels, 2 per module; pair sums 6, 6, 8, 8
            // round to 3, 3, 4, 4, key "3344", value 0 with 6 bar modules. The bars measure 12,
            // inside the open range from 4.25 * 2 = 8.5 to 7.75 * 2 = 15.5, so 0 is returned.
            int codeScale = CODE_SELECTORS_VALUES[cc];
            //so this is yet another test to see if we detected a valid character (ideal width)
            if (p0 + p2 + p4 > ((codeScale - 1.75) * sumall) / 11.0 && 
                p0 + p2 + p4 < ((codeScale + 1.75) * sumall) / 11.0)
            {
                return cc;
            }

            return -1;
        }
    }

    /// <summary>
    /// Converts a pixel width to a whole module count with sumw / 11 as one module: the result is k
    /// when the width lies in [k - 0.5, k + 0.5) modules for k from 2 to 7. Widths below 1.5 or
    /// from 7.5 modules on give -1. With sumw 22 a sum of 6 is 3 modules.
    /// </summary>
    int ComputePairModules(int sum, double sumw)
    {

        if (sum >= (1.5 * sumw) / 11.0)
        {
            if (sum < (2.5 * sumw) / 11.0)
            {
                return 2;
            }
        }

        if (sum >= (2.5 * sumw) / 11.0) 
        {
            if (sum < (3.5 * sumw) / 11.0) 
            {
                return 3;
            }
        }

        if (sum >= (3.5 * sumw) / 11.0) 
        {
            if (sum < (4.5 * sumw) / 11.0) 
            {
                return 4;
            }
        }

        if (sum >= (4.5 * sumw) / 11.0) 
        {
            if (sum < (5.5 * sumw) / 11.0) 
            {
                return 5;
            }
        }

        if (sum >= (5.5 * sumw) / 11.0) 
        {
            if (sum < (6.5 * sumw) / 11.0) 
            {
                return 6;
            }
        }

        if (sum >= (6.5 * sumw) / 11.0) 
        {
            if (sum < (7.5 * sumw) / 11.0) 
            {
                return 7;
            }

        }
        return -1;
    }

    /// <summary>
    /// Weighted modulo-103 sum: the first value has weight 1, then each later value is multiplied
    /// by its position. With includeChecksum false the last entry, the check value, is left out; p
    /// needs at least one entry.
    /// </summary>
    int ComputeCheckDigit(int[] p, bool includeChecksum)
    {
        int len = p.Length;
        
        if (includeChecksum == false)
        {
            len--;
        }

        int checksum = p[0];
        for (int i = 1; i < len; i++)
        {
            checksum += i * p[i];
        }

        return (checksum % 103);      
    }

    /// <summary>
    /// Converts code values to text. p[0] is the start code and ccOriginal keeps the current code
    /// set as 103, 104 or 105; each later value is mapped through that set's table, and the special
    /// results switch sets, shift one character, toggle extended mode through lookAhead or emit
    /// FNC1 output. With isCheckDigitIncluded false the last entry is taken as the check value and
    /// skipped. A negative value returns null; values above 102 produce no text.
    /// </summary>
    string decodeFromCodeWords(int[] p, bool isCheckDigitIncluded)
    {
        int len = p.Length;

        if (isCheckDigitIncluded == false)
        {
            len--;
        }

        // lookAhead 0 is normal output, 1 adds 128 to the next character only, 2 adds 128 until
        // switched off.
        int lookAhead = 0;

        StringBuilder s = new StringBuilder();

        int ccOriginal = p[0];
        int cc = ccOriginal;
        int current = 1;
        int temp;

        for (; current < len; current++)
        {
            cc = p[current];
            if (cc < 0)
            {
                return null;
            }
            else if (cc <= 102)
            {
                // Code word 103 selects table A, 104 selects table B, and any other start selects
                // table C.
                if (ccOriginal == 103)
                {
                    cc = CODE_TABLE_A[cc];
                }
                else if (ccOriginal == 104)
                {
                    cc = CODE_TABLE_B[cc];
                }
                else
                {
                    cc = CODE_TABLE_C[cc];
                }


                // FNC1 as the first data value marks GS1 data: it is refused outside GS1 mode and
                // emits nothing unless enableExtendedMode is set, which adds a comma.
                if (current == 1 && cc == 300)
                {
                    if (!enableGS1Mode)
                    {
                        return null;
                    }
                    if (enableExtendedMode)
                    {
                        s.Append(',');
                    }                                                
                }
                else if (cc == 300)
                {
                    // Any later FNC1 becomes the ASCII group separator, character 29.
                    s.Append((char)29);
                }
                else if (cc == 305)
                {
                    // Code-set switches change how all following values are read and emit nothing.
                    ccOriginal = 103;
                }
                else if (cc == 306)
                {
                    ccOriginal = 104;
                }
                else if (cc == 307)
                {
                    ccOriginal = 105;
                }
                else if (cc == 304)
                {
                    // Shift reads only the next value from the other of sets A and B. If it maps
                    // outside that character range, current is stepped back so the value is
                    // decoded again in the current set. Shift in set C or as the last data value
                    // emits nothing.
                    if (ccOriginal == 103)
                    {
                        
                        if((current + 1) < len)
                        {
                            current++;
                            cc = CODE_TABLE_B[p[current]];                                
                        
                            if (cc >= 32 && cc <= 127)
                            {
                                if (lookAhead > 0)
                                {
                                    s.Append((char)(128 + cc));
                                    if (lookAhead == 1)
                                    {
                                        lookAhead = 0;
                                    }
                                }
                                else
                                {
                                    s.Append((char)cc);
                                }
                            }
                            else
                            {
                                current--;
                            }
                        }


                    }
                    else if (ccOriginal == 104)
                    {
                        if ((current + 1) < len)
                        {
                            current++;
                            cc = CODE_TABLE_A[p[current]];

                            if (cc >= 0 && cc <= 95)
                            {
                                if (lookAhead > 0)
                                {
                                    s.Append((char)(128 + cc));
                                    if (lookAhead == 1)
                                    {
                                        lookAhead = 0;
                                    }
                                }
                                else
                                {
                                    s.Append((char)cc);
                                }
                            }
                            else
                            {
                                current--;
                            }
                        }
                    }
                }
                else if (cc == 303)
                {
                    // FNC4 as the last data value has no effect.
                    if ((current + 1) < len)
                    {
                        temp = p[(current + 1)];
                        // The value 303 followed by another FNC4 code word (101 in code set A, 100
                        // in code set B) switches the extended mode (adding 128) on or off; a
                        // single 303 applies it to the next character only.
                        if (temp == 101 && ccOriginal == 103 || temp == 100 && ccOriginal == 104)
                        {
                            if (lookAhead == 2)
                            {
                                lookAhead = 0;
                            }
                            else
                            {
                                lookAhead = 2;
                            }
                            // The second FNC4 of the pair is consumed here.
                            current += 1;
                        }
                        else
                        {
                            lookAhead = 1;
                        }
                    }
                }
                else if (cc <= 127)
                {
                    if (ccOriginal == 105)
                    {
                        // Set C writes each value as two digits, so 5 becomes "05".
                        s.Append(cc.ToString().PadLeft(2, '0'));
                    }
                    else
                    {
                        if (lookAhead > 0)
                        {
                            // Extended mode moves the character into the 128 to 255 range; a
                            // single FNC4 (lookAhead 1) is cleared after one character.
                            s.Append((char)(128 + cc));
                            if (lookAhead == 1)
                            {
                                lookAhead = 0;
                            }
                        }
                        else
                        {
                            s.Append((char)cc);
                        }
                    }                        
                }
            }
        }
        
        return s.ToString();
    }



}
