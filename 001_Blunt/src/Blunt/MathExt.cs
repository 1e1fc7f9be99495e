/*
 * Numeric helpers for the synthesis code: clamping, power-of-two rounding, decibel-to-amplitude
 * conversion and single-precision 2π constants.
 */
using System;

namespace Blunt
{
  public static class MathExt
  {
    public const float fPiTwo = (float)(2 * Math.PI);
    public const float fPiTwoRec = (float)(1 / (2 * Math.PI));

    // The smallest power of two that is at least n: 100 gives 128, 128 gives 128.
    public static long nextPowTwoInclusive(long n)
    {
      long p = 1;
      // Zero or negative n returns 1.
      while (p < n)
        p <<= 1;
      return p;
    }

    public static uint min(uint a, uint b)
    {
      return a < b ? a : b;
    }

    public static long confineTo(long value, long low, long high)
    {
      // confineTo(15, 0, 10) gives 10 and confineTo(-3, 0, 10) gives 0.
      return value < low ? low : value > high ? high : value;
    }

    public static double confineTo(double value, double low, double high)
    {
      return value < low ? low : value > high ? high : value;
    }

    public static float dbToFraction(float dB)
    {
      // Amplitude decibels: 0 dB gives 1, -6 dB about 0.501 and -120 dB 0.000001.
      return (float)Math.Pow(10.0, dB / 20.0);
    }
  }
}
