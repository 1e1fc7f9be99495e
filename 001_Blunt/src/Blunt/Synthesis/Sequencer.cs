using System;
using System.Collections.Generic;

namespace Blunt.Synthesis
{
  // Plays notes on voices and releases each once its length has passed on the synth's playhead.
  public class Sequencer<S> : SynthSequenceCallback<S>
    where S : SequencingSynthesizer<S>
  {
    public struct NoteInfo
    {
      public int midiNote;
      public float velocity;  // in dB
      public double length;   // in beats

      public NoteInfo(int note, float velocityInDBs, double lengthInBeats)
      {
        midiNote = note;
        velocity = velocityInDBs;
        length = lengthInBeats;
      }
    }

    S synth;
    List<Voice> playing = new List<Voice>();
    List<double> releaseAt = new List<double>();

    public Sequencer(S s)
    {
      synth = s;
      synth.addSequencer(this);
    }

    public void playNotes(GenericVoiceBuffer buffer, NoteInfo[] notes)
    {
      double now = synth.getPlayHead().preciseTiming;
      foreach (NoteInfo n in notes)
      {
        Voice v = buffer.nextVoice();
        v.midiNote = n.midiNote;
        v.setPitch((float)(440.0 * Math.Pow(2.0, (n.midiNote - 69) / 12.0)));
        v.play(n.velocity);
        // A voice handed out again drops the release of its previous note.
        int i = playing.IndexOf(v);
        if (i < 0)
        {
          playing.Add(v);
          releaseAt.Add(now + n.length);
        }
        else
        {
          releaseAt[i] = now + n.length;
        }
      }
    }

    public void onSequenceCallback(S s, PlayHead p)
    {
      for (int i = playing.Count - 1; i >= 0; --i)
      {
        if (p.preciseTiming >= releaseAt[i])
        {
          playing[i].release();
          playing.RemoveAt(i);
          releaseAt.RemoveAt(i);
        }
      }
    }
  }

  // A fixed set of voices handed out in turn.
  public class GenericVoiceBuffer
  {
    Voice[] voices;
    int next;

    public GenericVoiceBuffer(params Voice[] bufferVoices)
    {
      voices = bufferVoices;
    }

    public Voice nextVoice()
    {
      Voice v = voices[next];
      next = (next + 1) % voices.Length;
      return v;
    }
  }
}
