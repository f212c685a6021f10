/*
 * Computes a deterministic 32-bit string hash by folding characters into two running values and
 * merging them; a null string throws on ToCharArray.
 */
using System;

namespace MEC.TicketManager.Base {
    public static class StringExt {
        public static Int32 GetHashCode32(string s) {
            char[] chars = s.ToCharArray();

            var len = chars.Length - 1;
            var hash1 = (5381 << 16) + 5381;
            var hash2 = hash1;
            var x = 0;

            while (x <= len) {
                char ch = chars[x];
                int i = x + 1;
                x = i;
                char val = i > len ? '\0' : chars[x];
                // Each loop pass takes four characters: the first pair, packed as (second << 16) |
                // first, feeds hash1; a missing partner becomes '\0'.
                hash1 = ((hash1 << 5) + hash1 + (hash1 >> 27)) ^ ((val << 16) | ch);

                if (++x > len) {
                    break;
                }

                ch = chars[x];
                
                int f = x + 1;
                x = f;
                val = f > len ? '\0' : chars[x++];
                // The next pair feeds hash2, so "ab" leaves hash2 at its seed.
                hash2 = ((hash2 << 5) + hash2 + (hash2 >> 27)) ^ ((val << 16) | ch);
            }

            // Overflow wraps in an unchecked context; an empty string returns the two seeds
            // combined.
            return hash1 + (hash2 * 1566083941);
        }
    }
}
