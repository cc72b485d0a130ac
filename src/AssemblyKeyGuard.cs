/*
 * Derives a 64-bit value from the executing assembly's identity and from the metadata tokens of
 * its own nested types, and keeps it only in encrypted form in one shared TeaCipher instance.
 * ComputeAssemblyKey first checks that the calling assembly and the stack frame three levels up
 * both belong to this assembly. It then decrypts the cached value under a lock, and when that
 * yields zero it rebuilds the key from the public key token, the simple name and two token-derived
 * ints, hashes those bytes and stores the result back encrypted. The Seed classes form a call
 * chain that ends in ComputeSeed5, each step folding type tokens through the HashMixer functions,
 * so metadata changes that shift these tokens change the key. Callers that fail the checks get 0
 * from ComputeAssemblyKey, while TeaCipher's methods return a fixed value or do nothing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;

internal static class AssemblyKeyGuard
{
  /// <summary>
  /// Holds the derived key only as two encrypted ints. It is also the lock object, so each decrypt,
  /// derive and encrypt sequence in ComputeAssemblyKey runs on one thread at a time.
  /// </summary>
  private static AssemblyKeyGuard.TeaCipher cachedKey = new AssemblyKeyGuard.TeaCipher();

  /// <summary>
  /// NoInlining keeps this method as its own stack frame, which CheckCallerFrame relies on when it
  /// counts three frames up. Both the calling-assembly check and the frame check must pass,
  /// otherwise the result is 0.
  /// </summary>
  [MethodImpl(MethodImplOptions.NoInlining)]
  internal static long ComputeAssemblyKey()
  {
    long key;
    if (Assembly.GetCallingAssembly() != typeof (AssemblyKeyGuard).Assembly || !AssemblyKeyGuard.IsTrustedCaller())
      return 0;
    lock (AssemblyKeyGuard.cachedKey)
    {
      // Zero from Decrypt is the signal to rebuild, and any other value is returned unchanged.
      key = AssemblyKeyGuard.cachedKey.Decrypt();
      if (key == 0L)
      {
        Assembly executingAssembly = Assembly.GetExecutingAssembly();
        List<byte> byteList = new List<byte>();
        AssemblyName assemblyName;
        try
        {
          // If GetName throws, an AssemblyName is parsed from FullName, so the name and token
          // still come from the same assembly identity.
          assemblyName = executingAssembly.GetName();
        }
        catch
        {
          assemblyName = new AssemblyName(executingAssembly.FullName);
        }
        byte[] publicKeyToken = assemblyName.GetPublicKeyToken();
        // An empty token is treated the same as null, so neither case adds bytes to the input.
        if (publicKeyToken != null && publicKeyToken.Length == 0)
          publicKeyToken = null;
        if (publicKeyToken != null)
          byteList.AddRange(publicKeyToken);
        // Encoding.Unicode writes the name as UTF-16 little-endian, two bytes per character.
        byteList.AddRange(Encoding.Unicode.GetBytes(assemblyName.Name));
        int typeToken = AssemblyKeyGuard.GetTypeToken(typeof (AssemblyKeyGuard));
        int seed = AssemblyKeyGuard.Seed1Hash.ComputeSeed1();
        // The eight bytes interleave the two ints in a fixed order: token bits 24-31, seed 16-23,
        // token 8-15, seed 0-7, token 16-23, seed 8-15, token 0-7, seed 24-31. Changing this order
        // changes the key.
        byteList.Add((byte) (typeToken >> 24));
        byteList.Add((byte) (seed >> 16));
        byteList.Add((byte) (typeToken >> 8));
        byteList.Add((byte) seed);
        byteList.Add((byte) (typeToken >> 16));
        byteList.Add((byte) (seed >> 8));
        byteList.Add((byte) typeToken);
        byteList.Add((byte) (seed >> 24));
        int count = byteList.Count;
        ulong hash = 0;
        // Each byte is added and then mixed with a left shift-add and a right shift-xor. The list
        // entry is set to zero once it has been consumed.
        for (int index = 0; index != count; ++index)
        {
          hash += byteList[index];
          hash += hash << 20;
          hash ^= hash >> 12;
          byteList[index] = 0;
        }
        // Three final shift steps spread the last bytes' influence across the 64 bits before the
        // cast to long and the XOR with a fixed constant.
        hash += hash << 6;
        hash ^= hash >> 22;
        hash += hash << 30;
        key = (long) hash;
        key ^= -8734195679298205373L;
        // Only the encrypted form is kept, so a later call decrypts it instead of hashing again.
        AssemblyKeyGuard.cachedKey.Encrypt(key);
      }
      return key;
    }
  }

  [MethodImpl(MethodImplOptions.NoInlining)]
  private static bool IsTrustedCaller()
  {
    // Adds a frame between the guarded method and CheckCallerFrame, so frame 3 there is the caller
    // of the guarded method. Removing this layer would shift that count.
    if (!AssemblyKeyGuard.CheckCallerFrame())
      return false;
    return true;
  }

  [MethodImpl(MethodImplOptions.NoInlining)]
  private static bool CheckCallerFrame()
  {
    StackTrace stackTrace = new StackTrace();
    // Frame 0 is CheckCallerFrame, frame 1 is IsTrustedCaller, frame 2 is the guarded method
    // (ComputeAssemblyKey, Decrypt or Encrypt), and frame 3 is its caller.
    StackFrame frame = stackTrace.GetFrame(3);
    MethodBase methodBase = frame == null ? null : frame.GetMethod();
    Type type = methodBase == null ? null : methodBase.DeclaringType;
    // A frame whose method belongs to RuntimeMethodHandle, as seen when a call goes through
    // reflection, is rejected. A missing frame, method or type is also rejected; otherwise the
    // caller's type must live in this assembly.
    if (type == typeof (RuntimeMethodHandle))
      return false;
    if (type == null)
      return false;
    if (type.Assembly != typeof (AssemblyKeyGuard).Assembly)
      return false;
    return true;
  }

  /// <summary>
  /// Returns the type's metadata token, whose high byte is the metadata table number and whose low
  /// three bytes are the row. Both the seed functions and the key bytes consume these values.
  /// </summary>
  private static int GetTypeToken(Type e)
  {
    Type type = e;
    int metadataToken = type.MetadataToken;
    return metadataToken;
  }

  /// <summary>
  /// Three int combiners that the Seed functions nest, each mixing its two arguments with fixed
  /// offsets.
  /// </summary>
  private static class HashMixer
  {
    internal static int XorMix(int value, int other) => value ^ (other + 1995288609);

    internal static int XorAddMix(int value, int other) => (value + 1770284438) ^ (other + 26934944);

    /// <summary>
    /// Also folds in value - other, so swapping the arguments changes the result.
    /// </summary>
    internal static int SubXorMix(int value, int other) => value ^ ((other - 2011437689) ^ (value - other));
  }

  private sealed class Seed1Hash
  {
    /// <summary>
    /// Entry point of the seed chain. ComputeSeed3 calls ComputeSeed2, which calls ComputeSeed6 and
    /// ComputeSeed4; ComputeSeed6 also calls ComputeSeed4, and ComputeSeed4 calls ComputeSeed5, so
    /// the chain has no cycle.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static int ComputeSeed1() => AssemblyKeyGuard.HashMixer.SubXorMix(AssemblyKeyGuard.HashMixer.XorAddMix(AssemblyKeyGuard.GetTypeToken(typeof (AssemblyKeyGuard.Seed4Hash)), AssemblyKeyGuard.HashMixer.SubXorMix(AssemblyKeyGuard.GetTypeToken(typeof (AssemblyKeyGuard.Seed1Hash)), AssemblyKeyGuard.GetTypeToken(typeof (AssemblyKeyGuard.Seed2Hash)))), AssemblyKeyGuard.Seed3Hash.ComputeSeed3());
  }

  private sealed class Seed2Hash
  {
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static int ComputeSeed2() => AssemblyKeyGuard.HashMixer.XorAddMix(AssemblyKeyGuard.HashMixer.XorAddMix(AssemblyKeyGuard.Seed6Hash.ComputeSeed6(), AssemblyKeyGuard.HashMixer.XorMix(AssemblyKeyGuard.GetTypeToken(typeof (AssemblyKeyGuard.Seed2Hash)), AssemblyKeyGuard.Seed4Hash.ComputeSeed4())), AssemblyKeyGuard.GetTypeToken(typeof (AssemblyKeyGuard.Seed3Hash)));
  }

  private sealed class Seed3Hash
  {
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static int ComputeSeed3() => AssemblyKeyGuard.HashMixer.XorMix(AssemblyKeyGuard.GetTypeToken(typeof (AssemblyKeyGuard.Seed3Hash)), AssemblyKeyGuard.HashMixer.SubXorMix(AssemblyKeyGuard.HashMixer.XorAddMix(AssemblyKeyGuard.GetTypeToken(typeof (AssemblyKeyGuard.Seed2Hash)), AssemblyKeyGuard.GetTypeToken(typeof (AssemblyKeyGuard.Seed1Hash))), AssemblyKeyGuard.HashMixer.SubXorMix(AssemblyKeyGuard.GetTypeToken(typeof (AssemblyKeyGuard.Seed6Hash)) ^ -1142558678, AssemblyKeyGuard.Seed2Hash.ComputeSeed2())));
  }

  private sealed class Seed4Hash
  {
    /// <summary>
    /// ComputeSeed5's result enters here, and this value in turn feeds both ComputeSeed6 and
    /// ComputeSeed2.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static int ComputeSeed4() => AssemblyKeyGuard.HashMixer.XorMix(AssemblyKeyGuard.GetTypeToken(typeof (AssemblyKeyGuard.Seed6Hash)), AssemblyKeyGuard.GetTypeToken(typeof (AssemblyKeyGuard.Seed5Hash)) ^ AssemblyKeyGuard.HashMixer.XorAddMix(AssemblyKeyGuard.GetTypeToken(typeof (AssemblyKeyGuard.Seed4Hash)), AssemblyKeyGuard.HashMixer.SubXorMix(AssemblyKeyGuard.GetTypeToken(typeof (AssemblyKeyGuard.Seed3Hash)), AssemblyKeyGuard.Seed5Hash.ComputeSeed5())));
  }

  private sealed class Seed5Hash
  {
    /// <summary>
    /// Calls no other seed and nests five mixers over the tokens of all six Seed classes, which
    /// ends the recursion.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static int ComputeSeed5() => AssemblyKeyGuard.HashMixer.SubXorMix(AssemblyKeyGuard.GetTypeToken(typeof (AssemblyKeyGuard.Seed5Hash)), AssemblyKeyGuard.HashMixer.XorMix(AssemblyKeyGuard.GetTypeToken(typeof (AssemblyKeyGuard.Seed1Hash)), AssemblyKeyGuard.HashMixer.XorAddMix(AssemblyKeyGuard.GetTypeToken(typeof (AssemblyKeyGuard.Seed4Hash)), AssemblyKeyGuard.HashMixer.SubXorMix(AssemblyKeyGuard.GetTypeToken(typeof (AssemblyKeyGuard.Seed6Hash)), AssemblyKeyGuard.HashMixer.XorMix(AssemblyKeyGuard.GetTypeToken(typeof (AssemblyKeyGuard.Seed2Hash)), AssemblyKeyGuard.GetTypeToken(typeof (AssemblyKeyGuard.Seed3Hash)))))));
  }

  private sealed class Seed6Hash
  {
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static int ComputeSeed6() => AssemblyKeyGuard.HashMixer.SubXorMix(AssemblyKeyGuard.HashMixer.XorMix(AssemblyKeyGuard.Seed4Hash.ComputeSeed4() ^ 527758446, AssemblyKeyGuard.GetTypeToken(typeof (AssemblyKeyGuard.Seed5Hash))), AssemblyKeyGuard.HashMixer.XorAddMix(AssemblyKeyGuard.GetTypeToken(typeof (AssemblyKeyGuard.Seed1Hash)) ^ AssemblyKeyGuard.GetTypeToken(typeof (AssemblyKeyGuard.Seed3Hash)), 672633966));
  }

  /// <summary>
  /// Keeps one 64-bit value as two encrypted 32-bit halves, using 32 XTEA-style rounds under a
  /// fixed 128-bit key. Encrypt and Decrypt are exact inverses, so a value stored by Encrypt comes
  /// back from Decrypt.
  /// </summary>
  private sealed class TeaCipher
  {
    /// <summary>
    /// low holds the encrypted lower 32 bits and high the upper 32 bits; both start at zero.
    /// </summary>
    private int low;
    private int high;

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal long Decrypt()
    {
      // Callers from another assembly, or callers that fail the frame check, get a fixed nonzero
      // value instead of the decrypted one.
      if (Assembly.GetCallingAssembly() != typeof (AssemblyKeyGuard.TeaCipher).Assembly)
        return 2918384;
      if (!AssemblyKeyGuard.IsTrustedCaller())
        return 2918384;
      int[] key = new int[4]
      {
        0x11111111,
        0x22222222,
        0x33333333,
        0x44444444
      };
      int v0 = this.low;
      int v1 = this.high;
      int delta = -1640531527;
      // sum starts at 32 times delta wrapped to 32 bits, which is where Encrypt's sum ends after
      // 32 rounds. This lets the rounds undo Encrypt's rounds in reverse order.
      int sum = -957401312;
      for (int index = 0; index != 32; ++index)
      {
        // Each step reverses one Encrypt step: v1 is undone first with the key word picked by sum
        // bits 11-12, then sum steps back, then v0 is undone with the word picked by sum bits 0-1.
        v1 -= (v0 << 4 ^ v0 >> 5) + v0 ^ sum + key[sum >> 11 & 3];
        sum -= delta;
        v0 -= (v1 << 4 ^ v1 >> 5) + v1 ^ sum + key[sum & 3];
      }
      // The key array is zeroed after use.
      for (int index = 0; index != 4; ++index)
        key[index] = 0;
      // v1 becomes the high half, and v0 becomes the low half, cast to uint so its sign bits do
      // not spread into the high half.
      ulong result = (ulong) v1 << 32;
      result |= (uint) v0;
      return (long) result;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal void Encrypt(long value)
    {
      // Failing either caller check leaves low and high unchanged.
      if (Assembly.GetCallingAssembly() != typeof (AssemblyKeyGuard.TeaCipher).Assembly)
        return;
      if (!AssemblyKeyGuard.IsTrustedCaller())
        return;
      int[] key = new int[4]
      {
        0x11111111,
        0x22222222,
        0x33333333,
        0x44444444
      };
      int delta = -1640531527;
      // The low 32 bits go to v0 and the high 32 bits to v1, matching how Decrypt reassembles
      // them.
      int v0 = (int) value;
      int v1 = (int) (value >> 32);
      int sum = 0;
      for (int index = 0; index != 32; ++index)
      {
        // Order matters: v0 is updated with sum before it advances and v1 after it, and Decrypt
        // depends on this exact sequence.
        v0 += (v1 << 4 ^ v1 >> 5) + v1 ^ sum + key[sum & 3];
        sum += delta;
        v1 += (v0 << 4 ^ v0 >> 5) + v0 ^ sum + key[sum >> 11 & 3];
      }
      for (int index = 0; index != 4; ++index)
        key[index] = 0;
      this.low = v0;
      this.high = v1;
    }
  }
}
