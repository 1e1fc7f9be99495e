namespace Blunt.Utils
{
  // A seeded linear congruential generator: fast, and the same seed gives the same sequence.
  public class CheapRandom
  {
    uint state;

    public CheapRandom(int seed)
    {
      state = (uint)seed;
    }

    uint next()
    {
      state = state * 1664525u + 1013904223u;
      return state;
    }

    // Uniform in [0, 1): the top 24 bits scaled by 2^-24.
    public float random01()
    {
      return (next() >> 8) * (1.0f / 16777216.0f);
    }

    // Uniform in [-1, 1).
    public float random11()
    {
      return random01() * 2.0f - 1.0f;
    }
  }
}
