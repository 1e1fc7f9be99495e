using System;
using UnityEngine;

namespace Blunt.Synthesis
{
  // Sample rate, tempo and the tables derived from them, shared by the synths and the playhead.
  public static class EnvironmentTuning
  {
    public static float sampleRate;
    public static float deltaT;
    public static double tempo = 120;
    public static double baseBPS;
    public static double samplesPerBeat;
    public const int beatsPerBar = 4;
    public const int divsPerBeat = 16;
    public const double reciprocalBeatsPerBar = 1.0 / beatsPerBar;
    public const double reciprocalDivsPerBeat = 1.0 / divsPerBeat;
    public const double reciprocalDivsPerBar = 1.0 / (beatsPerBar * divsPerBeat);
    public static float denormalFlush = MathExt.dbToFraction(-120f);
    // One sine period over 512 entries, plus two so that interpolating reads at index 512 stay inside.
    public static float[] sineLut512 = new float[514];

    static EnvironmentTuning()
    {
      updateFields();
    }

    public static void updateFields()
    {
      sampleRate = AudioSettings.outputSampleRate;
      deltaT = 1f / sampleRate;
      baseBPS = tempo / 60.0;
      samplesPerBeat = sampleRate / baseBPS;
      for (int i = 0; i < sineLut512.Length; ++i)
      {
        sineLut512[i] = (float)Math.Sin(2 * Math.PI * i / 512);
      }
    }
  }
}
