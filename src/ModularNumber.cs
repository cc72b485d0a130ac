/// <summary>
/// The big unsigned integer SignatureVerifier computes with; the arithmetic is
/// System.Numerics.BigInteger's. Bytes are read least significant first.
/// </summary>
sealed class ModularNumber {
    readonly System.Numerics.BigInteger value;

    ModularNumber(System.Numerics.BigInteger value) {
        this.value = value;
    }

    public ModularNumber(System.Byte[] bytes) {
        // The extra high byte stays 0, so BigInteger's little-endian two's-complement reading
        // never sees a sign bit. For example {0xFF} alone reads as -1, but {0xFF, 0x00} reads as
        // 255. An empty array gives 0.
        System.Byte[] unsigned = new System.Byte[bytes.Length + 1];
        System.Array.Copy(bytes, unsigned, bytes.Length);
        value = new System.Numerics.BigInteger(unsigned);
    }

    public static implicit operator ModularNumber(System.Int32 number) {
        // The int converts implicitly to BigInteger, so this calls the private constructor, and
        // negative ints stay negative.
        return new ModularNumber(number);
    }

    public static System.Boolean operator <(ModularNumber left, ModularNumber right) {
        return left.value < right.value;
    }

    public static System.Boolean operator >(ModularNumber left, ModularNumber right) {
        return left.value > right.value;
    }

    public static ModularNumber operator *(ModularNumber left, ModularNumber right) {
        return new ModularNumber(left.value * right.value);
    }

    public static ModularNumber operator %(ModularNumber left, ModularNumber right) {
        return new ModularNumber(left.value % right.value);
    }

    public static ModularNumber operator +(ModularNumber left, ModularNumber right) {
        return new ModularNumber(left.value + right.value);
    }

    /// <summary>
    /// Compares by value. Both operands must be non-null, because each operator reads value from
    /// both without a check.
    /// </summary>
    public static System.Boolean operator ==(ModularNumber left, ModularNumber right) {
        return left.value == right.value;
    }

    public static System.Boolean operator !=(ModularNumber left, ModularNumber right) {
        return left.value != right.value;
    }

    /// <summary>
    /// This number raised to exponent, modulo modulus.
    /// </summary>
    public ModularNumber cb(ModularNumber exponent, ModularNumber modulus) {
        // BigInteger.ModPow throws DivideByZeroException for a zero modulus and
        // ArgumentOutOfRangeException for a negative exponent.
        return new ModularNumber(System.Numerics.BigInteger.ModPow(value, exponent.value, modulus.value));
    }
}
