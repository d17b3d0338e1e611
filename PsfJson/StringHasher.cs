/*
 * Hashes a string's UTF-16 chars with FNV-1a; null hashes to zero.
 */
using System;

internal sealed class StringHasher
{
    internal static UInt32 ComputeStringHash(string s)
    {
        UInt32 hash = 0;
        if(s != null)
        {
            // FNV offset basis; an empty string returns it unchanged.
            hash = 2166136261;
            for(int i = 0; i < s.Length; i++)
                hash = (s[i] ^ hash) * 16777619;
        }
        return hash;
    }
}
