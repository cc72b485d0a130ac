/*
 * Finds UPC-E symbols on a scan line of bar and space runs. Decode walks the runs in one or two
 * polarity modes and asks _doDecode for a fixed 33-run layout: a three-run guard, six four-run
 * digits each read as L or G through _demodulizeCharBlock, and a six-run closing guard. The L/G
 * sequence, looked up in the two parity tables, yields both the number system (0 or 1) and the
 * check digit. The check digit that _expandUpcE computes for the UPC-A form must agree with it.
 * Output format follows hints stored in fields at each Decode call.
 */
using System.Collections.Generic;
using System.Text;
using Neodynamic.SDK.BarcodeReader;

    internal sealed class UpcEDecoder : BarcodeDecoder
    {
        /// <summary>
        /// Maps a digit pattern to its digit, one table per parity set. The StringTable keys must
        /// match what _demodulizeCharBlock returns for a digit.
        /// </summary>
        private Dictionary<string, char> _L_CODES_PATTERNS = new Dictionary<string, char>();
        private Dictionary<string, char> _G_CODES_PATTERNS = new Dictionary<string, char>();
        /// <summary>
        /// Keyed by a symbol's six-letter L/G sequence; the value is the check digit, and the table
        /// that holds the key gives the number system.
        /// </summary>
        private Dictionary<string, char> _NUMBER_SYSTEM_1_PARITIES = new Dictionary<string, char>();
        private Dictionary<string, char> _NUMBER_SYSTEM_0_PARITIES = new Dictionary<string, char>();
        
        /// <summary>
        /// These three are overwritten from the hints on every Decode call.
        /// </summary>
        private bool _convertToUpcA = false;
        private bool _transmitChecksum = true;
        private bool _transmitLeadZeroOnUpcE = true;
        /// <summary>
        /// When set, Decode returns after its first accepted symbol.
        /// </summary>
        private bool _stopOnFirstDecode;

        public UpcEDecoder(bool stopOnFirstDecode)
        {
            this._stopOnFirstDecode = stopOnFirstDecode;

            _L_CODES_PATTERNS.Add(StringTable.Get(1490748234), '0');
            _L_CODES_PATTERNS.Add(StringTable.Get(1490748341), '1');
            _L_CODES_PATTERNS.Add(StringTable.Get(1490748320), '2');
            _L_CODES_PATTERNS.Add(StringTable.Get(1490748331), '3');
            _L_CODES_PATTERNS.Add(StringTable.Get(1490748310), '4');
            _L_CODES_PATTERNS.Add(StringTable.Get(1490748289), '5');
            _L_CODES_PATTERNS.Add(StringTable.Get(1490748300), '6');
            _L_CODES_PATTERNS.Add(StringTable.Get(1490748407), '7');
            _L_CODES_PATTERNS.Add(StringTable.Get(1490748386), '8');
            _L_CODES_PATTERNS.Add(StringTable.Get(1490748397), '9');

            _G_CODES_PATTERNS.Add(StringTable.Get(1490748376), '0');
            _G_CODES_PATTERNS.Add(StringTable.Get(1490748355), '1');
            _G_CODES_PATTERNS.Add(StringTable.Get(1490748366), '2');
            _G_CODES_PATTERNS.Add(StringTable.Get(1490747449), '3');
            _G_CODES_PATTERNS.Add(StringTable.Get(1490747428), '4');
            _G_CODES_PATTERNS.Add(StringTable.Get(1490747439), '5');
            _G_CODES_PATTERNS.Add(StringTable.Get(1490747418), '6');
            _G_CODES_PATTERNS.Add(StringTable.Get(1490747397), '7');
            _G_CODES_PATTERNS.Add(StringTable.Get(1490747504), '8');
            _G_CODES_PATTERNS.Add(StringTable.Get(1490747515), '9');

            _NUMBER_SYSTEM_0_PARITIES.Add(StringTable.Get(1490751435), '0');
            _NUMBER_SYSTEM_0_PARITIES.Add(StringTable.Get(1490750520), '1');
            _NUMBER_SYSTEM_0_PARITIES.Add(StringTable.Get(1490750501), '2');
            _NUMBER_SYSTEM_0_PARITIES.Add(StringTable.Get(1490750482), '3');
            _NUMBER_SYSTEM_0_PARITIES.Add(StringTable.Get(1490750495), '4');
            _NUMBER_SYSTEM_0_PARITIES.Add(StringTable.Get(1490750476), '5');
            _NUMBER_SYSTEM_0_PARITIES.Add(StringTable.Get(1490750585), '6');
            _NUMBER_SYSTEM_0_PARITIES.Add(StringTable.Get(1490750566), '7');
            _NUMBER_SYSTEM_0_PARITIES.Add(StringTable.Get(1490750547), '8');
            _NUMBER_SYSTEM_0_PARITIES.Add(StringTable.Get(1490750528), '9');

            _NUMBER_SYSTEM_1_PARITIES.Add(StringTable.Get(1490750541), '0');
            _NUMBER_SYSTEM_1_PARITIES.Add(StringTable.Get(1490747475), '1');
            _NUMBER_SYSTEM_1_PARITIES.Add(StringTable.Get(1490747456), '2');
            _NUMBER_SYSTEM_1_PARITIES.Add(StringTable.Get(1490747469), '3');
            _NUMBER_SYSTEM_1_PARITIES.Add(StringTable.Get(1490747578), '4');
            _NUMBER_SYSTEM_1_PARITIES.Add(StringTable.Get(1490747559), '5');
            _NUMBER_SYSTEM_1_PARITIES.Add(StringTable.Get(1490747540), '6');
            _NUMBER_SYSTEM_1_PARITIES.Add(StringTable.Get(1490747521), '7');
            _NUMBER_SYSTEM_1_PARITIES.Add(StringTable.Get(1490747534), '8');
            _NUMBER_SYSTEM_1_PARITIES.Add(StringTable.Get(1490747643), '9');
        }
		
		internal override string[] Decode(ScanLine scanLine, byte[] options, BarcodeReaderHints hints, out Symbology symbology) {
			
			symbology = Symbology.UpcE;

			this._transmitChecksum = hints.EanUpcTransmitChecksum;
			this._convertToUpcA = hints.EanUpcConvertUpcEtoUpcA;
			this._transmitLeadZeroOnUpcE = hints.EanUpcTransmitLeadZeroOnUpcE;
            
            List<string> results = new List<string>();

			int blackRunCount = 0;
            BarRun run;
            int start = 0;
            string result;
            int leftStart = 0;
			string parityPattern;
            char prefix = '0';
            byte searchMode = 1;
            int searchModesLength = options.Length;

            if(searchModesLength == 1)
                searchMode = options[0];
            
            if(searchMode == 1 && scanLine.IsInverted())
                scanLine.Invert();
            else if(searchMode == 2 && !scanLine.IsInverted())
                scanLine.Invert();

            do{
                // NextRunAfter moves start through its out parameter, so each attempt begins at
                // the run it returns.
                run = scanLine.NextRunAfter(start, out blackRunCount, out start);

                // With no further run or fewer than 16 dark runs left, the current mode is
                // exhausted; the second mode is tried only when two modes were requested.
                if(run.startPosition == -1 || blackRunCount < 16)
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
                
                result = _doDecode(ref scanLine, start, out leftStart, out parityPattern);

                // Only a six-digit result is considered; parityPattern then holds six letters.
                if(result != null && result.Length == 6)
                {
                    // The system 0 table is consulted first; a sequence found in neither table
                    // gives '-', and the candidate is dropped.
                    if(_NUMBER_SYSTEM_0_PARITIES.ContainsKey(parityPattern))
                        prefix = '0';
                    else if(_NUMBER_SYSTEM_1_PARITIES.ContainsKey(parityPattern))
                        prefix = '1';
                    else
                        prefix = '-';
                    
                    if(prefix == '0' || prefix == '1')
                    {
						char checksum;

                        if(prefix == '0')
                            checksum = _NUMBER_SYSTEM_0_PARITIES[parityPattern];
                        else
                            checksum = _NUMBER_SYSTEM_1_PARITIES[parityPattern];

                        string expandedResult = _expandUpcE(result, prefix);

						// For example, digits 123450 with number system 0 expand to 012000003455,
						// so the symbol is accepted only if its parity sequence maps to check
						// digit 5.
						if(expandedResult != null && expandedResult[11] == checksum)
						{
							// With conversion, the output is the 12-digit UPC-A form or its first
							// 11 digits. Otherwise it is the six digits, optionally led by the
							// number system and followed by the check digit; with both options on,
							// the example above gives 01234505.
							if(this._convertToUpcA)
							{
								if(this._transmitChecksum)
									result = expandedResult;
								else
									result = expandedResult.Substring(0, 11);
							}
							else
							{
								if(this._transmitLeadZeroOnUpcE)
									result = prefix + result;

								if(this._transmitChecksum)
									result += checksum;
							}

							// When stopOnFirstDecode is set the first match ends the scan;
							// otherwise it resumes right after the matched end guard.
							results.Add(result);
							if(this._stopOnFirstDecode)
								break;
							start = leftStart;
							continue;
						}
                        
                    }
                }
                
                // A failed candidate moves on by one run.
                start++;

            }while(searchMode <= 2);


            return results.ToArray();
        }

        /// <summary>
        /// Reads exactly 33 runs from start: three guard runs, six digits of four runs each, and
        /// six closing runs. It returns null as soon as a guard or digit fails. On success it
        /// returns the digits, parity holds each digit's L or G, and startResult is start + 33, the
        /// run after the closing guard.
        /// </summary>
        private string _doDecode(ref ScanLine scanLine, int start, out int startResult, out string parity){

            startResult = start;
            parity = null;

            int dataLength = scanLine.Runs().Count;

            // 3 + 6 × 4 + 6 = 33 runs must remain, so the fixed indexing below stays inside the
            // run list.
            if (start + 33 > dataLength)
            {
                return null;
            }
						
			List<int> runWidths = new List<int>();
            string charBlockCurEncoded = null;

            StringBuilder charInstr = new StringBuilder();

            int nextStart = start;

            //leftStart
			runWidths.Add(scanLine.Runs()[nextStart].width);
			nextStart++;
			runWidths.Add(scanLine.Runs()[nextStart].width);
            nextStart++;
            runWidths.Add(scanLine.Runs()[nextStart].width);
            nextStart++;


            // For three runs, _demodulizeCharBlock returns the marker "111111" when they total at
            // most six modules, so this test only bounds the guard's width.
            charBlockCurEncoded = _demodulizeCharBlock(runWidths.ToArray());

            if (charBlockCurEncoded != "111111")
            {
                return null;
            }

            runWidths.Clear();

            for (int i = 1; i <= 6; i++)
            {
                //leftPart
				charBlockCurEncoded = _readDigitPattern(ref scanLine, nextStart);
				nextStart += 4;

				if (_L_CODES_PATTERNS.ContainsKey(charBlockCurEncoded))
				{
					charInstr.Append(_L_CODES_PATTERNS[charBlockCurEncoded]);
                    // parity starts as null; C# concatenation treats null as empty, giving "L" on
                    // the first digit.
                    parity += "L";
				}
				else if (_G_CODES_PATTERNS.ContainsKey(charBlockCurEncoded))
				{
                    charInstr.Append(_G_CODES_PATTERNS[charBlockCurEncoded]);
                    parity += "G";
				}
				else
				{
					return null;
				}

                runWidths.Clear();
			}


            //rightStart
			runWidths.Add(scanLine.Runs()[nextStart].width);
			nextStart++;
			runWidths.Add(scanLine.Runs()[nextStart].width);
			nextStart++;
			runWidths.Add(scanLine.Runs()[nextStart].width);
			nextStart++;
            runWidths.Add(scanLine.Runs()[nextStart].width);
            nextStart++;
            runWidths.Add(scanLine.Runs()[nextStart].width);
            nextStart++;
            runWidths.Add(scanLine.Runs()[nextStart].width);
            nextStart++;

            charBlockCurEncoded = _demodulizeCharBlock(runWidths.ToArray());

            // Six runs give "161111" when they total at most twelve modules, which is the test for
            // the closing guard.
            if (charBlockCurEncoded != "161111")
            {
                return null;
            }

            runWidths.Clear();

            startResult = nextStart;

            return charInstr.ToString();

        }

        /// <summary>
        /// Converts run widths to module counts. The unit is 1 when the widths already equal the
        /// expected total: three or six one-module guard runs, or a seven-module digit of four
        /// runs. Otherwise it is the mean run width for guards and a seventh of the total for
        /// digits. Each count is rounded, with 0 raised to 1. Guards collapse to fixed markers, and
        /// a digit whose counts total eight has one count lowered.
        /// </summary>
        private string _demodulizeCharBlock(int[] runWidths)
        {
			int modulesLength = 0;
			int runCount = runWidths.Length;
			bool is3or6Modules = runCount == 3 || runCount == 6;

            for (int i = 0; i < runCount; i++)
            {
                modulesLength += runWidths[i];
            }

			decimal unit = 0;

			if ((modulesLength == 3 && runCount == 3) || (modulesLength == 6 && runCount == 6) || (modulesLength == 7 && runCount == 4))
			{
				unit = 1;
			}
			else if (is3or6Modules)
			{
				unit = (decimal)modulesLength / runCount;
			}
			else
			{
				unit = (decimal)modulesLength / 7;
			}

            StringBuilder s = new StringBuilder();
            int nn = 0;

            for (int i = 0; i < runCount; i++)
            {
                nn = (int)NumberUtil.RoundToDecimals((decimal)runWidths[i] / unit, 0);

                if (nn == 0)
                {
					nn = 1;
                }

                s.Append(nn);
            }

			modulesLength = 0;
            runCount = s.Length;

			for (int i = 0; i < runCount; i++)
			{
				modulesLength += (byte)s[i] - 48;
			}

			if (is3or6Modules)
			{
				// These markers are not real module counts. Any other guard total falls through
				// and returns the counts, which match neither marker.
				if (runWidths.Length == 3 && modulesLength <= 6)
				{
                    return "111111";
				}
				
				if (runWidths.Length == 6 && modulesLength <= 12)
				{
                    return "161111";
				}
			}
			else
			{
				// A digit that rounds to eight modules has one count too many, and the element
				// farther from its rounded value is lowered. With unit 10 and widths 17, 26, 16
				// and 11, the counts read 2321; the first '2' is 0.3 off and the '3' is 0.4 off,
				// so the '3' becomes '2', giving 2221. Only the first '2', '3' and '4' are
				// considered, and a 2-and-4 pair is tried first.
				if (runWidths.Length == 4 && modulesLength == 8)
				{
					int positionOf2 = TextSearch.IndexOfChar(s, '2');
					int positionOf3 = TextSearch.IndexOfChar(s, '3');
					int positionOf4 = TextSearch.IndexOfChar(s, '4');

					if (positionOf2 > -1 && positionOf4 > -1)
					{
						decimal diff2 = (decimal)runWidths[positionOf2] / unit - 2;
						decimal diff4 = (decimal)runWidths[positionOf4] / unit - 4;

						if (diff2 < 0)
							diff2 *= -1;

						if (diff4 < 0)
							diff4 *= -1;

						if (diff4 > diff2)
						{
							s[positionOf4] = '3';
						}
						else
						{
							s[positionOf2] = '1';
						}
					}
					else if (positionOf2 > -1 && positionOf3 > -1)
					{
						decimal diff2 = (decimal)runWidths[positionOf2] / unit - 2;
						decimal diff3 = (decimal)runWidths[positionOf3] / unit - 3;

						if (diff2 < 0)
							diff2 *= -1;

						if (diff3 < 0)
							diff3 *= -1;

						if (diff3 > diff2)
						{
							s[positionOf3] = '2';
						}
						else
						{
							s[positionOf2] = '1';
						}
					}

				}
			}


            return s.ToString();

        }
		
		/// <summary>
		/// Reads the four runs of one digit from start; the caller advances by four.
		/// </summary>
		private string _readDigitPattern(ref ScanLine scanLine, int start)
        {
			int[] runWidths = new int[4];

			for (int i = 0; i < 4; i++)
			{
				runWidths[i] = scanLine.Runs()[start + i].width;
			}

            return _demodulizeCharBlock(runWidths);
        }

        /// <summary>
        /// From the right, odd positions are weighted 3 and even positions 1, and the check digit
        /// is what brings the sum to a multiple of 10. For 01200000345 the odd and even sums are 10
        /// and 5, giving 35, so the check digit is 5.
        /// </summary>
        private char _getCheckSumCharacter(string s)
        {
            int evenSum = 0;
            int oddSum = 0;
            bool isOdd = true;

            for (int i = s.Length - 1; i >= 0; i--)
            {
                if (isOdd)
                {
                    oddSum += (byte)s[i] - 48;
                }
                else
                {
                    evenSum += (byte)s[i] - 48;
                }

                isOdd = !isOdd;
            }

            int sum = oddSum * 3 + evenSum;
            int checkDigit = sum % 10;
            if (checkDigit != 0)
            {
                checkDigit = 10 - checkDigit;
            }

            return (char)(48 + checkDigit);
        }

        /// <summary>
        /// Expands six UPC-E digits, after the number system digit, to the 11 UPC-A digits plus
        /// check digit, using the last UPC-E digit to choose the layout; returns null unless the
        /// input has exactly six characters.
        /// </summary>
        private string _expandUpcE(string upce, char numberSystem)
        {
            string code = null;

            if (upce != null)
            {
                if (upce.Length == 6)
                    code = upce;
            }

            if (code == null)
            {
                return null;
            }

            string expanded = numberSystem.ToString();

            // Last digit 0 to 2: it becomes the third UPC-A digit after the first two, followed by
            // four zeros and the remaining three digits.
            if (code[5] == '0' || code[5] == '1' || code[5] == '2')
            {

                expanded += code.Substring(0, 2) + code[5] + "0000" + code.Substring(2, 3);
                expanded += this._getCheckSumCharacter(expanded).ToString();
            }
            else if (code[5] == '3')
            {

                // Last digit 3: the first three digits, five zeros, then digits four and five; for
                // example, 123453 with system 0 gives 01230000045 before the check digit.
                expanded += code.Substring(0, 3) + "00000" + code.Substring(3, 2);
                expanded += this._getCheckSumCharacter(expanded).ToString();
            }
            else if (code[5] == '4')
            {

                // Last digit 4: the first four digits, five zeros, then the fifth digit.
                expanded += code.Substring(0, 4) + "00000" + code[4];
                expanded += this._getCheckSumCharacter(expanded).ToString();
            }
            else
            {
                // Last digit 5 to 9: the first five digits, four zeros, then the last digit
                // itself.
                expanded += code.Substring(0, 5) + "0000" + code[5];
                expanded += this._getCheckSumCharacter(expanded).ToString();
            }

            return expanded;
        }

    }
