/// <summary>
/// Folds integers and object hashes into one int by multiplying the running hash by 33 and XOR-ing
/// in the next value. HashSequence and HashObjects fold whole arrays this way from a seed of 0.
/// CombineTwo through CombineFive build on one another, so CombineThree(a, b, c) equals
/// HashSequence over {a, b, c}. HashPair through HashQuint feed each argument's GetHashCode into
/// those combiners.
/// </summary>
sealed class HashCombiner {
    internal static System.Int32 HashSequence(System.Int32[] values) {
        System.Int32 hash = 0;
        {
            System.Int32 i = 0;
            while (i < values.Length) {
                // (hash << 5) + hash equals hash * 33; for an empty array the loop never runs and
                // 0 is returned.
                hash = (hash << 5) + hash;
                hash ^= values[i];
                i++;
            }
        }
        return hash;
    }

    /// <summary>
    /// Null maps to a fixed constant instead of throwing, and nested object arrays are hashed by
    /// their contents through HashObjects rather than by reference.
    /// </summary>
    static System.Int32 HashObject(System.Object value) {
        System.Int32 hash = 1642088727;
        if (value != null) {
            System.Object[] items = value as System.Object[];
            if (items != null) {
                hash = HashObjects(items);
            } else {
                hash = value.GetHashCode();
            }
        }
        return hash;
    }

    internal static System.Int32 HashObjects(System.Object[] values) {
        System.Int32 hash = 0;
        {
            System.Int32 i = 0;
            while (i < values.Length) {
                hash = (hash << 5) + hash;
                hash ^= HashObject(values[i]);
                i++;
            }
        }
        return hash;
    }

    internal static System.Int32 CombineTwo(System.Int32 first, System.Int32 second) {
        // + binds tighter than ^, so this is (first * 33) ^ second; CombineTwo(1, 2) is 33 ^ 2 =
        // 35, and CombineThree(1, 2, 3) is 1155 ^ 3 = 1152.
        return (first << 5) + first ^ second;
    }

    internal static System.Int32 CombineThree(System.Int32 first, System.Int32 second, System.Int32 third) {
        System.Int32 hash = CombineTwo(first, second);
        return (hash << 5) + hash ^ third;
    }

    internal static System.Int32 CombineFour(System.Int32 first, System.Int32 second, System.Int32 third, System.Int32 fourth) {
        System.Int32 hash = CombineThree(first, second, third);
        return (hash << 5) + hash ^ fourth;
    }

    internal static System.Int32 CombineFive(System.Int32 first, System.Int32 second, System.Int32 third, System.Int32 fourth, System.Int32 fifth) {
        System.Int32 hash = CombineFour(first, second, third, fourth);
        return (hash << 5) + hash ^ fifth;
    }

    /// <summary>
    /// GetHashCode is called directly, so every argument must be non-null; HashObject is the path
    /// that tolerates null.
    /// </summary>
    internal static System.Int32 HashPair(System.Object first, System.Object second) {
        return CombineTwo(first.GetHashCode(), second.GetHashCode());
    }

    internal static System.Int32 HashTriple(System.Object first, System.Object second, System.Object third) {
        return CombineThree(first.GetHashCode(), second.GetHashCode(), third.GetHashCode());
    }

    internal static System.Int32 HashQuad(System.Object first, System.Object second, System.Object third, System.Object fourth) {
        return CombineFour(first.GetHashCode(), second.GetHashCode(), third.GetHashCode(), fourth.GetHashCode());
    }

    internal static System.Int32 HashQuint(System.Object first, System.Object second, System.Object third, System.Object fourth, System.Object fifth) {
        return CombineFive(first.GetHashCode(), second.GetHashCode(), third.GetHashCode(), fourth.GetHashCode(), fifth.GetHashCode());
    }
}
