// Stands in for CoherentNoise's ValueNoise generator (CoherentNoise.Generation): smooth value noise
// in [-1, 1]. Each lattice point gets a value hashed from its coordinates and the seed; values in
// between blend with a smoothstep.
using UnityEngine;

namespace CoherentNoise.Generation
{
    public class ValueNoise
    {
        readonly int seed;

        public ValueNoise(int seed) { this.seed = seed; }

        public float GetValue(Vector3 p)
        {
            int ix = Mathf.FloorToInt(p.x), iy = Mathf.FloorToInt(p.y), iz = Mathf.FloorToInt(p.z);
            float fx = Smooth(p.x - ix), fy = Smooth(p.y - iy), fz = Smooth(p.z - iz);
            float result = 0;
            for (int c = 0; c < 8; c++)
            {
                int dx = c & 1, dy = (c >> 1) & 1, dz = c >> 2;
                float weight = (dx == 1 ? fx : 1 - fx) * (dy == 1 ? fy : 1 - fy) * (dz == 1 ? fz : 1 - fz);
                result += weight * Lattice(ix + dx, iy + dy, iz + dz);
            }
            return result;
        }

        static float Smooth(float t) { return t * t * (3 - 2 * t); }

        float Lattice(int x, int y, int z)
        {
            uint h = (uint)(x * 1619 + y * 31337 + z * 6971 + seed * 1013);
            h ^= h >> 13;
            h *= 0x5bd1e995;
            h ^= h >> 15;
            h *= 0x27d4eb2d;
            h ^= h >> 16;
            return h / (float)uint.MaxValue * 2f - 1f;
        }
    }
}
