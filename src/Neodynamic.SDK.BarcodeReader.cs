/// <summary>
/// Holds decoding and numeric helpers: four strings read from a string table when the type
/// initializes, a decoder that packs five bits per character into bytes with the low bits first,
/// and routines that round decimals half away from zero and parse ASCII digit strings.
/// </summary>
internal sealed class EncodedStrings
{
    internal static readonly string ValueFirst = StringTable.Get(1490747778);
    internal static readonly string ValueSecond = StringTable.Get(1490747897);
    internal static readonly string ValueThird = StringTable.Get(1490747879);
    internal static readonly string ValueFourth = StringTable.Get(1490747852);
}
internal sealed class Base32Decoder
{
    private static string alphabet = StringTable.Get(1490753153);
    public static byte[] DecodeBase32(string text)
    {
        // Output length is floor(chars*5/8), so eight characters give five bytes and leftover bits
        // are dropped.
        int length = text.Length * 5 / 8;
        byte[] result = new byte[length];
        text = text.ToUpper();
        if (text.Length<3)
        {
            result[0] = (byte)(alphabet.IndexOf(text[0])|alphabet.IndexOf(text[1])<<5);
            return result;
        }
        int buffer = alphabet.IndexOf(text[0])|alphabet.IndexOf(text[1])<<5;
        int charIndex;
        int bitCount =10;
        charIndex =2;
        for (int byteIndex =0;byteIndex<result.Length;byteIndex++){
            result[byteIndex]=(byte)buffer;
            buffer>>=8;
            bitCount-=8;
            // After each byte, characters are shifted in above the bits still buffered until at
            // least eight are held or the input ends.
            for (;bitCount<8&&charIndex<text.Length;bitCount+=5){
                buffer|=alphabet.IndexOf(text[charIndex++])<<bitCount;
            }
        }
        return result;
    }
}
internal sealed class NumberUtil
{
    internal static decimal RoundToDecimals(decimal value, int decimals)
    {
        decimal factor = System.Convert.ToDecimal(System.Math.Pow(10d, decimals));
        int sign = System.Math.Sign(value);
        // Adds a signed 0.5 and then truncates: 2.345 at two decimals gives 234.5+0.5=235, so
        // 2.35, and -2.345 gives -2.35.
        return decimal.Truncate(value*factor+new decimal(5, 0, 0, false, (byte)1)*(decimal)sign)/factor;
    }
    internal static int CharToDigit(char c)
    {
        byte code = (byte)c;
        if (code>= 48)
        {
            if (code<= 57)
            {
                return code-48;
            }
        }

        throw new System.ArgumentOutOfRangeException();
    }
    internal static int ParseDigits(string digits)
    {
        int length = digits.Length;
        int multiplier =10;
        int result = CharToDigit(digits[length-1]);
        // Works from the rightmost digit with a growing power of ten, so "407" gives
        // 7+0*10+4*100=407.
        for (int index=length-2;index>=0;index--)
        {
            result+=CharToDigit(digits[index])*multiplier;
            multiplier*=10;
        }

        return result;
    }
}
