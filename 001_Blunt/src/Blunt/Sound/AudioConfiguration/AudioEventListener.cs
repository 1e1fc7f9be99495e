namespace Blunt.Sound.AudioConfiguration
{
  // Called by the audio output for each block.
  public interface AudioEventListener
  {
    void process(float[] data, int nSampleFrames, int channels, bool channelIsEmpty);
  }
}
