/*
 * Finds Code 93 symbols on a scan line of bar and space runs and returns their text. Decode walks
 * the runs in one or two polarity modes. _DoDecode takes six runs per character, turns them into
 * module counts with _DemodulizeCharBlock, requires a StringTable start/stop pattern at the front,
 * and maps each six-digit pattern to a character name until that pattern recurs. Decode then
 * splits off the two check characters with _GetBarCodeData, optionally expands full ASCII, and
 * keeps the text only if _CalculateCheckDigit reproduces the check. Decode stores the minimum
 * length read by both helpers.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Neodynamic.SDK.BarcodeReader;

    internal sealed class Code93Decoder : BarcodeDecoder
    {
        /// <summary>
        /// Maps a six-digit module pattern to a character name; the four shift characters have
        /// two-letter names starting with '_'.
        /// </summary>
        private Dictionary<string, string> _CODE93_CODES_PATTERNS;
        /// <summary>
        /// Indexed by ASCII code: entry i is the text of one character name, or of a shift name
        /// plus a letter, that stands for character i.
        /// </summary>
        private string[] _FullAsciiSymbols;
        /// <summary>
        /// Maps a character name to its value from 0 to 46. It is used to weight the data and, when
        /// searched by value, to turn a check value back into a name.
        /// </summary>
        private Dictionary<string, int> _CODE93_CODES_CHECKSUMS = new Dictionary<string, int>(48);
        private int minTokenLenThreshold = 0;

        public Code93Decoder()
        {
            // The 47 characters in value order; the four shift characters are named '_' and
            // their symbol.
            string[] characters = new string[47];
            for (int i = 0; i < 43; i++)
            {
                characters[i] = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ-. $/+%"[i].ToString();
            }
            characters[43] = "_$";
            characters[44] = "_%";
            characters[45] = "_/";
            characters[46] = "_+";

            // Module counts of the six elements of each character, as _DemodulizeCharBlock
            // writes them.
            string[] patterns = {
                "131112", "111213", "111312", "111411", "121113", "121212", "121311", "111114",
                "131211", "141111", "211113", "211212", "211311", "221112", "221211", "231111",
                "112113", "112212", "112311", "122112", "132111", "111123", "111222", "111321",
                "121122", "131121", "212112", "212211", "211122", "211221", "221121", "222111",
                "112122", "112221", "122121", "123111", "121131", "311112", "311211", "321111",
                "112131", "113121", "211131", "121221", "312111", "311121", "122211" };

            this._CODE93_CODES_PATTERNS = new Dictionary<string, string>(47);
            // The arrays are parallel: patterns[i] encodes characters[i], and i is also its check
            // value, so 'A' is 10 and '_$' is 43. Every pattern totals nine modules, the sum
            // _DemodulizeCharBlock tries to restore.
            for (int i = 0; i < 47; i++)
            {
                this._CODE93_CODES_PATTERNS.Add(patterns[i], characters[i]);
                this._CODE93_CODES_CHECKSUMS.Add(characters[i], i);
            }

            // Full ASCII as in Code 39 but with the shift characters; '$', '%', '/' and '+' are
            // characters of their own here.
            this._FullAsciiSymbols = Code39Decoder.BuildFullAsciiSymbols("_$", "_%", "_/", "_+");
            this._FullAsciiSymbols['$'] = "$";
            this._FullAsciiSymbols['%'] = "%";
            this._FullAsciiSymbols['/'] = "/";
            this._FullAsciiSymbols['+'] = "+";
        }

        internal override string[] Decode(ScanLine scanLine, byte[] options, BarcodeReaderHints hints, out Symbology symbology) {
			
			symbology = Symbology.Code93;

			//min symbol length threshold
			this.minTokenLenThreshold = hints.Code93MinSymbolLength;

            List<string> results = new List<string>();

            int blackRunCount = 0;
            BarRun run;
            int start = 0;
            string result;
            int nextStart = 0;
            // Modes work as in Code39Decoder: 1 is normal polarity, 2 is inverted, and with two
            // options mode 1 runs first and mode 2 follows.
            byte searchMode = 1;
            int searchModesLength = options.Length;

            if (searchModesLength == 1)
                searchMode = options[0];
            
            
            if(searchMode == 1 && scanLine.IsInverted())
                scanLine.Invert();
            else if(searchMode == 2 && !scanLine.IsInverted())
                scanLine.Invert();

            do
            {
                // NextRunAfter moves start through its out parameter. For a minimum length of 2,
                // the test below asks for 15 dark runs.
                run = scanLine.NextRunAfter(start, out blackRunCount, out start);

                // A symbol needs the minimum data characters plus start, stop and a check
                // character at three bars each; fewer end the current search mode.
                if(run.startPosition == -1 || blackRunCount < 3 *  (this.minTokenLenThreshold + 3))
                {
                    if(searchMode == 1 && searchModesLength == 2){
                        searchMode++;
                        scanLine.Invert();
                        start = 0;
                        continue;
                    }else{
                        break;
                    }
                }

                // Returns the names between start and stop, check characters included, or null.
                result = _DoDecode(ref scanLine, start, out nextStart);

                // Two extra characters are needed for the check pair, so with minimum 2 the raw
                // text needs at least 4 characters; a shift name counts as two here.
                if (result != null && result.Length >= this.minTokenLenThreshold + 2)
                {
                    string barcodeData;
                    string checkDigit;

                    // For "ABCDE" this yields data "ABC" and check "DE"; a check character that is
                    // a shift name takes two characters.
                    _GetBarCodeData(result, out barcodeData, out checkDigit);

                    // Full ASCII expansion runs only when the data contains the StringTable
                    // marker. _DecodeFullAscii may return null below the minimum length, and the
                    // next test then rejects the candidate.
                    if (barcodeData.Contains(StringTable.Get(1490748125)))
                    {
                        barcodeData = _DecodeFullAscii(barcodeData);
                    }

                    // The check is computed on the decoded text. _CalculateCheckDigit maps each
                    // character back through the full ASCII table, so an expanded 'a' counts as
                    // the two values of '_+' and 'A', as on the symbol.
                    if (barcodeData != null && checkDigit == _CalculateCheckDigit(barcodeData))
                    {
                        results.Add(barcodeData);
                        start = nextStart;
                    }
                    else
                    {
                        // A mismatch moves on by one run only; a match resumes at nextStart.
                        start++;
                    }
                }
                else
                {
                    start++;
                }

            } while (searchMode <= 2);

            return results.ToArray();
        }

        /// <summary>
        /// Collects six runs per character, with no gap between characters, and writes their module
        /// counts; a block containing '-' ends collection. The buffer must exceed the minimum plus
        /// three characters at six digits each, start with the StringTable pattern, and continue
        /// with known patterns until that pattern recurs after at least one character. Returns the
        /// concatenated names, or null otherwise.
        /// </summary>
        private string _DoDecode(ref ScanLine scanLine, int start, out int startResult)
        {
            startResult = start;

            int dataLength = scanLine.Runs().Count;
            BarRun run;

            const int charLength = 6;

            List<int> runWidths = new List<int>();

            StringBuilder wipBuffer = new StringBuilder();
            
            string charBlockPattern = null;

            for (int nextStart = start; nextStart < dataLength; nextStart++)
            {
                run = scanLine.Runs()[nextStart];

                // When six widths are held, the current run belongs to the next character: the
                // block is classified and cleared, and the add below then starts the new block
                // with that run.
                if (runWidths.Count == charLength || (runWidths.Count == (charLength - 1) && nextStart == dataLength - 1))
                {
                    if (runWidths.Count == (charLength - 1) && nextStart == dataLength - 1)
                    {
                        runWidths.Add(run.width);
                    }


                    charBlockPattern = this._DemodulizeCharBlock(runWidths.ToArray());

                    // One unclassifiable block ends the scan, but what was gathered before it is
                    // still examined.
                    if (charBlockPattern.Length > 0 && charBlockPattern.IndexOf('-') == -1)
                    {
                        wipBuffer.Append(charBlockPattern);
                    }
                    else {
                        break;
                    }

                    runWidths.Clear();

                }

                runWidths.Add(run.width);


            }

            

            string wipResult = wipBuffer.ToString();

            
            // With minimum 2, the buffer must hold more than 30 digits.
            if (wipResult.Length > (this.minTokenLenThreshold + 3) * charLength)
            {


                int posStart = wipResult.IndexOf(StringTable.Get(1490748101));

                if (posStart == 0)
                {
                    StringBuilder sb = new StringBuilder();

                    int incr = charLength;
                    dataLength = wipResult.Length;

                    for (int i = posStart + incr; i < dataLength; i += incr)
                    {

                        if (i + charLength > dataLength)
                        {
                            break;
                        }

                        string pattern = wipResult.Substring(i, charLength);


                        if (pattern == StringTable.Get(1490748101))
                        {
                            if (sb.Length > 0)
                            {
                                // sb.Length counts the characters of the names, so a shift name
                                // adds 2; with four one-character names, the search resumes at
                                // start + 25.
                                startResult = start + (sb.Length * charLength) + 1;
                                return sb.ToString();
                            }
                            else
                            {
                                break;
                            }
                        }
                        else
                        {
                            // An unknown pattern stops reading, and the method then returns null.
                            if (!this._CODE93_CODES_PATTERNS.ContainsKey(pattern))
                            {
                                break;
                            }



                            sb.Append(this._CODE93_CODES_PATTERNS[pattern]);

                        }

                    }

                }
            }

            return null;

        }




        /// <summary>
        /// Rounds each of the six widths to a module count from 1 to 9, or '-' outside that range,
        /// against a unit taken from the narrower runs. When the counts do not total nine, it
        /// adjusts one or more counts depending on how many 1s were found. Counts that still do not
        /// total nine are returned unchanged and fail the pattern lookup later.
        /// </summary>
        private string _DemodulizeCharBlock(int[] runWidths)
        {

           	int moduleLength = 0;
            decimal unit = 0;

            int rLength = runWidths.Length;

            int i;

            //calc the unit
            for (i = 0; i < rLength; i++)
            {
                moduleLength += runWidths[i];

                continue;

            }

           	double averageCharWidth = 0;

            // When the six widths already total nine, they are taken as module counts and only
            // width-1 runs define the unit. Otherwise the unit is the average of the runs no wider
            // than the mean; for example, widths 6,2,2,2,2,4 have mean 3, the four 2s give unit 2,
            // and the counts read 311112.
            if (moduleLength== 9 && rLength == 6)
            {
                averageCharWidth = 1;
            }else{   
            	averageCharWidth = (double)moduleLength / rLength;
            }

            moduleLength= 0;

            long averageSize = 0;
            int elementWidth = 0;
            int bitsCount = 0;

            for (i = 0; i < rLength; i++)
            {  
				elementWidth = runWidths[i];
                
                if (elementWidth <= averageCharWidth)
                {
                    averageSize += elementWidth;
                    bitsCount++;
                }
            }

            unit = (decimal)averageSize / bitsCount;

            
            StringBuilder s = new StringBuilder();
            int nn = 0;

            for (i = 0; i < rLength; i++)
            {
                nn = (int)NumberUtil.RoundToDecimals((decimal)runWidths[i] / unit, 0);

                if (nn >= 1 && nn <= 9)
                {
                    s.Append(nn);
                }
                else
                {
                    s.Append('-');
                }

                continue;

            }



            moduleLength = 0;
            rLength = s.Length;

            for (i = 0; i < rLength; i++)
            {
                // A '-' adds a negative amount here, but the adjustment below runs only when no
                // '-' is present.
                moduleLength += (byte)s[i] - 48;

                continue;         
            }

            if (moduleLength != 9 && s.Length == runWidths.Length && TextSearch.IndexOfChar(s, '-') == -1)
            {
                // unit2 is the tolerance in modules for the adjustments: unit 3 gives 1, so counts
                // 3 to 5 may become 4, while unit 1 gives 0 and allows only an exact match.
                int unit2 = (int)NumberUtil.RoundToDecimals(unit / 3, 0);
                bitsCount = 0;
                int i2;
                int rVal = 0;
                int rValApprox = 0;

                //calc number of '1's in the tokens,
                //an alpa code should have 5

                for (i2 = 0; i2 < rLength; i2++)
                {
                    bitsCount += s[i2] == '1' ? 1 : 0;

                    continue;

                }

                // Five 1s leave four modules for the sixth element, so the first other element
                // within 4 ± unit2 becomes '4'.
                if (bitsCount == 5)
                {

                    for (i = 0; i < rLength; i++)
                        if (s[i] != '1')
                        {
                            rVal = (int)NumberUtil.RoundToDecimals((decimal)runWidths[i] / unit, 0);

                            if (rVal <= 4 + unit2 && rVal >= 4 - unit2)
                            {
                                s[i] = '4';
                                break;
                            }
                        }

                } //if( bitsCount == 5)

                //most alpha codes has 4 '1's, only one '2' or one '3'
                else if (bitsCount == 4)
                {
                    // Four 1s leave five modules for two elements, a 2 and a 3. With a single '2',
                    // the first element that is neither 1 nor 2 and lies within 3 ± unit2 becomes
                    // '3'. With two '2's, the one with the larger raw width (the first on a tie)
                    // becomes '3' if it is within range.
                    int pos = 0;
                    rVal = 0;
                    int rVal2 = 0;
                    rValApprox = 0;
                    int i3 = 0;

                    //find position of char '2' in tokens buffer
                    pos = TextSearch.IndexOfChar(s, '2');

                    if (pos > -1)
                    {
                        i3 = 1;

                        //find another '2' if any
                        i3 += TextSearch.IndexOfChar(s, '2', pos + 1) > -1 ? 1 : 0;

                        if (i3 == 1)
                        {

                            //no more '2's found calc the correct one for alpha char
                            for (i = 0; i < rLength; i++)
                            {
                                if (s[i] != '1' && s[i] != '2')
                                {
                                    rVal = (int)NumberUtil.RoundToDecimals((decimal)runWidths[i] / unit, 0);

                                    if (rVal <= 3 + unit2 && rVal >= 3 - unit2)
                                    {
                                        s[i] = '3';
                                        break;
                                    }
                                }

                                continue;
                            }
                        }
                        else
                        {

                            rVal = runWidths[pos];
                            rVal2 = runWidths[TextSearch.IndexOfChar(s, '2', pos + 1)];


                            if (rVal >= rVal2)
                            {
                                rValApprox = (int)NumberUtil.RoundToDecimals((decimal)rVal / unit, 0);
                            }
                            else
                            {
                                pos = TextSearch.IndexOfChar(s, '2', pos + 1);
                                rValApprox = (int)NumberUtil.RoundToDecimals((decimal)rVal2 / unit, 0);
                            }


                            if (rValApprox <= 3 + unit2 && rValApprox >= 3 - unit2)
                            {
                                s[pos] = '3';
                            }

                        }


                    }//pos > 0
                    else //try to find char '3'
                    {
                        // With no '2', the same is done with '3's: a lone '3' lets the first other
                        // element within 2 ± unit2 become '2', and of two '3's the narrower one
                        // (the first on a tie) becomes '2' if it is within range.
                        pos = TextSearch.IndexOfChar(s, '3');

                        if (pos > -1)
                        {

                            i3 = 1;

                            //find another '3' if any
                            i3 += TextSearch.IndexOfChar(s, '3', pos + 1) > -1 ? 1 : 0;

                            if (i3 == 1)
                            {

                                //no more '3's found calc the correct one for alpha char
                                for (i = 0; i < rLength; i++)
                                {
                                    if (s[i] != '1' && s[i] != '3')
                                    {
                                        rVal = (int)NumberUtil.RoundToDecimals((decimal)runWidths[i] / unit, 0);

                                        if (rVal <= 2 + unit2 && rVal >= 2 - unit2)
                                        {
                                            s[i] = '2';
                                            break;
                                        }

                                    }

                                    continue;

                                }//for


                            }
                            else
                            {
                                rVal = runWidths[pos];
                                rVal2 = runWidths[TextSearch.IndexOfChar(s, '3', pos + 1)];

                                if (rVal <= rVal2)
                                {
                                    rValApprox = (int)NumberUtil.RoundToDecimals((decimal)rVal / unit, 0);
                                }
                                else
                                {
                                    pos = TextSearch.IndexOfChar(s, '3', pos + 1);
                                    rValApprox = (int)NumberUtil.RoundToDecimals((decimal)rVal2 / unit, 0);
                                }


                                if (rValApprox <= 2 + unit2 && rValApprox >= 2 - unit2)
                                {
                                    s[pos] = '2';
                                }

                            }

                        }//pos > 0;

                    }//else


                }//bitsCount == 4

                // bitsCount is not changed by the branch above, so at most one branch applies.
                // This one has no break: every element that is neither 1 nor 2 and lies within 2 ±
                // unit2 becomes '2'.
                if (bitsCount == 3)//one '1' '2'
                {
                    for (i = 0; i < rLength; i++)
                        if (s[i] != '1' && s[i] != '2')
                        {
                            rVal = (int)NumberUtil.RoundToDecimals((decimal)runWidths[i] / unit, 0);

                            if (rVal <= 2 + unit2 && rVal >= 2 - unit2)
                            {
                                s[i] = '2';
                            }

                        }
                }

            }//if (moduleLength!= 9 && s.Length == runWidths.Length)

            return s.ToString();
        }

        /// <summary>
        /// Replaces each three-character sequence of '_', a shift symbol and a letter by the ASCII
        /// character whose table entry it equals; for example, "_+A" gives 'a' (97) and "_%U" gives
        /// code 0. A '_' that starts no match, or has fewer than two characters after it, is kept,
        /// and the characters after it are read normally. Returns null below a positive minimum
        /// length.
        /// </summary>
        private string _DecodeFullAscii(string s)
        {
            StringBuilder sbRes = new StringBuilder();
            int len = s.Length;

            int chIndex = 0;
            int i = 0;

            for (i = 0; i < len; i++)
            {

                char ch = s[i];

                if (ch == '_')
                {

                    if (i + 2 < len)
                    {

                       var v = s[i + 1];
                       var vv = s[i + 2]; 

                        chIndex = Array.IndexOf(this._FullAsciiSymbols, ch + "" + v + "" + vv);
                        
                        if (chIndex > -1)
                        {
                            sbRes.Append((char)chIndex);
                            i+=2;
                            continue;
                        }
                        else
                        {
                            sbRes.Append(ch);
                        }

                    }
                    else
                    {
                        sbRes.Append(ch);
                    }

                }
                else
                {
                    sbRes.Append(ch);
                }

            }

            if (this.minTokenLenThreshold > 0)
            {
                if (sbRes.Length >= this.minTokenLenThreshold)
                {
                    return sbRes.ToString();
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return sbRes.ToString();
            }
        }






        /// <summary>
        /// Splits decoded names into data and the two trailing check characters, each of which is
        /// one character or a two-character shift name. From length five up, the positions of '_'
        /// decide, so "AB_$C" gives data "AB" and check "_$C". At length four, the split falls
        /// after the first character when either middle character is '_'; length three always
        /// splits there. Shorter or empty input leaves both outputs empty.
        /// </summary>
        private void _GetBarCodeData(string s, out string barcodeData, out string checkDigit)
        {
            barcodeData = string.Empty;
            checkDigit = string.Empty;

            if (!string.IsNullOrEmpty(s))
            {
                int pos = 0;
                int len = s.Length;

                if (len >= 3)
                {
                    //PATTERN:
                    // (_, C, K) or (_, _, C, K) or (_, _, _, C, K) or (_, C) or (_, _, C) or (C, K)
                    if (len >= 5)
                    {
                        if (s[len -2] == '_')
                        {
                            if (s[len -4] == '_')
                            {
                                pos = len - 4;
                            }
                            else
                            {
                                pos = len - 3;
                            }

                        }
                        else if (s[len -3] == '_')
                        {
                            pos = len - 3;
                        }
                        else
                        {
                            pos = len - 2;
                        }

                    }
                    else if (len == 4)
                    {
                        if ((s[len -2] == '_') || (s[len -3] == '_'))
                        {
                            pos = len - 3;
                        }
                        else
                        {
                            pos = len - 2;
                        }

                    }
                    else
                    {
                        pos = 1;
                    }

                    if (pos > 0)
                    {
                        barcodeData = s.Substring(0, pos);
                        checkDigit = s.Substring(pos);
                    }


                }

            }

        }



        /// <summary>
        /// Returns the names of the two check characters over the data. Values are listed from the
        /// last character back, and a shifted character adds its letter and then its shift name.
        /// Weights run from 1 to 20 for the first sum and from 2 to 15 for the second, each
        /// wrapping to 1. Adding csk to the second sum is congruent mod 47 to weighting the first
        /// check value by 1. For example, data "A" gives [10], sums 10 and 20, and checks 10 and
        /// 30, so the result is "AU".
        /// </summary>
        private string _CalculateCheckDigit(string s)
        {

            if (s != null && s.Length > 0)
            {

                List<int> counterArr = new List<int>();

                int len = s.Length;
                string data;
                int i;

                //carefully note that need to be backwards
                for (i = len - 1; i >= 0; i--)
                {
                    // The table has 128 entries, so each character code is expected to be below
                    // 128.
                    data = this._FullAsciiSymbols[(byte)s[i]];

                    if (data.Length == 3)
                    {
                        counterArr.Add(this._CODE93_CODES_CHECKSUMS[data[2].ToString()]);
                        counterArr.Add(this._CODE93_CODES_CHECKSUMS[data.Substring(0, 2)]);
                    }
                    else
                    {
                        counterArr.Add(this._CODE93_CODES_CHECKSUMS[data[0].ToString()]);
                    }

                }

                int[] chSequenceArr = counterArr.ToArray();

                int wi = 1;
                int wj = 2;

                int csk = 0;
                int csk2 = 0;


                for (i = 0; i < chSequenceArr.Length; i++)
                {
                    csk += chSequenceArr[i] * wi;
                    csk2 += chSequenceArr[i] * wj;

                    wi++;
                    wj++;

                    if (wi > 20)
                        wi = 1;

                    if (wj > 15)
                        wj = 1;

                    continue;
                }

                //process csk
                int c2 = csk % 47;
                int c1 = (csk2 + csk) % 47;

                bool found = true;
                string val2 = "0";

                // A value of 0 keeps "0", the name whose value is 0; any other value is found by
                // scanning the dictionary for it.
                if (c2 != 0)
                {
                    found = false;

                    foreach (string key in this._CODE93_CODES_CHECKSUMS.Keys)
                        if (this._CODE93_CODES_CHECKSUMS[key] == c2)
                        {
                            val2 = key;
                            found = true;
                            break;

                        }
                }

                if (!found)
                {

                    return null;
                }

                
                string val1 = "0";

                if (c1 != 0)
                {
                    found = false;

                    foreach (string key in this._CODE93_CODES_CHECKSUMS.Keys)
                        if (this._CODE93_CODES_CHECKSUMS[key] == c1)
                        {
                            val1 = key;
                            found = true;
                            break;

                        }
                }

                if (!found)
                {
                    return null;
                }
                

                return val2 + val1;

            }
            else
            {
                return null;
            }
        }






    }
