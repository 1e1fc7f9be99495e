namespace Blunt.Synthesis
{
  // The four lane seeds of FMSynth's noise generator; each lane gets its own sequence.
  public class WhiteNoise
  {
    public uint[] seed = { 22222u, 13579u, 2468013u, 987654321u };
  }
}
