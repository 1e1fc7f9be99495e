/*
 * Base for a synth's voices: subclasses supply pitch and play, while release and stop act through
 * the voice's own ADSR envelope, with stop also clearing enabled and resetting the envelope to its
 * attack start.
 */
namespace Blunt.Synthesis
{
  public abstract class Voice
  {
    public int midiNote;
    public bool enabled;
    public float volume = 1f;
    public bool dontKillOnSilence;
    public int timeSinceLastThreshold;
    public float timeAtPlay;
    public ADSREnvelope adsr = new ADSREnvelope();

    protected Voice(Synthesizer synth)
    {
    }

    public abstract void setPitch(float freq);

    public abstract void play();

    public abstract void play(float volumeInDBs);

    public virtual void release()
    {
      adsr.release();
    }

    public virtual void stop()
    {
      enabled = false;
      adsr.stop();
    }
  }
}
