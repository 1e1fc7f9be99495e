using System;

namespace Blunt.Synthesis
{
  // Attack is a linear ramp over attackTime samples; decay falls exponentially toward
  // sustainLevel and release toward zero, each by its pole every sample. FMSynth's batches run
  // the same stages four samples at a time.
  public class ADSREnvelope
  {
    public enum Stage
    {
      Attack,
      Decay,
      Release
    }

    public Stage stage;
    public int attackTime;
    public float reciprocalAttack;
    public int deltaSamples;
    public float decayPole;
    public float releasePole;
    public float sustainLevel;
    // The level carried between blocks.
    public float auxVol;
    public bool shouldMoveToRelease;
    public bool didMoveToRelease;
    public bool isVCA = true;

    public ADSREnvelope()
    {
      setADSR(0, 0, 1, 0);
    }

    // Times in milliseconds; decay and release take that long to fall by 60 dB. Sustain is a
    // fraction of full level.
    public void setADSR(float attack, float decay, float sustain, float release)
    {
      attackTime = Math.Max(1, (int)(attack * 0.001f * EnvironmentTuning.sampleRate));
      reciprocalAttack = 1f / attackTime;
      decayPole = poleFor(decay);
      releasePole = poleFor(release);
      sustainLevel = sustain;
    }

    static float poleFor(float timeInMs)
    {
      float samples = timeInMs * 0.001f * EnvironmentTuning.sampleRate;
      return samples < 1 ? 0f : (float)Math.Exp(Math.Log(0.001) / samples);
    }

    public void release()
    {
      shouldMoveToRelease = true;
    }

    public void stop()
    {
      stage = Stage.Attack;
      deltaSamples = 0;
      auxVol = 0;
      shouldMoveToRelease = didMoveToRelease = false;
    }

    public void processBatch(float[] output, int nSamples)
    {
      if (shouldMoveToRelease && !didMoveToRelease)
      {
        didMoveToRelease = true;
        stage = Stage.Release;
      }
      for (int i = 0; i < nSamples; ++i)
      {
        if (stage == Stage.Attack)
        {
          if (deltaSamples < attackTime)
          {
            output[i] = auxVol = deltaSamples++ * reciprocalAttack;
            continue;
          }
          stage = Stage.Decay;
          auxVol = 1f;
        }
        output[i] = auxVol;
        float goal = stage == Stage.Release ? 0f : sustainLevel;
        auxVol = goal + (auxVol - goal) * (stage == Stage.Release ? releasePole : decayPole);
        if (Math.Abs(auxVol - goal) <= EnvironmentTuning.denormalFlush)
          auxVol = goal;
      }
    }

    public void processBatch2(float[] output, int nSamples)
    {
      processBatch(output, nSamples);
    }
  }
}
