// Stands in for Lomont.LomontFFT, the outside FFT that Blunt's FourierTransform1D calls: a radix-2
// complex FFT in place over interleaved real and imaginary values. A sets the scaling and B the
// sign of the exponent: forward is n^((A-1)/2) * sum f_j e^(2 pi i B jk/n), inverse the other way
// with n^(-(A+1)/2), so A = 1, B = -1 is the signal-processing convention (unscaled forward).
using System;

namespace Lomont
{
  public class LomontFFT
  {
    public double A = 0;
    public double B = 1;

    public void FFT(double[] data, bool forward)
    {
      int n = data.Length / 2;
      if (n == 0 || (n & (n - 1)) != 0)
        throw new ArgumentException("data must hold a power of two of complex values");

      // Bit-reversed order
      for (int i = 1, j = 0; i < n; ++i)
      {
        int bit = n >> 1;
        for (; (j & bit) != 0; bit >>= 1)
          j ^= bit;
        j ^= bit;
        if (i < j)
        {
          (data[2 * i], data[2 * j]) = (data[2 * j], data[2 * i]);
          (data[2 * i + 1], data[2 * j + 1]) = (data[2 * j + 1], data[2 * i + 1]);
        }
      }

      double sign = forward ? B : -B;
      for (int len = 2; len <= n; len <<= 1)
      {
        double theta = sign * 2 * Math.PI / len;
        double wr = Math.Cos(theta), wi = Math.Sin(theta);
        for (int start = 0; start < n; start += len)
        {
          double cr = 1, ci = 0;
          for (int k = 0; k < len / 2; ++k)
          {
            int a = 2 * (start + k), b = 2 * (start + k + len / 2);
            double tr = data[b] * cr - data[b + 1] * ci;
            double ti = data[b] * ci + data[b + 1] * cr;
            data[b] = data[a] - tr;
            data[b + 1] = data[a + 1] - ti;
            data[a] += tr;
            data[a + 1] += ti;
            double t = cr * wr - ci * wi;
            ci = cr * wi + ci * wr;
            cr = t;
          }
        }
      }

      double scale = Math.Pow(n, forward ? (A - 1) / 2 : -(A + 1) / 2);
      if (scale != 1)
        for (int i = 0; i < data.Length; ++i)
          data[i] *= scale;
    }
  }
}
