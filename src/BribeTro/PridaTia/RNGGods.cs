using UnityEngine;

namespace BribeTro.PridaTia
{
    /// <summary>
    /// The random rolls and noise used by rule conditions and procedural gates.
    /// </summary>
    public static class RNGGods
    {
        /// <summary>
        /// True with a chance of percent in 100: 0 never passes and 100 always does.
        /// </summary>
        public static bool TryPercentChance(int percent)
        {
            return Random.Range(0, 100) < percent;
        }

        /// <summary>
        /// Smooth 3D gradient (Perlin) noise in -1..1. It is 0 on every whole-number lattice point
        /// and changes continuously between them.
        /// </summary>
        public static float GetPerlinNoise3D(float x, float y, float z)
        {
            int X = (int)Mathf.Floor(x), Y = (int)Mathf.Floor(y), Z = (int)Mathf.Floor(z);
            x -= X;
            y -= Y;
            z -= Z;
            float u = Fade(x), v = Fade(y), w = Fade(z);
            float bottom = Mathf.Lerp(Mathf.Lerp(Gradient(X, Y, Z, x, y, z), Gradient(X + 1, Y, Z, x - 1, y, z), u),
                Mathf.Lerp(Gradient(X, Y + 1, Z, x, y - 1, z), Gradient(X + 1, Y + 1, Z, x - 1, y - 1, z), u), v);
            float top = Mathf.Lerp(Mathf.Lerp(Gradient(X, Y, Z + 1, x, y, z - 1), Gradient(X + 1, Y, Z + 1, x - 1, y, z - 1), u),
                Mathf.Lerp(Gradient(X, Y + 1, Z + 1, x, y - 1, z - 1), Gradient(X + 1, Y + 1, Z + 1, x - 1, y - 1, z - 1), u), v);
            return Mathf.Clamp(Mathf.Lerp(bottom, top, w), -1, 1);
        }

        private static float Fade(float t)
        {
            return t * t * t * (t * (t * 6 - 15) + 10);
        }

        /// <summary>
        /// Dot product of the offset with one of 12 edge gradients, picked by hashing the lattice
        /// point.
        /// </summary>
        private static float Gradient(int X, int Y, int Z, float x, float y, float z)
        {
            int h;
            unchecked
            {
                h = X * 73856093 ^ Y * 19349663 ^ Z * 83492791;
                h ^= h >> 13;
                h *= 0x5bd1e995;
                h ^= h >> 15;
            }
            h &= 15;
            float a = h < 8 ? x : y;
            float b = h < 4 ? y : (h == 12 || h == 14 ? x : z);
            return ((h & 1) == 0 ? a : -a) + ((h & 2) == 0 ? b : -b);
        }
    } // class
} // namespace
