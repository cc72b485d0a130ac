/// <summary>
/// Decodes EAN-8 barcodes from the runs of a scan line. Decode walks the line run by run and tries
/// ReadSymbol at each candidate start. It keeps eight-digit results whose last digit matches
/// ComputeCheckDigit over the first seven. ReadSymbol checks the start, middle and end guards and
/// reads each digit through ReadDigitPattern. ReadDigitPattern hands four run widths to
/// ClassifyPattern, which turns them into module counts, and patternDigits maps each count string
/// to a digit.
/// </summary>
sealed class Ean8Reader : BarcodeDecoder {
    /// <summary>
    /// When true, symbols that pass the check digit are read but never added to the results, and
    /// the scan advances only one run past their start.
    /// </summary>
    System.Boolean discardResults;

    /// <summary>
    /// Filled once in the constructor with ten pattern strings, one per digit; ReadSymbol rejects a
    /// symbol as soon as a digit pattern has no entry here.
    /// </summary>
    System.Collections.Generic.Dictionary<System.String, System.Char> patternDigits = new System.Collections.Generic.Dictionary<System.String, System.Char>();

    System.Boolean transmitChecksum = true;

    public Ean8Reader(System.Boolean discardResults) {
        this.discardResults = discardResults;
        patternDigits.Add(StringTable.Get(1490748234), '0');
        patternDigits.Add(StringTable.Get(1490748341), '1');
        patternDigits.Add(StringTable.Get(1490748320), '2');
        patternDigits.Add(StringTable.Get(1490748331), '3');
        patternDigits.Add(StringTable.Get(1490748310), '4');
        patternDigits.Add(StringTable.Get(1490748289), '5');
        patternDigits.Add(StringTable.Get(1490748300), '6');
        patternDigits.Add(StringTable.Get(1490748407), '7');
        patternDigits.Add(StringTable.Get(1490748386), '8');
        patternDigits.Add(StringTable.Get(1490748397), '9');
    }
    internal override System.String[] Decode(ScanLine scanLine, System.Byte[] directions, Neodynamic.SDK.BarcodeReader.BarcodeReaderHints hints, out Neodynamic.SDK.BarcodeReader.Symbology symbology) {
        symbology = Neodynamic.SDK.BarcodeReader.Symbology.Ean8;
        // Overwritten from the hints on every call, so whether the trailing check digit is kept is
        // decided per call.
        transmitChecksum = hints.EanUpcTransmitChecksum;
        System.Collections.Generic.List<System.String> results = new System.Collections.Generic.List<System.String>();
        System.Int32 blackRunCount = 0;
        BarRun run;
        System.Int32 position = 0;
        System.String text = null;
        System.Int32 endPosition = 0;
        System.Byte direction = 1;
        System.Int32 directionCount = directions.Length;
        // With exactly one direction the scan is fixed to it; with two, direction starts at 1 and
        // the loop moves on to 2 after the first pass.
        if (directionCount == 1) {
            direction = directions[0];
        }
        // Direction 1 scans the line uninverted and direction 2 inverted, so the line is flipped
        // only when its current state disagrees with the chosen direction.
        if (direction == 1 && scanLine.IsInverted()) {
            scanLine.Invert();
        } else if (direction == 2 && !scanLine.IsInverted()) {
            scanLine.Invert();
        }
        do {
            run = scanLine.NextRunAfter(position, out blackRunCount, out position);
            // No further run, or fewer than 21 counted black runs, ends the pass; when both
            // directions were requested, the first pass instead inverts the line and restarts from
            // position 0 in direction 2.
            if (run.startPosition == -1 || blackRunCount < 21) {
                if (direction != 1 || directionCount != 2) {
                    break;
                }
                direction++;
                scanLine.Invert();
                position = 0;
            } else {
                text = ReadSymbol(ref scanLine, position, out endPosition);
                // Accepted only with eight digits and a matching check digit; for example 1234567
                // yields check digit 0, so 12345670 passes.
                if (text != null && text.Length == 8 && ComputeCheckDigit(text.Substring(0, 7)) == text[7]) {
                    if (!transmitChecksum) {
                        text = text.Substring(0, 7);
                    }
                    if (!discardResults) {
                        results.Add(text);
                        // Resumes just past the end guard so the runs of a decoded symbol are not
                        // read again.
                        position = endPosition;
                        continue;
                    }
                }
                // Any failure, and any discarded result, moves the start forward by one run and
                // tries again.
                position++;
            }
        } while (direction <= 2);
        return results.ToArray();
    }

    /// <summary>
    /// Reads 43 consecutive runs from start: 3 for the start guard, 4 for each of four digits, 5
    /// for the middle guard, four more digits, then 3 for the end guard. It returns null at the
    /// first guard or digit that does not match, leaving end at start; on success end is the run
    /// index just after the end guard.
    /// </summary>
    System.String ReadSymbol(ref ScanLine scanLine, System.Int32 start, out System.Int32 end) {
        end = start;
        System.Int32 runCount = scanLine.Runs().Count;
        // Ensures all 43 runs exist, which keeps every index used below, including those in
        // ReadDigitPattern, in range.
        if (start + 43 > runCount) {
            return null;
        }
        System.Collections.Generic.List<System.Int32> widths = new System.Collections.Generic.List<System.Int32>();
        System.String pattern = null;
        System.Text.StringBuilder digits = new System.Text.StringBuilder();
        System.Int32 index = start;
        widths.Add(scanLine.Runs()[index].width);
        index++;
        widths.Add(scanLine.Runs()[index].width);
        index++;
        widths.Add(scanLine.Runs()[index].width);
        index++;
        pattern = ClassifyPattern(widths.ToArray());
        if (pattern != StringTable.Get(1490747624)) {
            return null;
        }
        widths.Clear();
        // Each digit spans four runs, so index advances by 4 per digit.
        for (System.Int32 i = 1; i <= 4; i++) {
            pattern = ReadDigitPattern(ref scanLine, index);
            index += 4;
            if (patternDigits.ContainsKey(pattern)) {
                digits.Append(patternDigits[pattern]);
            } else {
                return null;
            }
            widths.Clear();
        }
        widths.Add(scanLine.Runs()[index].width);
        index++;
        widths.Add(scanLine.Runs()[index].width);
        index++;
        widths.Add(scanLine.Runs()[index].width);
        index++;
        widths.Add(scanLine.Runs()[index].width);
        index++;
        widths.Add(scanLine.Runs()[index].width);
        index++;
        pattern = ClassifyPattern(widths.ToArray());
        if (pattern != StringTable.Get(1490747602)) {
            return null;
        }
        widths.Clear();
        for (System.Int32 i = 1; i <= 4; i++) {
            pattern = ReadDigitPattern(ref scanLine, index);
            index += 4;
            if (patternDigits.ContainsKey(pattern)) {
                digits.Append(patternDigits[pattern]);
            } else {
                return null;
            }
            widths.Clear();
        }
        widths.Add(scanLine.Runs()[index].width);
        index++;
        widths.Add(scanLine.Runs()[index].width);
        index++;
        widths.Add(scanLine.Runs()[index].width);
        index++;
        pattern = ClassifyPattern(widths.ToArray());
        if (pattern != StringTable.Get(1490747624)) {
            return null;
        }
        widths.Clear();
        end = index;
        return digits.ToString();
    }

    /// <summary>
    /// Converts run widths into a string of module counts, one digit per run. The module width is 1
    /// when the widths already sum to the ideal size (3 or 5 for a guard, 7 for a four-run digit),
    /// the total divided by the run count for a guard, and the total divided by 7 otherwise. A
    /// guard returns a fixed guard string only when its rounded total is within the limit;
    /// otherwise the raw count string comes back and fails the caller's comparison.
    /// </summary>
    System.String ClassifyPattern(System.Int32[] widths) {
        System.Int32 total = 0;
        System.Int32 count = widths.Length;
        System.Boolean isGuard = count == 3 || count == 5;
        System.Int32 i;
        for (i = 0; i < count; i++) {
            total += widths[i];
        }
        System.Decimal moduleWidth = new System.Decimal(0);
        if (total == 3 && count == 3 || (total == 5 && count == 5 || total == 7 && count == 4)) {
            moduleWidth = new System.Decimal(1);
        } else if (isGuard) {
            moduleWidth = (System.Decimal)total / count;
        } else {
            moduleWidth = (System.Decimal)total / new System.Decimal(7);
        }
        System.Text.StringBuilder modules = new System.Text.StringBuilder();
        System.Int32 moduleCount = 0;
        for (System.Int32 j = 0; j < count; j++) {
            moduleCount = (System.Int32)NumberUtil.RoundToDecimals((System.Decimal)widths[j] / moduleWidth, 0);
            // A run that rounds to 0 modules is counted as 1, so every run still contributes one
            // digit to the string.
            if (moduleCount == 0) {
                moduleCount = 1;
            }
            modules.Append(moduleCount);
        }
        total = 0;
        count = modules.Length;
        for (System.Int32 j = 0; j < count; j++) {
            total += modules[j] - '0';
        }
        if (isGuard) {
            if (widths.Length == 3 && total <= 6) {
                return StringTable.Get(1490747624);
            }
            if (widths.Length == 5 && total <= 10) {
                return StringTable.Get(1490747602);
            }
        } else if (widths.Length == 4 && total == 8) {
            System.Int32 indexOfTwo = TextSearch.IndexOfChar(modules, '2');
            System.Int32 indexOfThree = TextSearch.IndexOfChar(modules, '3');
            System.Int32 indexOfFour = TextSearch.IndexOfChar(modules, '4');
            if (indexOfTwo > -1 && indexOfFour > -1) {
                System.Decimal errorTwo = (System.Decimal)widths[indexOfTwo] / moduleWidth - new System.Decimal(2);
                System.Decimal errorFour = (System.Decimal)widths[indexOfFour] / moduleWidth - new System.Decimal(4);
                if (errorTwo < new System.Decimal(0)) {
                    errorTwo *= new System.Decimal(-1);
                }
                if (errorFour < new System.Decimal(0)) {
                    errorFour *= new System.Decimal(-1);
                }
                if (errorFour > errorTwo) {
                    modules[indexOfFour] = '3';
                } else {
                    modules[indexOfTwo] = '1';
                }
            } else if (indexOfTwo > -1 && indexOfThree > -1) {
                System.Decimal errorTwo = (System.Decimal)widths[indexOfTwo] / moduleWidth - new System.Decimal(2);
                System.Decimal errorThree = (System.Decimal)widths[indexOfThree] / moduleWidth - new System.Decimal(3);
                if (errorTwo < new System.Decimal(0)) {
                    errorTwo *= new System.Decimal(-1);
                }
                if (errorThree < new System.Decimal(0)) {
                    errorThree *= new System.Decimal(-1);
                }
                if (errorThree > errorTwo) {
                    modules[indexOfThree] = '2';
                } else {
                    modules[indexOfTwo] = '1';
                }
            }
        }
        return modules.ToString();
    }

    System.String ReadDigitPattern(ref ScanLine scanLine, System.Int32 start) {
        System.Int32[] widths = new System.Int32[4];
        for (System.Int32 i = 0; i < 4; i++) {
            widths[i] = scanLine.Runs()[start + i].width;
        }
        return ClassifyPattern(widths);
    }

    /// <summary>
    /// Scans from the rightmost digit, weighting digits alternately by 3 and 1 (starting with 3),
    /// and returns the amount that lifts the sum to a multiple of 10. For 1234567 the weighted-3
    /// digits sum to 16 and the others to 12, so the total is 60 and the check digit is 0.
    /// </summary>
    System.Char ComputeCheckDigit(System.String digits) {
        System.Int32 evenSum = 0;
        System.Int32 oddSum = 0;
        System.Boolean isOdd = true;
        System.Int32 i;
        for (i = digits.Length - 1; i >= 0; i--) {
            if (isOdd) {
                oddSum += digits[i] - '0';
            } else {
                evenSum += digits[i] - '0';
            }
            isOdd = !isOdd;
        }
        System.Int32 sum = oddSum * 3 + evenSum;
        System.Int32 checkDigit = sum % 10;
        // A sum already divisible by 10 yields 0 rather than 10, keeping the result a single
        // digit.
        if (checkDigit != 0) {
            checkDigit = 10 - checkDigit;
        }
        return (System.Char)('0' + checkDigit);
    }
}
