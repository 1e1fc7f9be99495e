/*
 * Runs delayed callbacks in step with a synth's play head. The constructor registers this
 * sequencer with the synth through addSequencer, and onSequenceCallback checks every pending token
 * against the play head's precise timing. Each token stores the offset at which it was armed and a
 * delay, and fires once that sum is reached. A token fires once per callbackIn, so a callback that
 * should repeat has to rearm its own token.
 */
using UnityEngine;
using System.Collections.Generic;

using Blunt.Synthesis;

namespace Blunt.Sound.GenerativeMusic
{
  public class CallbackSequencer<Synth> : SynthSequenceCallback<Synth>
      where Synth : SequencingSynthesizer<Synth>
  {
    public class Token
    {
      System.Action<Token, PlayHead> callback;
      PlayHead ph;
      public PlayHead.TimeOffset timeStamp;
      public PlayHead.TimeOffset deltaTime;
      public bool isCallbackPending;
      public Token(System.Action<Token, PlayHead> callbackFunction, PlayHead p)
      {
        callback = callbackFunction;
        ph = p;
      }
      
      /// <summary>
      /// Arms the token relative to the play head's offset at the time of the call, replacing any
      /// earlier pending delay.
      /// </summary>
      public void callbackIn(PlayHead.TimeOffset t)
      {
        isCallbackPending = true;
        timeStamp = ph.getCurrentOffset();
        deltaTime = t;
      }
      
      public void disableAnyCallbacks()
      {
        // Keeps only what is left of the delay, for resumeCallbacks.
        if (isCallbackPending)
          deltaTime = timeStamp + deltaTime - ph.getCurrentOffset();
        isCallbackPending = false;
      }
      
      /// <summary>
      /// A zero remaining delay in beats leaves the token idle; otherwise t is added to what was
      /// left when it was disabled.
      /// </summary>
      public void resumeCallbacks(PlayHead p, PlayHead.TimeOffset t)
      {
        if (deltaTime.beats != 0.0)
        {
          timeStamp = p.getCurrentOffset();
          deltaTime += t;
          isCallbackPending = true;
        }
      }
      
      /// <summary>
      /// State is cleared before the callback runs, so a callbackIn made inside the callback is not
      /// overwritten.
      /// </summary>
      public void doCallback(PlayHead newPlayhead)
      {
        // Save the new offset and disable current callbacks
        ph = newPlayhead;
        isCallbackPending = false;
        timeStamp = deltaTime = 0.0;
        
        // Do the callback
        callback(this, ph);
      }
    }

    List<Token> tokens;
    Synth synth;
    
    public CallbackSequencer(Synth s)
    {
      synth = s;
      synth.addSequencer(this);
      tokens = new List<Token>();
    }
    
    public Token createCallbackToken(System.Action<Token, PlayHead> callbackFunction)
    {
      Token token = new Token(callbackFunction, synth.getPlayHead());
      tokens.Add(token);
      return token;
    }

    public void removeToken(Token t)
    {
      tokens.Remove(t);
    }
    
    public void onSequenceCallback(Synth s, PlayHead p)
    {
      double playbackTime = p.preciseTiming;
      
      for (int i = 0 ;i < tokens.Count; ++i)
      {
        if (tokens[i].isCallbackPending == true)
        {
          double dt_f = (tokens[i].timeStamp + tokens[i].deltaTime).beats;
          // For example, a token armed at 4 beats with a delay of 2 fires on the first pass where
          // the timing is at least 6.
          if (playbackTime >= dt_f)
          {
            Token token = tokens[i];
            token.doCallback(p);
            // A callback that removed its own token moved the next one down to this index.
            if (i >= tokens.Count || tokens[i] != token) --i;
          }
        }
      }
    }
  }
}
