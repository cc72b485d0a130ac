/// <summary>
/// Checks a signature against data using a prime, a generator and a public key fixed at
/// construction. VerifySignature splits the signature into halves r and s, range-checks both
/// against the prime, and compares two values built with ModularNumber.cb and Mod.
/// </summary>
sealed class SignatureVerifier {
    ModularNumber prime;

    ModularNumber generator;

    ModularNumber publicKey;

    public SignatureVerifier(System.Byte[] prime, System.Byte[] generator, System.Byte[] publicKey) {
        this.prime = new ModularNumber(prime);
        this.generator = new ModularNumber(generator);
        this.publicKey = new ModularNumber(publicKey);
    }

    public System.Boolean VerifySignature(System.Byte[] data, System.Byte[] signature) {
        // Integer division means the last byte of an odd-length signature goes into neither half.
        System.Int32 half = signature.Length / 2;
        System.Byte[] firstBytes = new System.Byte[half];
        System.Array.Copy(signature, 0, firstBytes, 0, firstBytes.Length);
        System.Byte[] secondBytes = new System.Byte[half];
        System.Array.Copy(signature, half, secondBytes, 0, secondBytes.Length);
        ModularNumber r = new ModularNumber(firstBytes);
        ModularNumber s = new ModularNumber(secondBytes);
        // Both r and s must lie strictly between 0 and the prime; anything else fails before any
        // further arithmetic.
        if (!((ModularNumber)0 < r && r < prime) || !((ModularNumber)0 < s && s < prime)) {
            return false;
        }
        ModularNumber left = Mod(publicKey.cb(r, prime) * r.cb(s, prime), prime);
        ModularNumber right = generator.cb(new ModularNumber(data), prime);
        return left == right;
    }
    ModularNumber Mod(ModularNumber value, ModularNumber modulus) {
        ModularNumber result = value % modulus;
        // A negative remainder is raised by one modulus, so the product is compared in its
        // non-negative form.
        if (result < (ModularNumber)0) {
            result += modulus;
        }
        return result;
    }
}
