namespace Blunt.Sound
{
  // Renders into an interleaved buffer, adding to what is there.
  public interface SoundStage
  {
    void process(float[] data, int nSampleFrames, int channels, bool channelIsEmpty);
  }
}
