/*
 * Computes a 32-bit hash of a stream's bytes following MurmurHash3 x86 32-bit with a fixed seed,
 * so equal byte sequences always hash equally across runs. Bytes are read in 4-byte blocks, each
 * mixed into h1; a shorter block can occur only at the end of the stream and is folded in without
 * the rotate-and-add step. The byte count and fmix finish the hash.
 */
using System.IO;

namespace Passwarden.App.Helpers
{
    public static class MurMurHash3
    {
        private const uint seed = 144;

        public static uint Hash(Stream stream)
        {
            uint h1 = seed;
            uint k1 = 0;
            uint streamLength = 0;
            // Disposing the BinaryReader also closes the caller's stream, so it cannot be used
            // after Hash returns.
            using (BinaryReader reader = new BinaryReader(stream))
            {
                byte[] chunk = reader.ReadBytes(4);
                while (chunk.Length > 0)
                {
                    // Counted as uint, so the length fed into the final mix wraps above 4 GiB.
                    streamLength += (uint)chunk.Length;
                    switch (chunk.Length)
                    {
                        case 4:
                            // Assembles the four bytes little-endian, lowest byte first.
                            k1 = (uint)(chunk[0] | chunk[1] << 8 | chunk[2] << 16 | chunk[3] << 24);
                            k1 *= 0xcc9e2d51;
                            k1 = rotl32(k1, 15);
                            k1 *= 0x1b873593;
                            h1 ^= k1;
                            h1 = rotl32(h1, 13);
                            h1 = h1 * 5 + 0xe6546b64;
                            break;
                        // Tail of 1 to 3 bytes: mixed into h1 without the rotate-and-add applied
                        // to full blocks.
                        case 3:
                            k1 = (uint)(chunk[0] | chunk[1] << 8 | chunk[2] << 16);
                            k1 *= 0xcc9e2d51;
                            k1 = rotl32(k1, 15);
                            k1 *= 0x1b873593;
                            h1 ^= k1;
                            break;
                        case 2:
                            k1 = (uint)(chunk[0] | chunk[1] << 8);
                            k1 *= 0xcc9e2d51;
                            k1 = rotl32(k1, 15);
                            k1 *= 0x1b873593;
                            h1 ^= k1;
                            break;
                        case 1:
                            k1 = chunk[0];
                            k1 *= 0xcc9e2d51;
                            k1 = rotl32(k1, 15);
                            k1 *= 0x1b873593;
                            h1 ^= k1;
                            break;
                        default:
                            break;
                    }

                    chunk = reader.ReadBytes(4);
                }
            }
            
            // Mixing in the length keeps inputs that differ only in trailing zero bytes from
            // hashing alike.
            h1 ^= streamLength;
            h1 = fmix(h1);
            return h1;
        }

        /// <summary>
        /// Rotates left by r bits; r stays within 1 to 31 here, so neither shift is a full 32.
        /// </summary>
        private static uint rotl32(uint x, byte r)
        {
            return (x << r) | (x >> (32 - r));
        }

        /// <summary>
        /// Final avalanche so each input bit affects every output bit.
        /// </summary>
        private static uint fmix(uint h)
        {
            h ^= h >> 16;
            h *= 0x85ebca6b;
            h ^= h >> 13;
            h *= 0xc2b2ae35;
            h ^= h >> 16;
            return h;
        }
    }
}
