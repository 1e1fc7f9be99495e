namespace Blunt.Synthesis
{
  // A linear ramp from startingValue to goal; omega is the progress a sample, deltaSamples the
  // samples gone. A class, so the progress lasts between blocks.
  public class SmoothStep
  {
    public float goal;
    public float omega;
    public float startingValue;
    public float currentValue;
    public int deltaSamples;

    public static SmoothStep design(float goal, float timeInMs)
    {
      var s = new SmoothStep();
      s.goal = goal;
      s.omega = 1f / System.Math.Max(1f, timeInMs * 0.001f * EnvironmentTuning.sampleRate);
      return s;
    }

    // Already at the goal from the first sample.
    public static SmoothStep constant(float value)
    {
      var s = new SmoothStep();
      s.goal = s.startingValue = s.currentValue = value;
      s.omega = 1f;
      s.deltaSamples = 1;
      return s;
    }
  }
}
