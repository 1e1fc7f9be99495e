namespace Blunt.Synthesis
{
  public interface Synthesizer
  {
    PlayHead getPlayHead();
  }

  // A synth that runs its sequencers' callbacks before each block it renders.
  public interface SequencingSynthesizer<S> : Synthesizer
    where S : SequencingSynthesizer<S>
  {
    void addSequencer(SynthSequenceCallback<S> cb);
  }

  public interface SynthSequenceCallback<S>
    where S : SequencingSynthesizer<S>
  {
    void onSequenceCallback(S synth, PlayHead p);
  }
}
