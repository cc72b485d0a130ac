/*
 * Finds Code 39 and TriOptic symbols on a scan line of bar and space runs and returns their text.
 * Decode walks the runs in one or two polarity modes. At each candidate run, _doDecode reads
 * blocks of nine runs plus the following gap as narrow or wide, requires a StringTable start/stop
 * pattern at the front, and maps each pattern through the constructor's table until that pattern
 * recurs. Decode then applies the optional mod 43 check and full ASCII expansion. Hint settings
 * are copied into fields by Decode and read by the helpers, which therefore depend on Decode
 * running first.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Neodynamic.SDK.BarcodeReader;

    internal sealed partial class Code39Decoder : BarcodeDecoderBase
  {
    /// <summary>
    /// Maps each nine-element n/w pattern to its character. It is filled once by the constructor
    /// and read by _doDecode; keys must be distinct, since Dictionary.Add throws on a duplicate.
    /// </summary>
    private Dictionary<string, string> _CODE39_CODES_PATTERNS = new Dictionary<string, string>(13);
    /// <summary>
    /// Indexed by ASCII code: entry i is the text that full ASCII mode turns into character i.
    /// </summary>
    private string[] _FullAsciiSymbols;

    /// <summary>
    /// This field, the two below and _minTokenLenThreshold are overwritten from the hints at the
    /// start of every Decode call, so the helpers always see the current call's settings.
    /// </summary>
    private bool _enableFullAsciiMode = false;
    private bool _enableMod43Checksum = false;
    private bool _transmitMod43Checksum = false;
    private int _minTokenLenThreshold = 0;
    private bool _isTriOptic;
    

    public Code39Decoder(bool isTriOptic)
    {
      this._isTriOptic = isTriOptic;
      // The pattern table must exist before any Decode call; the full ASCII table uses the Code 39
      // shift characters themselves.
      this.CONSTRUCT_CODE39_DECODER_PATTERNS(ref this._CODE39_CODES_PATTERNS);
      this._FullAsciiSymbols = BuildFullAsciiSymbols("$", "%", "/", "+");
    }
		
		/// <summary>
		/// Finds Code 39 (or the TriOptic variant when constructed with isTriOptic) along the scan
		/// line, applying minimum-length, mod 43 and full ASCII hints; returns all matches.
		/// </summary>
		internal override string[] Decode(ScanLine scanLine, byte[] options, BarcodeReaderHints hints, out Symbology symbology) {
			
			symbology = Symbology.Code39;
			

            if(this._isTriOptic)
                symbology = Symbology.Code39TriOptic;

			//min symbol length threshold
			this._minTokenLenThreshold = hints.Code39MinSymbolLength;

			//enable full ascii mode
			this._enableFullAsciiMode = hints.Code39EnableFullAsciiMode;

			//enable checksum mod 43
			this._enableMod43Checksum = hints.Code39EnableMod43Checksum;

			//transmit checksum mod 43
			this._transmitMod43Checksum = hints.Code39TransmitMod43Checksum;

			List<string> results = new List<string>();

			int blackRunCount = 0;
            BarRun run;
            int start = 0;
            string result;
            int nextStart = 0;
            // searchMode 1 scans the line in normal polarity and 2 scans it inverted. With one
            // option, that option picks the single mode; with two options, mode 1 runs first and
            // mode 2 follows once mode 1 is exhausted.
            byte searchMode = 1;
            int searchModesLength = options.Length;

            if (searchModesLength == 1)
                searchMode = options[0];
            
            // IsInverted reports the current state and Invert toggles it, so this brings the line
            // to the wanted polarity whatever state it arrived in.
            if(searchMode == 1 && scanLine.IsInverted())
                scanLine.Invert();
            else if(searchMode == 2 && !scanLine.IsInverted())
                scanLine.Invert();

            do{
                // NextRunAfter overwrites start through its out parameter, so each attempt begins
                // at the run it returns. For a minimum length of 3, the test below asks for 25
                // dark runs.
                run = scanLine.NextRunAfter(start, out blackRunCount, out start);

                // Each symbol needs at least the minimum data characters plus start and stop, at
                // five bars each, so fewer dark runs end the current search mode.
                if (run.startPosition == -1 || blackRunCount <  5 * (this._minTokenLenThreshold + 2) )
                {
                    if(searchMode == 1 && searchModesLength == 2){
                        // Switching to mode 2 inverts the line and restarts from run 0. continue
                        // jumps to the loop condition, which still holds at searchMode 2.
                        searchMode++;
                        scanLine.Invert();
                        start = 0;
                        continue;
                    }else{
                        break;
                    }
                }
                
                // nextStart is where the search resumes when the candidate is accepted.
                result = _doDecode(ref scanLine, start, out nextStart);

				if (result != null && result.Length >= this._minTokenLenThreshold)
				{
					if (_enableMod43Checksum)
					{
						// The last character is the check character: for a four-character result,
						// the first three are summed by _CalculateCheckDigitMod43 and must produce
						// the fourth. A one-character result leaves empty data, for which the
						// helper returns null, so the comparison fails.
						if (_CalculateCheckDigitMod43(result.Substring(0, result.Length - 1)) == result.Substring(result.Length - 1, 1))
						{
							// A transmitted check character stays in the output and also goes
							// through full ASCII decoding; otherwise it is dropped before
							// decoding.
							if (this._transmitMod43Checksum)
							{
								if (_enableFullAsciiMode)
								{
									result = _decodeFullAscii(result);
								}
							}
							else if (_enableFullAsciiMode)
							{
								result = _decodeFullAscii(result.Substring(0, result.Length - 1));
							}
							else
							{
								result = result.Substring(0, result.Length - 1);
							}

							// Full ASCII decoding gives null below the minimum length.
							if (result != null)
								results.Add(result);

							start = nextStart;
						}
						else
						{
							// A failed check advances by one run only, so a symbol beginning at a
							// later run is still tried.
							start++;
						}


					}
					else
					{
						if (_enableFullAsciiMode)
						{
							result = _decodeFullAscii(result);
						}

						if (result != null)
							results.Add(result);

						start = nextStart;
					}
				}
				else
				{
					start++;
				}

            }while(searchMode <= 2);
			
			

            return results.ToArray();
        }
		
		
        /// <summary>
        /// Turns the runs from start into one n/w letter per run, ten per character (nine elements,
        /// then the gap as 'n'), stopping at the first block that cannot be classified. It then
        /// requires the start/stop pattern at offset 0 and maps each later nine-letter slice
        /// through the table until that pattern appears again. It returns the characters between
        /// them, or null if a slice is unknown, no closing pattern is found, or nothing lies
        /// between.
        /// </summary>
        private string _doDecode(ref ScanLine scanLine, int start, out int startResult){
			
            startResult = start;

            int dataLength = scanLine.Runs().Count;
            BarRun run;
            int narrowWidth = 0;
            const int charLength = 9;
            int wideWidth = 0;
            List<int> runWidths = new List<int>();
            string charBlockPattern = null;

            StringBuilder wipBuffer = new StringBuilder();

            for (int nextStart = start; nextStart < dataLength; nextStart++)
            {
                run = scanLine.Runs()[nextStart];

                // A block is classified either when nine widths are held, with the current run
                // treated as the gap after it, or when the line's last run completes a block that
                // has no gap.
                if (runWidths.Count == charLength || (runWidths.Count == (charLength - 1) && nextStart == dataLength - 1))
                {
                    if (runWidths.Count == (charLength - 1) && nextStart == dataLength - 1)
                    {
                        runWidths.Add(run.width);
                    }

                    //calc the character block height
                    this._CalcNarrowAndWideWidths(runWidths.ToArray(), out narrowWidth, out wideWidth);

                    // Narrow and wide widths come from each block alone, so a gradual change of
                    // bar width along the line is followed block by block. Any '-' rejects the
                    // block and ends the scan.
                    charBlockPattern = this._DemodulizeCharBlock(runWidths.ToArray(), narrowWidth, wideWidth);
                    
                    if (charBlockPattern.Length > 0 && charBlockPattern.IndexOf('-') == -1)
                    {
                        wipBuffer.Append(charBlockPattern);

                        if (runWidths.Count == charLength)
                        {
							// The gap must be at least half and under ten times the narrow width;
							// with narrow width 4, gaps of 2 to 39 pass. Storing it as 'n' keeps
							// every character at ten letters in the buffer.
							if (run.width >= (narrowWidth * 0.5) && run.width < (10 * narrowWidth))
							{
								wipBuffer.Append("n");
							}
                            else
                            {
                                break;
                            }

						}

                        // The gap run itself is not stored, so the next run begins the next block.
                        runWidths.Clear();

						charBlockPattern = null;
                    }
                    else{
                        
                        break;
                        
                    }   
                    

                }else{
                    
                    runWidths.Add(run.width);

                    
                }


            }

            string wipResult = wipBuffer.ToString();

            // The buffer must exceed the minimum characters plus start and stop at nine letters
            // each; with minimum 3, that is more than 45 letters.
            if (wipResult.Length > (this._minTokenLenThreshold + 2) * charLength)
            {

                string stopPattern = null;

                // The same pattern must open the buffer and later mark the end.
                stopPattern = (this._isTriOptic) ? StringTable.Get(1490753642) : StringTable.Get(1490753682);

                int posStart = wipResult.IndexOf(stopPattern);

                if (posStart == 0)
                    {
                        StringBuilder sb = new StringBuilder();
                        // Steps of ten skip each character's gap; reading starts at 10, past the
                        // opening pattern and its gap.
                        int incr = 10;

                        dataLength = wipResult.Length;

                        for (int i = posStart + incr; i < dataLength; i += incr)
                        {

                            // A trailing slice shorter than nine letters ends reading without a
                            // closing pattern, which yields null.
                            if (i + charLength > dataLength)
                            {
                                break;
                            }

                            string pattern = wipResult.Substring(i, charLength);
                            

                            if (this._CODE39_CODES_PATTERNS.ContainsKey(pattern))
                            {
                                if (pattern == stopPattern)
                                {
                                    if (sb.Length > 0)
                                    {
                                        // Resume point: start plus ten runs per character, start
                                        // and stop included, less the gap the stop lacks: the
                                        // light run after the symbol, so it is not decoded again.
                                        startResult = start + ((sb.Length + 2) * incr) - 1;
                                        return sb.ToString();
                                    }
                                    else
                                    {
                                        break;
                                    }
                                }
                                else
                                {
                                   sb.Append(this._CODE39_CODES_PATTERNS[pattern]);
                                }
                            }
                            else
                            {
                                return null;
                            }

                        }
					
                }
            }

            return null;

        }

      
        /// <summary>
        /// Replaces each shift character ('$', '%', '/', '+') together with its follower by the
        /// ASCII character whose table entry they equal; for example, "+A" gives 'a' (97) and "%U"
        /// gives code 0. An unmatched pair keeps the shift character, and the follower is then read
        /// normally; a trailing shift character is kept as is. Returns null when a positive minimum
        /// is set and the decoded text, which shrinks by one per pair, falls below it.
        /// </summary>
        private string _decodeFullAscii(string s)
        {

            StringBuilder sbRes = new StringBuilder();
            int len = s.Length;

            int chAsciiCode = 0;
            int i = 0;

            for (i = 0; i < len; i++)
            {

                char ch = s[i];

                if (ch == '%' || ch == '$' || ch == '/' || ch == '+')
                {

                    if (i + 1 < len)
                    {
                        // Array.IndexOf returns the first entry equal to the pair, and that
                        // entry's index is the ASCII code.
                        chAsciiCode = Array.IndexOf(this._FullAsciiSymbols, new string(new char[]{ch,s[i+1]}));

                        if (chAsciiCode > -1)
                        {
                            sbRes.Append((char)chAsciiCode);
                            i++;
                            continue;
                        }
                        else
                        {
                            sbRes.Append(ch);
                            continue;
                        }

                    }else{
                        sbRes.Append(ch);
                        continue;
                    }

                }
                else
                {
                    sbRes.Append(ch);
                }              

            }

            if (this._minTokenLenThreshold > 0)
            {
                if (sbRes.Length >= this._minTokenLenThreshold)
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
        /// Adds up the position of every non-'*' character within a StringTable character set,
        /// takes the sum mod 43 and returns the character at that position. Returns null for null
        /// or empty input, or when the indexing throws.
        /// </summary>
        private string _CalculateCheckDigitMod43(string s)
        {

            if (s != null && s.Length > 0)
            {

                int pos = 0;

                for (int i = 0; i < s.Length; i++)
                {
                    //skip the '*' start/stop character
                    if (s[i] != '*')
                    {
                        pos += StringTable.Get(1490753674).IndexOf(s[i]);
                    }
                }

                int modVal = pos % 43;
                
                try
                {

                    if (modVal > 42)
                    {
                        return "0";
                    }
                    else
                    {
                        return StringTable.Get(1490753674)[modVal].ToString();
                    }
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

        /// <summary>
        /// Fills the table with the nine-element pattern of each Code 39 character, start/stop
        /// '*' included, written as _DemodulizeCharBlock writes it ('n' narrow, 'w' wide).
        /// </summary>
        private void CONSTRUCT_CODE39_DECODER_PATTERNS(ref Dictionary<string, string> patterns)
        {
            const string characters = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ-. *$/+%";
            string[] elements = {
                "nnnwwnwnn", "wnnwnnnnw", "nnwwnnnnw", "wnwwnnnnn", "nnnwwnnnw",
                "wnnwwnnnn", "nnwwwnnnn", "nnnwnnwnw", "wnnwnnwnn", "nnwwnnwnn",
                "wnnnnwnnw", "nnwnnwnnw", "wnwnnwnnn", "nnnnwwnnw", "wnnnwwnnn",
                "nnwnwwnnn", "nnnnnwwnw", "wnnnnwwnn", "nnwnnwwnn", "nnnnwwwnn",
                "wnnnnnnww", "nnwnnnnww", "wnwnnnnwn", "nnnnwnnww", "wnnnwnnwn",
                "nnwnwnnwn", "nnnnnnwww", "wnnnnnwwn", "nnwnnnwwn", "nnnnwnwwn",
                "wwnnnnnnw", "nwwnnnnnw", "wwwnnnnnn", "nwnnwnnnw", "wwnnwnnnn",
                "nwwnwnnnn", "nwnnnnwnw", "wwnnnnwnn", "nwwnnnwnn", "nwnnwnwnn",
                "nwnwnwnnn", "nwnwnnnwn", "nwnnnwnwn", "nnnwnwnwn" };

            for (int i = 0; i < characters.Length; i++)
            {
                patterns.Add(elements[i], characters[i].ToString());
            }
        }

        /// <summary>
        /// Gives the narrow and the wide width of the character.
        /// </summary>
        private void _CalcNarrowAndWideWidths(int[] runs, out int narrowWidth, out int wideWidth)
        {
            ComputeThresholds(runs, out narrowWidth, out wideWidth);
        }

        /// <summary>
        /// One character per run: 'n' narrow, 'w' wide, '-' for neither.
        /// </summary>
        private string _DemodulizeCharBlock(int[] runs, int narrowWidth, int wideWidth)
        {
            // decodePattern writes '0' and '1'; they are renamed here to match the keys of the
            // pattern table.
            return decodePattern(runs, narrowWidth, wideWidth).Replace('0', 'n').Replace('1', 'w');
        }

        /// <summary>
        /// The full ASCII table: for each ASCII code, the shift character (given as dollar,
        /// percent, slash and plus) followed by a letter, or the character itself.
        /// </summary>
        internal static string[] BuildFullAsciiSymbols(string dollar, string percent, string slash, string plus)
        {
            string[] symbols = new string[128];
            for (int code = 0; code < 128; code++)
            {
                symbols[code] = ((char)code).ToString();
            }

            // Entries not overridden below, such as digits, capitals and space, stay a single
            // character, so they never equal a shifted key.
            symbols[0] = percent + "U";
            symbols[64] = percent + "V";
            symbols[96] = percent + "W";
            symbols[58] = slash + "Z";
            // The two sequences cover codes 1 to 26 and 97 to 122, the lower-case letters.
            for (int i = 0; i < 26; i++)
            {
                symbols[1 + i] = dollar + (char)('A' + i);
                symbols[97 + i] = plus + (char)('A' + i);
            }
            for (int i = 0; i < 15; i++)
            {
                // '-', '.' and the digits stand for themselves, so '/' is followed by 'O'.
                if (33 + i != 45 && 33 + i != 46)
                {
                    symbols[33 + i] = slash + (char)('A' + i);
                }
            }
            // Each step fills four runs of five codes: 27 to 31 from %A, 59 to 63 from %F, 91 to
            // 95 from %K and 123 to 127 from %P.
            for (int i = 0; i < 5; i++)
            {
                symbols[27 + i] = percent + (char)('A' + i);
                symbols[59 + i] = percent + (char)('F' + i);
                symbols[91 + i] = percent + (char)('K' + i);
                symbols[123 + i] = percent + (char)('P' + i);
            }

            return symbols;
        }

    }
