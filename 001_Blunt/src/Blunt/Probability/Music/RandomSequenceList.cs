using Blunt.Synthesis;

namespace Blunt.Probability.Music
{
  // Candidate rhythms, each the ascending beat positions of its notes within one bar. Whenever
  // a rhythm ends, the next one is picked at random.
  public class RandomSequenceList
  {
    double[][] rhythms;
    Utils.CheapRandom random;
    double[] current;   // null until a rhythm is picked
    int index = -1;     // the note at the present moment; -1 at the start of the bar

    public RandomSequenceList(int seed, params double[][] candidateRhythms)
    {
      rhythms = candidateRhythms;
      random = new Utils.CheapRandom(seed);
    }

    void pickIfNeeded()
    {
      if (current == null)
      {
        current = rhythms[(int)(random.random01() * rhythms.Length)];
        index = -1;
      }
    }

    // True at the start of a fresh rhythm whose first note is not on the bar's first beat.
    public bool isStartAndNotZero(PlayHead p)
    {
      pickIfNeeded();
      return index < 0 && current[0] != 0;
    }

    // Beats from the present moment to the next note; the last note's distance runs to the bar's end.
    public double getNextMoment(PlayHead p)
    {
      pickIfNeeded();
      double now = index < 0 ? 0 : current[index];
      if (index < 0 && current[0] == 0)
        index = 0;
      if (++index < current.Length)
        return current[index] - now;
      current = null;
      return EnvironmentTuning.beatsPerBar - now;
    }

    public void resetSequencer()
    {
      current = null;
      index = -1;
    }
  }
}
