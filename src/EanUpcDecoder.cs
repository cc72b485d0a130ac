/*
 * Decodes EAN-13 or UPC-A symbols from the runs of a ScanLine. Decode walks run positions,
 * optionally in two directions, and at each start hands the runs to DecodeSymbol. DecodeSymbol
 * turns guard and digit widths into module counts with ClassifyWidths and maps each four-run digit
 * through the parity tables built in the constructor. The parity of the six left digits picks the
 * implied first digit, ComputeCheckDigit validates the last digit, and the mode flags decide
 * whether a result is returned and in what form. DecodeSupplement, ClassifyGuardWidths and
 * IsSupplementParityValid read and check a two- or five-digit add-on.
 */
using System;
using System.Collections.Generic;
using System.Text;

internal sealed class EanUpcDecoder : BarcodeDecoder
{
  /// <summary>
  /// Keys are four-digit module strings as ClassifyWidths returns them; values are the digit
  /// characters '0' to '9'.
  /// </summary>
  private Dictionary<string, char> oddParityDigits;
  private Dictionary<string, char> evenParityDigits;
  /// <summary>
  /// Maps the six-marker parity string that DecodeSymbol builds for the left half to the implied
  /// leading digit.
  /// </summary>
  private Dictionary<string, char> firstDigitByParity;
  /// <summary>
  /// Indexed by the five-digit add-on's check value; each entry is the parity string that value
  /// requires.
  /// </summary>
  private string[] supplementParityPatterns;
  /// <summary>
  /// Refreshed from the hints on every Decode call, so it reflects the latest call on this
  /// instance.
  /// </summary>
  private bool transmitChecksum;
  /// <summary>
  /// decodeAsUpcA reports UpcA and accepts only a leading 0, acceptLeadingZero lets EAN-13 mode
  /// accept a leading 0 as well, and suppressResults validates symbols without returning them.
  /// </summary>
  private bool decodeAsUpcA;
  private bool suppressResults;
  private bool acceptLeadingZero;

  internal EanUpcDecoder(bool decodeAsUpcA, bool acceptLeadingZero, bool suppressResults)
  {
    this.decodeAsUpcA = decodeAsUpcA;
    this.acceptLeadingZero = acceptLeadingZero;
    this.suppressResults = suppressResults;
    // Digit patterns as the module counts ClassifyWidths returns: L (odd) and G (even) parity.
    string[] oddPatterns = { "3211", "2221", "2122", "1411", "1132", "1231", "1114", "1312", "1213", "3112" };
    string[] evenPatterns = { "1123", "1222", "2212", "1141", "2311", "1321", "4111", "2131", "3121", "2113" };
    // The parity of the six left digits for each implied leading digit, 'O' odd and 'E' even.
    string[] leadingParities = { "OOOOOO", "OOEOEE", "OOEEOE", "OOEEEO", "OEOOEE", "OEEOOE", "OEEEOO", "OEOEOE", "OEOEEO", "OEEOEO" };
    this.oddParityDigits = new Dictionary<string, char>();
    this.evenParityDigits = new Dictionary<string, char>();
    this.firstDigitByParity = new Dictionary<string, char>();
    for (int digit = 0; digit < 10; ++digit)
    {
      // (char)(48 + digit) is the character '0' plus digit, so the table values are digit
      // characters.
      this.oddParityDigits.Add(oddPatterns[digit], (char) (48 + digit));
      this.evenParityDigits.Add(evenPatterns[digit], (char) (48 + digit));
      StringBuilder marks = new StringBuilder();
      foreach (char mark in leadingParities[digit])
        marks.Append(mark == 'O' ? StringTable.Get(1490752630) : StringTable.Get(1490752620));
      this.firstDigitByParity.Add(marks.ToString(), (char) (48 + digit));
    }
    // The five-digit add-on's parity for each check value, 'A' odd and 'B' even.
    this.supplementParityPatterns = new string[] { "BBAAA", "BABAA", "BAABA", "BAAAB", "ABBAA", "AABBA", "AAABB", "ABABA", "ABAAB", "AABAB" };
  }

  internal override string[] Decode(
    ScanLine line,
    byte[] directions,
    Neodynamic.SDK.BarcodeReader.BarcodeReaderHints hints,
    out Neodynamic.SDK.BarcodeReader.Symbology symbology)
  {
    // The symbology is set before any decoding, so it is reported even when nothing is found.
    symbology = this.decodeAsUpcA ? Neodynamic.SDK.BarcodeReader.Symbology.UpcA : Neodynamic.SDK.BarcodeReader.Symbology.Ean13;
    this.transmitChecksum = hints.EanUpcTransmitChecksum;
    List<string> results = new List<string>();
    int runCount = 0;
    BarRun run;
    int position = 0;
    string digits = null;
    int nextPosition = 0;
    string parity = null;
    char firstDigit = '0';
    bool accepted = false;
    int direction = 1;
    // One entry in directions sets a single pass; two entries start with pass 1 and switch to pass
    // 2 later; with none, the pass stays 1. Pass 1 wants the line not inverted, and pass 2 wants
    // it inverted.
    int directionCount = directions.Length;
    if (directionCount == 1)
      direction = directions[0];
    if (direction == 1 && line.IsInverted())
      line.Invert();
    else if (direction == 2 && !line.IsInverted())
      line.Invert();
    do
    {
      // NextRunAfter moves position forward and reports a run count. A start of -1, or fewer than
      // 29 runs, ends the current pass.
      run = line.NextRunAfter(position, out runCount, out position);
      if (run.startPosition == -1 || runCount < 29)
      {
        // Only a two-direction scan gets a second pass, which runs over the inverted line from
        // position 0. Once direction 2 is in use, the loop ends.
        if (direction == 1 && directionCount == 2)
        {
          ++direction;
          line.Invert();
          position = 0;
        }
        else
          break;
      }
      else
      {
        digits = this.DecodeSymbol(ref line, position, out nextPosition, out parity);
        // A candidate needs exactly 12 digits and a left-half parity found in the table. The
        // implied first digit plus the first 11 digits must produce digits[11] as the check digit.
        if (digits != null && digits.Length == 12 && this.firstDigitByParity.ContainsKey(parity))
        {
          firstDigit = this.firstDigitByParity[parity];
          if (this.ComputeCheckDigit(firstDigit + digits.Substring(0, 11)) == digits[11])
          {
            accepted = false;
            // Example: runs reading 036000291452 with all-odd parity imply first digit '0', and
            // ComputeCheckDigit("003600029145") gives '2', which equals digits[11]. UPC-A mode
            // returns 036000291452, or 03600029145 without the transmitted checksum. EAN-13 mode
            // returns 0036000291452 only when acceptLeadingZero is set.
            if (firstDigit == '0')
            {
              if (this.decodeAsUpcA)
              {
                accepted = true;
                if (!this.transmitChecksum)
                  digits = digits.Substring(0, 11);
              }
              else if (this.acceptLeadingZero)
              {
                accepted = true;
                if (this.transmitChecksum)
                  digits = firstDigit + digits;
                else
                  digits = firstDigit + digits.Substring(0, 11);
              }
            }
            else if (!this.decodeAsUpcA)
            {
              accepted = true;
              if (this.transmitChecksum)
                digits = firstDigit + digits;
              else
                digits = firstDigit + digits.Substring(0, 11);
            }
            // An added result jumps position past the end guard. Every other case, including a
            // suppressed result, advances by one run.
            if (accepted && !this.suppressResults)
            {
              results.Add(digits);
              position = nextPosition;
              continue;
            }
          }
        }
        ++position;
      }
    }
    while (direction <= 2);
    return results.ToArray();
  }

  /// <summary>
  /// Needs 59 runs from start: a three-run guard, six four-run left digits, a five-run center
  /// guard, six four-run right digits and a three-run end guard. Returns null at the first part
  /// that fails. On success, end is the run after the end guard and parity holds one marker per
  /// left digit.
  /// </summary>
  private string DecodeSymbol(ref ScanLine line, int start, out int end, out string parity)
  {
    end = start;
    parity = null;
    int count = line.Runs().Count;
    // The 59-run bound covers every index read below, so no later read goes past the run list.
    if (start + 59 > count)
      return null;
    List<int> widths = new List<int>();
    string pattern = null;
    StringBuilder digits = new StringBuilder();
    int index = start;
    widths.Add(line.Runs()[index].width);
    ++index;
    widths.Add(line.Runs()[index].width);
    ++index;
    widths.Add(line.Runs()[index].width);
    ++index;
    pattern = this.ClassifyWidths(widths.ToArray());
    // Entry 1490747624 is what ClassifyWidths returns for an accepted three-run guard.
    if (pattern != StringTable.Get(1490747624))
      return null;
    widths.Clear();
    for (int digit = 1; digit <= 6; ++digit)
    {
      pattern = this.ReadDigitPattern(ref line, index);
      index += 4;
      if (this.oddParityDigits.ContainsKey(pattern))
      {
        digits.Append(this.oddParityDigits[pattern]);
        // parity starts as null, and concatenating null yields only the marker, so after six
        // digits it holds six markers.
        parity = parity + StringTable.Get(1490752630);
      }
      else if (this.evenParityDigits.ContainsKey(pattern))
      {
        digits.Append(this.evenParityDigits[pattern]);
        parity = parity + StringTable.Get(1490752620);
      }
      else
        return null;
      widths.Clear();
    }
    widths.Add(line.Runs()[index].width);
    ++index;
    widths.Add(line.Runs()[index].width);
    ++index;
    widths.Add(line.Runs()[index].width);
    ++index;
    widths.Add(line.Runs()[index].width);
    ++index;
    widths.Add(line.Runs()[index].width);
    ++index;
    pattern = this.ClassifyWidths(widths.ToArray());
    // Entry 1490747602 is ClassifyWidths' result for an accepted five-run guard, so this requires
    // the center guard.
    if (pattern != StringTable.Get(1490747602))
      return null;
    widths.Clear();
    for (int digit = 1; digit <= 6; ++digit)
    {
      pattern = this.ReadDigitPattern(ref line, index);
      index += 4;
      // Right-half digits must match the odd table; an even-table pattern here rejects the symbol.
      if (this.oddParityDigits.ContainsKey(pattern))
        digits.Append(this.oddParityDigits[pattern]);
      else
        return null;
      widths.Clear();
    }
    widths.Add(line.Runs()[index].width);
    ++index;
    widths.Add(line.Runs()[index].width);
    ++index;
    widths.Add(line.Runs()[index].width);
    ++index;
    pattern = this.ClassifyWidths(widths.ToArray());
    if (pattern != StringTable.Get(1490747624))
      return null;
    widths.Clear();
    end = index;
    return digits.ToString();
  }

  /// <summary>
  /// Turns run widths into a string of module counts. Guards of 3 or 5 runs use one module per run,
  /// so the module width is total/length; a digit of 4 runs spans 7 modules, so it is total/7;
  /// widths already in module units use 1.
  /// </summary>
  private string ClassifyWidths(int[] widths)
  {
    int total = 0;
    int length = widths.Length;
    bool isGuard = length == 3 || length == 5;
    for (int index = 0; index < length; ++index)
      total += widths[index];
    Decimal moduleWidth;
    if (total == 3 && length == 3 || total == 5 && length == 5 || total == 7 && length == 4)
      moduleWidth = new Decimal(1);
    else if (isGuard)
      moduleWidth = (Decimal) total / length;
    else
      moduleWidth = (Decimal) total / new Decimal(7);
    StringBuilder modules = new StringBuilder();
    for (int index = 0; index < length; ++index)
    {
      // Each ratio is rounded to a whole number, and 0 is raised to 1. For widths 6,5,3,7 the
      // total 21 gives module width 3 and ratios 2, 1.67, 1 and 2.33, so the result is 2212, the
      // even-parity 2.
      int moduleCount = (int) NumberUtil.RoundToDecimals((Decimal) widths[index] / moduleWidth, 0);
      if (moduleCount == 0)
        moduleCount = 1;
      modules.Append(moduleCount);
    }
    int moduleSum = 0;
    int moduleLength = modules.Length;
    for (int index = 0; index < moduleLength; ++index)
      moduleSum += modules[index] - 48;
    // A three-run guard is accepted up to 6 modules and a five-run guard up to 10. Otherwise the
    // module string itself is returned.
    if (isGuard)
    {
      if (widths.Length == 3 && moduleSum <= 6)
        return StringTable.Get(1490747624);
      if (widths.Length == 5 && moduleSum <= 10)
        return StringTable.Get(1490747602);
    }
    else if (widths.Length == 4 && moduleSum == 8)
    {
      // A four-run digit totaling 8 modules has one module too many. With a 2 and a 4, or a 2 and
      // a 3, it trims whichever lies further from its ratio, and a tie trims the 2. For widths
      // 1,5,12,3 the result 1241 has its 2 off by 0.33 and its 4 off by 0, so it becomes 1141, the
      // even-parity 3.
      int twoIndex = TextSearch.IndexOfChar(modules, '2');
      int threeIndex = TextSearch.IndexOfChar(modules, '3');
      int fourIndex = TextSearch.IndexOfChar(modules, '4');
      if (twoIndex > -1 && fourIndex > -1)
      {
        Decimal twoError = (Decimal) widths[twoIndex] / moduleWidth - new Decimal(2);
        Decimal fourError = (Decimal) widths[fourIndex] / moduleWidth - new Decimal(4);
        if (twoError < new Decimal(0))
          twoError *= new Decimal(-1);
        if (fourError < new Decimal(0))
          fourError *= new Decimal(-1);
        if (fourError > twoError)
          modules[fourIndex] = '3';
        else
          modules[twoIndex] = '1';
      }
      else if (twoIndex > -1 && threeIndex > -1)
      {
        Decimal twoError = (Decimal) widths[twoIndex] / moduleWidth - new Decimal(2);
        Decimal threeError = (Decimal) widths[threeIndex] / moduleWidth - new Decimal(3);
        if (twoError < new Decimal(0))
          twoError *= new Decimal(-1);
        if (threeError < new Decimal(0))
          threeError *= new Decimal(-1);
        if (threeError > twoError)
          modules[threeIndex] = '2';
        else
          modules[twoIndex] = '1';
      }
    }
    return modules.ToString();
  }

  /// <summary>
  /// Reads an add-on: a gap check on the run before start, a three-run guard, then four-run digits
  /// separated by two-run separators. It reads two digits, and three more when the widths suggest
  /// them. Each digit's parity is recorded as A for odd or B for even, and IsSupplementParityValid
  /// decides whether the digits are returned.
  /// </summary>
  private string DecodeSupplement(ref ScanLine line, int start, out int end)
  {
    int count = line.Runs().Count;
    int index = start;
    end = start;
    if (start + 13 > count)
      return null;
    // The three runs before the gap set an average width, and the gap at start-1 must be 4 to 15
    // times it; for example, an average of 2 allows gaps of 8 to 30.
    int averageWidth = (int) NumberUtil.RoundToDecimals((Decimal) (line.Runs()[index - 4].width + line.Runs()[index - 3].width + line.Runs()[index - 2].width) / new Decimal(3), 0);
    int gapWidth = line.Runs()[index - 1].width;
    if (gapWidth < 4 * averageWidth || gapWidth > 15 * averageWidth)
      return null;
    List<int> widths = new List<int>();
    string pattern = null;
    StringBuilder digits = new StringBuilder();
    StringBuilder parity = new StringBuilder();
    widths.Add(line.Runs()[index].width);
    ++index;
    widths.Add(line.Runs()[index].width);
    ++index;
    widths.Add(line.Runs()[index].width);
    ++index;
    // Guard and separator runs go through ClassifyGuardWidths, whose accepted guard result is
    // entry 1490747614 and whose separator result is 1490747592.
    pattern = this.ClassifyGuardWidths(widths.ToArray());
    if (pattern != StringTable.Get(1490747614))
      return null;
    widths.Clear();
    pattern = this.ReadDigitPattern(ref line, index);
    index += 4;
    if (this.oddParityDigits.ContainsKey(pattern))
    {
      digits.Append(this.oddParityDigits[pattern]);
      parity.Append('A');
    }
    else
    {
      if (!this.evenParityDigits.ContainsKey(pattern))
        return null;
      digits.Append(this.evenParityDigits[pattern]);
      parity.Append('B');
    }
    widths.Clear();
    pattern = this.ReadSeparatorPattern(ref line, index);
    index += 2;
    if (pattern != StringTable.Get(1490747592))
      return null;
    widths.Clear();
    // index is not advanced past the second digit; end is set just after it, and the check below
    // looks around this position.
    pattern = this.ReadDigitPattern(ref line, index);
    if (this.oddParityDigits.ContainsKey(pattern))
    {
      digits.Append(this.oddParityDigits[pattern]);
      parity.Append('A');
    }
    else
    {
      if (!this.evenParityDigits.ContainsKey(pattern))
        return null;
      digits.Append(this.evenParityDigits[pattern]);
      parity.Append('B');
    }
    widths.Clear();
    end = index + 4;
    bool hasMoreDigits = false;
    // When at least 19 runs remain from the second digit, the average separator width before it is
    // compared with the two runs after it. Equal integer averages are taken to mean another
    // separator follows.
    if (index + 18 < count)
    {
      int widthBefore = (line.Runs()[index - 2].width + line.Runs()[index - 1].width) / 2;
      int widthAfter = (line.Runs()[index + 4].width + line.Runs()[index + 5].width) / 2;
      hasMoreDigits = widthBefore == widthAfter;
    }
    if (hasMoreDigits)
    {
      // A separator that fails stops reading and leaves three or four digits, which the parity
      // check rejects. end moves past the fifth digit only when all five are read.
      index += 4;
      pattern = this.ReadSeparatorPattern(ref line, index);
      index += 2;
      if (pattern == StringTable.Get(1490747592))
      {
        widths.Clear();
        pattern = this.ReadDigitPattern(ref line, index);
        index += 4;
        if (this.oddParityDigits.ContainsKey(pattern))
        {
          digits.Append(this.oddParityDigits[pattern]);
          parity.Append('A');
        }
        else
        {
          if (!this.evenParityDigits.ContainsKey(pattern))
            return null;
          digits.Append(this.evenParityDigits[pattern]);
          parity.Append('B');
        }
        widths.Clear();
        pattern = this.ReadSeparatorPattern(ref line, index);
        index += 2;
        if (pattern == StringTable.Get(1490747592))
        {
          widths.Clear();
          pattern = this.ReadDigitPattern(ref line, index);
          index += 4;
          if (this.oddParityDigits.ContainsKey(pattern))
          {
            digits.Append(this.oddParityDigits[pattern]);
            parity.Append('A');
          }
          else
          {
            if (!this.evenParityDigits.ContainsKey(pattern))
              return null;
            digits.Append(this.evenParityDigits[pattern]);
            parity.Append('B');
          }
          widths.Clear();
          pattern = this.ReadSeparatorPattern(ref line, index);
          index += 2;
          if (pattern == StringTable.Get(1490747592))
          {
            widths.Clear();
            pattern = this.ReadDigitPattern(ref line, index);
            index += 4;
            if (this.oddParityDigits.ContainsKey(pattern))
            {
              digits.Append(this.oddParityDigits[pattern]);
              parity.Append('A');
            }
            else
            {
              if (!this.evenParityDigits.ContainsKey(pattern))
                return null;
              digits.Append(this.evenParityDigits[pattern]);
              parity.Append('B');
            }
            widths.Clear();
            end = index;
          }
        }
      }
    }
    return this.IsSupplementParityValid(digits.ToString(), parity.ToString()) ? digits.ToString() : null;
  }

  /// <summary>
  /// Only lengths 2 and 5 can pass; any other length, or null, gives false. For two digits, the
  /// value modulo 4 selects the one allowed parity string. For five digits, odd positions weigh 3
  /// and even ones 9: 52495 gives 14×3 + 11×9 = 141, so the parity must be BABAA.
  /// </summary>
  private bool IsSupplementParityValid(string digits, string parity)
  {
    if (digits != null)
    {
      int length = digits.Length;
      if (length == 2)
      {
        switch (NumberUtil.ParseDigits(digits) % 4)
        {
          case 0:
            if (parity == StringTable.Get(1490747697))
              return true;
            break;
          case 1:
            if (parity == StringTable.Get(1490747706))
              return true;
            break;
          case 2:
            if (parity == StringTable.Get(1490747683))
              return true;
            break;
          case 3:
            if (parity == StringTable.Get(1490747692))
              return true;
            break;
        }
      }
      else if (length == 5)
      {
        int oddSum = NumberUtil.CharToDigit(digits[0]) + NumberUtil.CharToDigit(digits[2]) + NumberUtil.CharToDigit(digits[4]);
        int evenSum = (NumberUtil.CharToDigit(digits[1]) + NumberUtil.CharToDigit(digits[3])) * 9;
        int checkDigit = (evenSum + oddSum * 3) % 10;
        if (this.supplementParityPatterns[checkDigit] == parity)
          return true;
      }
    }
    return false;
  }

  /// <summary>
  /// Classifies two runs as a separator; index+1 must be within the run list.
  /// </summary>
  private string ReadSeparatorPattern(ref ScanLine line, int index)
  {
    int[] widths = new int[2];
    widths[0] = line.Runs()[index].width;
    widths[1] = line.Runs()[index + 1].width;
    return this.ClassifyGuardWidths(widths);
  }

  /// <summary>
  /// Classifies four consecutive runs from index as one digit; index+3 must be within the run list.
  /// </summary>
  private string ReadDigitPattern(ref ScanLine line, int index)
  {
    int[] widths = new int[4];
    for (int offset = 0; offset < 4; ++offset)
      widths[offset] = line.Runs()[index + offset].width;
    return this.ClassifyWidths(widths);
  }

  /// <summary>
  /// Uses the same rounding and digit correction as ClassifyWidths, but guards are 3 or 2 runs and
  /// are matched by module pattern rather than by a module total.
  /// </summary>
  private string ClassifyGuardWidths(int[] widths)
  {
    int total = 0;
    int length = widths.Length;
    bool isGuard = length == 3 || length == 2;
    for (int index = 0; index < length; ++index)
      total += widths[index];
    Decimal moduleWidth;
    if (total == 3 && length == 3 || total == 2 && length == 2 || total == 7 && length == 4)
      moduleWidth = new Decimal(1);
    else if (isGuard)
      moduleWidth = (Decimal) total / length;
    else
      moduleWidth = (Decimal) total / new Decimal(7);
    StringBuilder modules = new StringBuilder();
    for (int index = 0; index < length; ++index)
    {
      int moduleCount = (int) NumberUtil.RoundToDecimals((Decimal) widths[index] / moduleWidth, 0);
      if (moduleCount == 0)
        moduleCount = 1;
      modules.Append(moduleCount);
    }
    int moduleSum = 0;
    int moduleLength = modules.Length;
    for (int index = 0; index < moduleLength; ++index)
      moduleSum += modules[index] - 48;
    if (isGuard)
    {
      // A three-run result that already equals the guard entry falls through and is returned as
      // is; otherwise only the listed combinations are mapped to it. A two-run result is mapped to
      // the separator entry when it reads 01 or 10.
      if (widths.Length == 3 && modules.ToString() != StringTable.Get(1490747614))
      {
        if (modules[0] == '0' && modules[1] == '1' && modules[2] == '1' || modules[0] == '0' && modules[1] == '1' && modules[2] == '2' || modules[0] == '1' && modules[1] == '0' && modules[2] == '1' || modules[0] == '1' && modules[1] == '0' && modules[2] == '2')
          return StringTable.Get(1490747614);
      }
      else if (widths.Length == 2 && modules.ToString() != StringTable.Get(1490747592) && (modules[0] == '0' && modules[1] == '1' || modules[0] == '1' && modules[1] == '0'))
        return StringTable.Get(1490747592);
    }
    else if (widths.Length == 4 && moduleSum == 8)
    {
      int twoIndex = TextSearch.IndexOfChar(modules, '2');
      int threeIndex = TextSearch.IndexOfChar(modules, '3');
      int fourIndex = TextSearch.IndexOfChar(modules, '4');
      if (twoIndex > -1 && fourIndex > -1)
      {
        Decimal twoError = (Decimal) widths[twoIndex] / moduleWidth - new Decimal(2);
        Decimal fourError = (Decimal) widths[fourIndex] / moduleWidth - new Decimal(4);
        if (twoError < new Decimal(0))
          twoError *= new Decimal(-1);
        if (fourError < new Decimal(0))
          fourError *= new Decimal(-1);
        if (fourError > twoError)
          modules[fourIndex] = '3';
        else
          modules[twoIndex] = '1';
      }
      else if (twoIndex > -1 && threeIndex > -1)
      {
        Decimal twoError = (Decimal) widths[twoIndex] / moduleWidth - new Decimal(2);
        Decimal threeError = (Decimal) widths[threeIndex] / moduleWidth - new Decimal(3);
        if (twoError < new Decimal(0))
          twoError *= new Decimal(-1);
        if (threeError < new Decimal(0))
          threeError *= new Decimal(-1);
        if (threeError > twoError)
          modules[threeIndex] = '2';
        else
          modules[twoIndex] = '1';
      }
    }
    return modules.ToString();
  }

  /// <summary>
  /// Weights digits from the right, 3 for the rightmost and then alternating 1 and 3, and returns
  /// the amount that brings the total up to a multiple of 10. For 003600029145 the weighted
  /// positions sum to 14 and the others to 16, and 14×3 + 16 = 58, so the check digit is 2.
  /// </summary>
  private char ComputeCheckDigit(string digits)
  {
    int evenSum = 0;
    int oddSum = 0;
    bool odd = true;
    for (int index = digits.Length - 1; index >= 0; --index)
    {
      if (odd)
        oddSum += digits[index] - 48;
      else
        evenSum += digits[index] - 48;
      odd = !odd;
    }
    int weighted = oddSum * 3 + evenSum;
    int remainder = weighted % 10;
    // A remainder of 0 stays 0 rather than becoming 10.
    if (remainder != 0)
      remainder = 10 - remainder;
    return (char) (48 + remainder);
  }
}
