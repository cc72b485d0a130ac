/*
 * Reads Interleaved 2 of 5 symbols from one scan line of runs. Decode sets the orientation from
 * the pass hints and tries DecodeSymbol at each black run. DecodeSymbol checks the start runs,
 * decodes groups of ten runs that SplitPair divides into two interleaved patterns, looks each
 * pattern up in digitPatterns and confirms a stop through IsStopPattern. Decode then can verify
 * and strip a trailing modulo-10 check digit computed by ComputeMod10Checksum. minimumPairs and
 * the checksum flags are refreshed from the hints on every Decode call and read by DecodeSymbol.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Neodynamic.SDK.BarcodeReader;

internal sealed class Interleaved2of5Decoder : BarcodeDecoderBase {

    /// <summary>
    /// Keys and values both come from StringTable.Get; DecodeSymbol looks up 5-character slices of
    /// its pattern text here.
    /// </summary>
    private Dictionary<string, string> digitPatterns = new Dictionary<string, string>();

    private bool validateChecksum, transmitChecksum;
    private int minimumPairs;


    public Interleaved2of5Decoder() {
        digitPatterns.Add(StringTable.Get(1490747669), StringTable.Get(1490753238));
        digitPatterns.Add(StringTable.Get(1490747649), StringTable.Get(1490753228));
        digitPatterns.Add(StringTable.Get(1490747661), StringTable.Get(1490753314));
        digitPatterns.Add(StringTable.Get(1490747769), StringTable.Get(1490753304));
        digitPatterns.Add(StringTable.Get(1490747749), StringTable.Get(1490753294));
        digitPatterns.Add(StringTable.Get(1490747729), StringTable.Get(1490753380));
        digitPatterns.Add(StringTable.Get(1490747741), StringTable.Get(1490753370));
        digitPatterns.Add(StringTable.Get(1490747721), StringTable.Get(1490753456));
        digitPatterns.Add(StringTable.Get(1490747829), StringTable.Get(1490753446));
        digitPatterns.Add(StringTable.Get(1490747809), StringTable.Get(1490753436));
    }


    internal override string[] Decode(ScanLine scanLine, byte[] passes, BarcodeReaderHints hints, out Symbology symbology) {
        symbology = Symbology.Interleaved2of5;

        // Integer division: a minimum length of 7 gives 3 pairs.
        minimumPairs = hints.Interleaved2of5MinSymbolLength / 2;
        validateChecksum = hints.Interleaved2of5EnableMod10Checksum;
        transmitChecksum = hints.InterleavedTransmitMod10Checksum;

        List<string> results = new List<string>();

        int runCount = 0;
        BarRun run;
        int position = 0;
        string value = null;
        int nextPosition = 0;

        byte pass = 1;
        int passCount = passes.Length;

        // A single pass value fixes the orientation (1 loaded order, 2 inverted); with two values
        // pass 1 runs first and pass 2 follows on the inverted line; with none only pass 1 runs.
        if (passCount == 1) {
            pass = passes[0];
        }

        if (pass == 1 && scanLine.IsInverted()) {
            scanLine.Invert();
        } else if (pass == 2 && !scanLine.IsInverted()) {
            scanLine.Invert();
        }


        do {
            run = scanLine.NextRunAfter(position, out runCount, out position);
            if (run.startPosition == -1 || runCount < 5 * minimumPairs + 4) {
                // Reached when no black run remains or fewer than 5 * minimumPairs + 4 do, for
                // example 19 for 3 pairs. With two passes the first exhaustion inverts the line
                // and restarts at run 0; otherwise the loop ends.
                if (pass == 1 && passCount == 2) {
                    pass++;
                    scanLine.Invert();
                    position = 0;
                } else break;
            } else {

                value = DecodeSymbol(ref scanLine, position, out nextPosition);

                if (value != null && value.Length >= minimumPairs) {

                    // The last digit must equal ComputeMod10Checksum of the digits before it:
                    // "1234" gives 8, so "12348" passes and, unless transmitChecksum is set, is
                    // returned as "1234".
                    if (validateChecksum) {
                        //only add if checksum is ok
                        if (ComputeMod10Checksum(value.Substring(0, value.Length - 1)) == value.Substring(value.Length - 1, 1)) {
                            //it's ok

                            //strip checksum?
                            if (!transmitChecksum) {
                                value = value.Substring(0, value.Length - 1);
                            }

                            results.Add(value);
                            // A hit resumes past the symbol; a failure moves on one run.
                            position = nextPosition;
                        }
                        else {
                            //inc position
                            position++;
                        }

                    }
                    else {
                        results.Add(value);
                        position = nextPosition;
                    }
                }
                else {
                    //inc position
                    position++;
                }

            }


        } while (pass <= 2);    
    
        return results.ToArray();
    }


    /// <summary>
    /// Reads the runs from start as four start runs followed by digit pairs of ten runs each. The
    /// first 14 widths are collected before anything is decoded: the first four must decode to the
    /// start pattern and the other ten to a valid pair, or the read stops. Later groups of ten are
    /// decoded with thresholds from that group alone, and the first group that is not a valid pair
    /// is tested as the stop. Returns null without start and stop, with fewer than minimumPairs *
    /// 10 pattern characters, or with a slice that has no digit.
    /// </summary>
    private string DecodeSymbol(ref ScanLine scanLine, int start, out int end) {

        end = start;
        int count = scanLine.Runs().Count;

        BarRun run;
        int collected = 0;

        List<int> widths = new List<int>();
        int narrow = 0, wide = 0;

        StringBuilder patterns = new StringBuilder();
        string pattern = null, left= null, right = null;

        bool startFound = false, stopFound = false;

        int index = start;
        while (index < count) {

            run = scanLine.Runs()[index];

            // Until the start is confirmed, widths are only gathered: 4 for the start plus 10 for
            // the first pair.
            if (!startFound) {
                if (collected < 14) {
                    widths.Add(run.width);
                    collected++;
                    index++;
                    continue;
                }
                else {

                    // The start is decoded with thresholds from its own four widths, and the first
                    // pair separately from its ten.
                    int[] startWidths = { widths[0], widths[1], widths[2], widths[3] };
                    ComputeThresholds(startWidths, out narrow, out wide);
                    pattern = decodePattern(startWidths, narrow, wide);

                    // The four start runs must decode to the pattern text held in StringTable; any
                    // other result leaves startFound false, so null is returned.
                    if (pattern != StringTable.Get(1490747821)) {
                        break;
                    }

                    startFound = true;
                    widths.RemoveRange(0, 4); collected -= 4;


                    ComputeThresholds(widths.ToArray(), out narrow, out wide);
                    pattern = decodePattern(widths.ToArray(), narrow, wide);


                    // SplitPair puts the characters at even positions into left and those at odd
                    // positions into right, giving each interleaved digit five characters.
                    SplitPair(pattern, out left, out right);
                    if (left.Length > 0 && left.IndexOf('-') == -1 && digitPatterns.ContainsKey(left) &&
                        right.Length > 0 && right.IndexOf('-') == -1 && digitPatterns.ContainsKey(right)) {
                        patterns.Append(left);
                        patterns.Append(right);

                        widths.Clear(); collected = 0;
                    }
                    else break;


                    // index is not advanced: the run at index has not been collected yet and is
                    // added on the next pass through the loop.
                    continue; //process pairs
                }
            }


            if (collected == 10 || (collected == 9 && index == count - 1)) { //have we got 10 digits?

                // At the last run, nine collected widths are completed by that run.
                if (collected == 9 && index == count - 1)  {//end of row
                    widths.Add(run.width);
                }


                ComputeThresholds(widths.ToArray(), out narrow, out wide);
                pattern = decodePattern(widths.ToArray(), narrow, wide);

                SplitPair(pattern, out left, out right);
                if (left.Length > 0 && left.IndexOf('-') == -1 && digitPatterns.ContainsKey(left) &&
                   right.Length > 0 && right.IndexOf('-') == -1 && digitPatterns.ContainsKey(right)) {
                    patterns.Append(left);
                    patterns.Append(right);

                    widths.Clear(); collected = 0;

                    // index stays put here too, because the current run opens the next group.
                    continue;
                }
                else {

                    // A group that is not a valid pair ends the digits and is tested as the start
                    // of the stop pattern.
                    stopFound = IsStopPattern(widths.ToArray());
                    break;

                }
            }


            widths.Add(run.width);
            collected++;
            index++;
        }


        if (startFound && !stopFound) {
            // When the runs end before ten more widths are collected, the leftover widths are
            // tested as the stop.
            stopFound = IsStopPattern(widths.ToArray());
        }

        if (!startFound || !stopFound) {
            return null;
        }


        string allPatterns = patterns.ToString();

        // Each pair contributes ten pattern characters, so this enforces at least minimumPairs
        // pairs.
        if (allPatterns.Length >= minimumPairs * 10) {

            StringBuilder digits = new StringBuilder();
            const int patternLength = 5;

            count = allPatterns.Length;

            for (index = 0; index < count; index += patternLength) {

                if (index + patternLength > count) {
                    break;
                }

                string digitPattern = allPatterns.Substring(index, patternLength);
                // Every 5-character slice must be a key; one unknown slice rejects the read.
                if (digitPatterns.ContainsKey(digitPattern)) {
                    digits.Append(digitPatterns[digitPattern]);
                }
                else {
                    //bad data
                    return null;
                }

            }

            // Four start runs, five runs per digit and three stop runs; for example, 4 digits give
            // start + 4 * 5 + 7 = start + 27.
            end = start + digits.Length * patternLength + 7;
            return digits.ToString();
        }
        else {
            return null;
        }


    }


    /// <summary>
    /// Decodes the first three widths with their own thresholds and compares them with the stop
    /// pattern text from StringTable. With three to nine widths that match is enough; with exactly
    /// ten the fourth width must also exceed the wide threshold. Fewer than three or more than ten
    /// widths return false.
    /// </summary>
    protected bool IsStopPattern(int[] widths) {

        int length = widths.Length;
        if (length >= 3 && length < 10) {
            int[] stopWidths = { widths[0], widths[1], widths[2] };

            ComputeThresholds(stopWidths, out int narrow, out int wide);

            string pattern = decodePattern(stopWidths, narrow, wide);

            return pattern == StringTable.Get(1490747800);
        }
        else if (length == 10) {
            int[] stopWidths = { widths[0], widths[1], widths[2] };

            ComputeThresholds(stopWidths, out int narrow, out int wide);

            string pattern = decodePattern(stopWidths, narrow, wide);

            if (pattern == StringTable.Get(1490747800) && widths[3] > wide) {
                return true;
            }

        }

        return false;
    }


    /// <summary>
    /// Deinterleaves a 10-character pattern: positions 0, 2, 4, 6, 8 form left and 1, 3, 5, 7, 9
    /// form right. Any other length, or null, gives two empty strings, which the callers reject.
    /// </summary>
    private void SplitPair(string pattern, out string left, out string right) {

        if (pattern != null && pattern.Length == 10) {

            StringBuilder odd = new StringBuilder();
            StringBuilder even = new StringBuilder();

            for (int index = 0; index < 10; index++) {

                if (index % 2 == 0) { //odd
                    odd.Append(pattern[index]);
                }
                else {
                    even.Append(pattern[index]);
                }

            }

            left = odd.ToString();
            right = even.ToString();

        }
        else {

            left = String.Empty;
            right = String.Empty;
        }
    }

    /// <summary>
    /// Weights digits from the right, the rightmost and every second one to its left by 3 and the
    /// rest by 1, and returns the digit that brings the total to a multiple of 10. For "1234": 4 +
    /// 2 = 6, 3 + 1 = 4, 6 * 3 + 4 = 22, 22 % 10 = 2, check 8. Null or empty input returns null,
    /// which no digit compares equal to.
    /// </summary>
    private string ComputeMod10Checksum(string digits) {

        if (digits != null && digits.Length > 0) {
            int evenSum = 0, oddSum = 0;
            bool odd = true;
            int index;
            int length = digits.Length;
            for (index = length - 1; index >= 0; index--) {

                if (odd) {
                    // Subtracting 48 turns '0' to '9' into 0 to 9.
                    oddSum += (byte)digits[index] - 48;
                }
                else {
                    evenSum += (byte)digits[index] - 48;
                }

                odd = !odd;
            }

            index = oddSum * 3 + evenSum;
            int checkDigit = index % 10;

            if (checkDigit != 0) {
                checkDigit = 10 - checkDigit;
            }

            return checkDigit.ToString();
        }

        return null;
    }

}
