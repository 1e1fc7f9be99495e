namespace Blunt.Sound
{
  // Renders into an interleaved buffer, adding to what is there.
  public interface SoundStage
  {
    void process(float[] data, int nSampleFrames, int channels, bool channelIsEmpty);
  }
}

namespace Blunt.Sound.AudioConfiguration
{
  // Called by the audio output for each block.
  public interface AudioEventListener
  {
    void process(float[] data, int nSampleFrames, int channels, bool channelIsEmpty);
  }
}
