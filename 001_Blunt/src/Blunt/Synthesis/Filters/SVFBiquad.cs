using System;

namespace Blunt.Synthesis.Filters
{
  // State variable filter: FMSynth runs the recursion; this holds its design and its two states.
  public struct SVFBiquad
  {
    public float normalizedFrequency;
    public float Q;
    public float f;
    public float z1, z2;

    public void design(float cutoff, float newQ)
    {
      normalizedFrequency = cutoff / EnvironmentTuning.sampleRate;
      Q = newQ;
      // Prewarped coefficient tan(pi * fc / fs).
      f = (float)Math.Tan(Math.PI * normalizedFrequency);
      z1 = z2 = 0;
    }
  }
}
