using UnityEngine;
using System.Collections.Generic;

using Blunt;
using Blunt.Synthesis;
using Blunt.Probability.Music;

namespace Blunt.Sound.GenerativeMusic
{
  public class MusicPiece<Synth>
            where Synth : SequencingSynthesizer<Synth>
  {
    List<Instrument> instruments = new List<Instrument>();        // the list of instruments for this music
    Sequencer<Synth> sequencer;                                   // The sequencer that will do the music note event
    CallbackSequencer<Synth> cbseq;                               // Callback sequencer.
    CallbackSequencer<Synth>.Token stopToken;                     // Token to create a delayed stop event
    Synth synth;
    bool isPlaying;
    
    // Recursive declaration is a bit tricky in c#
    public class Instrument
    {
      public System.Func<PlayHead, Sequencer<Synth>.NoteInfo[]>  harmonicGenerator;  // Function that return the harmony
      public RandomSequenceList rsl;                                                  // RSL for the melody shape. (timing, velocity, and gate)
      public Sequencer<Synth>  sequencer;                                             // The synthesizer sequencer
      public GenericVoiceBuffer buffer;                                               // The synth voice buffer
      public CallbackSequencer<Synth>.Token token;                                    // Token to call here
      
      public Instrument()
      {
      }
      // Callback from the callback sequencer
      public void onTokenCallback(CallbackSequencer<Synth>.Token t, PlayHead p)
      {
        // At the start of a sequence with a non-zero moment, no notes are played and the
        // instrument just waits for the first moment.
        if (rsl.isStartAndNotZero(p) == true)
        {
          // Skip and call back next frame
          t.callbackIn(rsl.getNextMoment(p));
        }
        else
        {
          double nm = rsl.getNextMoment(p);
          Sequencer<Synth>.NoteInfo[] nia = harmonicGenerator(p);
          sequencer.playNotes(buffer, nia);
        
          // call me back when needed.
          t.callbackIn(nm);
        }
      }
    }
    
    public MusicPiece(Sequencer<Synth> s, CallbackSequencer<Synth> cbs, Synth hostSynth)
    {
      isPlaying = false;
      sequencer = s;
      cbseq = cbs;
      synth = hostSynth;
    }
    
    // Can only add instruments when the music is stopped or before it is ever played. (well...)
    public Instrument createAndAddInstrument(GenericVoiceBuffer voiceBuf, RandomSequenceList rhythm, System.Func<PlayHead, Sequencer<Synth>.NoteInfo[]> harmonicMusicGenerator)
    {
      Instrument ni = new Instrument();
      ni.buffer = voiceBuf;
      ni.rsl = rhythm;
      ni.harmonicGenerator = harmonicMusicGenerator;
      ni.sequencer = sequencer;
      // Every instrument gets its own callback token, which is what playPiece, resumePiece and
      // stopPiece drive.
      ni.token = cbseq.createCallbackToken(ni.onTokenCallback);
      instruments.Add(ni);
      return ni;
    }
    
    // Informs if the piece is currentlt being played back
    public bool isCurrentlyPlaying()
    {
      return isPlaying;
    }
    
    // Start playing the piece in a few moments
    // Time offset is in the same time signature as the 
    // synth
    public void playPiece(PlayHead.TimeOffset delay)
    {
      // Calls while already playing are ignored, so repeated play requests do not restart the
      // instruments' timing.
      if (!isPlaying)
      {
        foreach(Instrument i in instruments)
        {
          i.token.callbackIn(delay);
        }
        isPlaying = true;
      }
    }
    
    public void resumePiece(PlayHead.TimeOffset t)
    {
      if (!isPlaying)
      {
        foreach(Instrument i in instruments)
        {
          i.token.resumeCallbacks(synth.getPlayHead(), t);
        }
        isPlaying = true;
      }
    }
    
    /// <summary>
    /// Runs once when the delayed stop comes due. It halts every instrument, rewinds its rhythm
    /// sequence, and then drops the one-shot stop token.
    /// </summary>
    void delayedStopCall(CallbackSequencer<Synth>.Token t, PlayHead p)
    {
      // Stop all of the instruments
      foreach(Instrument i in instruments)
      {
        i.token.disableAnyCallbacks();
        i.rsl.resetSequencer();
      }
      isPlaying = false;
      cbseq.removeToken(t); // remove the current callback function from the callback list
    }
    
    // Stop all instruments then take them out of the running
    public void stopPiece(PlayHead.TimeOffset delay)
    {
      if (isPlaying)
      {
        // The flag is cleared at once so a new play request can be made during the stop delay.
        // That new play request is still cancelled when the pending stop fires.
        isPlaying = false;
        stopToken = cbseq.createCallbackToken(delayedStopCall);
        stopToken.callbackIn(delay);
      }
    }
  }
}
