/*
 * Decides whether a license text and its signature fail validation by verifying the signature with
 * three key arrays, then rejecting any embedded date older than 30 days. Ages are measured from
 * the UTC time that the static constructor records once, not from the time of the call. The same
 * constructor seeds a shared Random, which Scramble uses to pick where it edits a string.
 */
using System;
using System.Text;
using Neodynamic.SDK.BarcodeReader;

internal sealed class LicenseChecker {
    static LicenseChecker() {
        nowTicks = 0;

        KeyOne = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
                                         0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

        KeyTwo = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
                                         0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

        KeyThree = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 
                                        0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

        DateTime now = DateTime.Now;
        // The seed is only the millisecond part of the clock, so it ranges from 0 to 999.
        random = new Random(now.Millisecond);

        DateTime utcNow = DateTime.UtcNow;
        nowTicks = utcNow.Ticks;
    }

    private static long nowTicks;
    internal static byte[] KeyOne;
    internal static byte[] KeyTwo;
    internal static byte[] KeyThree;
    private static Random random;

    /// <summary>
    /// Returns true when validation fails and false when it passes; the key arrays come from the
    /// caller, not the static fields.
    /// </summary>
    internal static bool CheckLicense(string licenseText, string signature, byte[] keyOne, byte[] keyTwo, byte[] keyThree) {
        string text = licenseText;
        string signatureText = signature;
        if (text != null && signatureText != null) {

            text = text.Trim();
            signatureText = signatureText.Trim();
            // Input that is blank after trimming counts as a failure.
            if (text.Length == 0 || signatureText.Length == 0) {
                return true;
            }

            try {
                SignatureVerifier verifier = new SignatureVerifier(keyOne, keyTwo, keyThree);
                // The text is signed as UTF-16 bytes, and the signature arrives Base32-encoded.
                bool invalid = !verifier.VerifySignature(Encoding.Unicode.GetBytes(text), Base32Decoder.DecodeBase32(signatureText));
                if (!invalid) {
                    int dateIndex = text.IndexOf(EncodedStrings.ValueSecond);

                    // If the marker is missing, or sits at index 0, the date check is skipped and
                    // the signature result stands.
                    if (dateIndex > 0) {
                        try {
                            long ticks = ParseDigits(text, dateIndex + 8);
                            // A date 31 days before nowTicks gives 31 and fails; exactly 30 days
                            // passes.
                            if (DaysSince(ticks) > 30) {
                                invalid = true;
                            }


                        } catch {
                            //failed to parse a valid date
                            invalid = true;
                        }

                    }
                }
                return invalid;
            } catch {
                // Any exception from decoding or verification is treated as a failure.
                return true;
            }

        } else {
            return true;
        }
    }


    internal static int DaysSince(long ticks) {
        long elapsed = nowTicks - ticks;
        // A day is 864,000,000,000 ticks; integer division truncates, so future ticks give zero or
        // a negative count.
        return (int)(elapsed / (10000L * 1000 * 60 * 60 * 24));
    }


    internal static string Scramble(string text) {
        int position = random.Next(0, text.Length);
        StringBuilder builder = new StringBuilder(text);
        builder.Insert(position, StringTable.Get(1490754741));
        // This removes the character right after the first inserted character; when the inserted
        // string is one character long, that is the character it displaced.
        builder.Remove(position + 1, 1);

        return builder.ToString();
    }

    private static long ParseDigits(string text, int startIndex) {

        long result = 0;
        StringBuilder digits = new StringBuilder();
        byte character = 0;

        // Every digit through to the end of the text is joined, so digits on both sides of a gap
        // form one number.
        for (int index = startIndex; index < text.Length; index++) {
            character = (byte)text[index];
            if (character >= 48 && character <= 57) {
                digits.Append(text[index]);
            }
        }

        if (digits.Length > 0) {
            return long.Parse(digits.ToString());
        }

        // Zero ticks make DaysSince very large, so a date with no digits fails the check.
        return result;
    }


}
