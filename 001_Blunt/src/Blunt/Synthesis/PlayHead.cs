/*
 * Tracks a musical play position driven by audio sample blocks: each advance call adds a block's
 * sample count and recomputes seconds, fractional beats and the bar, beat and division split from
 * the running total. TimeOffset expresses beat distances, and the distance helpers measure from
 * the current beat position to the next beat, division or bar-aligned target.
 */
using UnityEngine;

namespace Blunt.Synthesis {
    public class PlayHead {
        /// <summary>
        /// Running sample total; every other position field is derived from it in advance.
        /// </summary>
        public long nTotalSamples;
        public double timeInSeconds;
        /// <summary>
        /// Position in beats, including the fraction of the current beat.
        /// </summary>
        public double preciseTiming;
        /// <summary>
        /// samples holds the size of the last block, not a position.
        /// </summary>
        public int samples, bars, beats, divs;
        public float fractionateBeat;
        /// <summary>
        /// Fraction of a beat covered by one block, for example 0.25 when a block is a quarter of
        /// samplesPerBeat.
        /// </summary>
        public float quantization;    

        public PlayHead() {
            reset();
        }

        /// <summary>
        /// Only called from the constructor; divs and preciseTiming are not in this chain.
        /// </summary>
        void reset() {
            timeInSeconds = fractionateBeat = quantization = nTotalSamples = samples = bars = beats = 0;
        }

        public void advance(int nSamples) {
            nTotalSamples += nSamples;
            
            samples = nSamples;
            // Reduces to nSamples / samplesPerBeat.
            quantization = 1f / ((float)EnvironmentTuning.samplesPerBeat / (float)nSamples);
            timeInSeconds = (EnvironmentTuning.deltaT * nTotalSamples);
            preciseTiming = nTotalSamples / EnvironmentTuning.samplesPerBeat;
            int intPortion = (int)preciseTiming;
            // The shift and mask split whole beats into bars of four here, independent of
            // EnvironmentTuning.beatsPerBar: beat 9 gives bar 2, beat 1.
            bars = intPortion >> 2;
            beats = intPortion & 3;
            fractionateBeat = (float)(preciseTiming - intPortion);
            // Truncates, so divs runs from 0 to divsPerBeat - 1.
            divs = (int)(fractionateBeat * EnvironmentTuning.divsPerBeat);
        }

        //a structure to precisely inquire up to a single beat in time
        public struct TimeOffset {
            public double beats;

            public TimeOffset(double beatDifference) {
                beats = beatDifference;
            }

            public double differenceInSeconds { get { 
                return beats / EnvironmentTuning.baseBPS; 
            } }

            public static TimeOffset operator + (TimeOffset t1, TimeOffset t2) { 
                return new TimeOffset(t1.beats + t2.beats); 
            }

            public static TimeOffset operator - (TimeOffset t1, TimeOffset t2) { 
                return new TimeOffset(t1.beats - t2.beats);
            }

            public override string ToString() {
                return "{beats: " + beats + ", seconds: " + differenceInSeconds + "}";
            }

            /// <summary>
            /// Lets methods return a plain double of beats as a TimeOffset.
            /// </summary>
            public static implicit operator TimeOffset(double beats) {
                return new TimeOffset(beats);
            }

            public static TimeOffset zero = new PlayHead.TimeOffset(0.0);
        }

        public static TimeOffset createTimeOffset(int abars, int abeats, int adivs, float afraction) {
            TimeOffset result;
            // With 4 beats per bar and 4 divs per beat, (1, 2, 1, 0.5) gives 4 + 2 + 0.25 + 0.5 =
            // 6.75 beats.
            result.beats = (abars * EnvironmentTuning.beatsPerBar) + abeats + (adivs * EnvironmentTuning.reciprocalDivsPerBeat) + afraction;
            return result;
        }

        public TimeOffset getDistanceToNextBar(int abars, int abeats, int adivs, float fraction) {
            TimeOffset result;

            // Works in bars: the position and the target within a bar are both fractions of a bar
            // until the final multiply.
            double currentPreciseTiming = preciseTiming  * EnvironmentTuning.reciprocalBeatsPerBar;
            int currentIntegerPart = (int)currentPreciseTiming;

            double targetPreciseTiming =  
                (abeats * EnvironmentTuning.reciprocalBeatsPerBar)
                + (adivs * EnvironmentTuning.reciprocalDivsPerBar)
                + (fraction * EnvironmentTuning.reciprocalBeatsPerBar);
            int targetIntegerPart = (int)targetPreciseTiming;
            // Target overflow past one bar is moved into abars, leaving only the in-bar fraction.
            abars += targetIntegerPart;
            targetPreciseTiming -= targetIntegerPart;

            int barRemainder = abars > 0 ? currentIntegerPart % abars : 0;
            double currentFractionalPart = currentPreciseTiming - currentIntegerPart;
            // Already exactly on the target, so the distance is zero.
            if (barRemainder == 0 && targetPreciseTiming == currentFractionalPart) {
                result.beats = targetPreciseTiming - currentFractionalPart;
            } else if (abars == 0 && currentFractionalPart > targetPreciseTiming) {
                result.beats = 1 + targetPreciseTiming - (barRemainder + currentFractionalPart);
            } else {
                // With 4 beats per bar, playhead at beat 5 and abars 2: current 1.25, remainder 1,
                // so 2 - 1.25 = 0.75 bars, that is 3 beats to beat 8.
                result.beats = abars + targetPreciseTiming - (barRemainder + currentFractionalPart);
            }
            result.beats *= EnvironmentTuning.beatsPerBar;

            return result;
        }

        /// <summary>
        /// Same computation as the instance overload, but measured from a caller-supplied beat
        /// position instead of preciseTiming.
        /// </summary>
        public static TimeOffset getDistanceToNextBar(double playHeadTiming, int abars, int abeats, int adivs, float fraction) {
            TimeOffset result;

            double currentPreciseTiming = playHeadTiming  * EnvironmentTuning.reciprocalBeatsPerBar;
            int currentIntegerPart = (int)currentPreciseTiming;

            double targetPreciseTiming =  
                (abeats * EnvironmentTuning.reciprocalBeatsPerBar)
                + (adivs * EnvironmentTuning.reciprocalDivsPerBar)
                + (fraction * EnvironmentTuning.reciprocalBeatsPerBar);
            int targetIntegerPart = (int)targetPreciseTiming;
            abars += targetIntegerPart;
            targetPreciseTiming -= targetIntegerPart;

            int barRemainder = abars > 0 ? currentIntegerPart % abars : 0;
            double currentFractionalPart = currentPreciseTiming - currentIntegerPart;
            if (barRemainder == 0 && targetPreciseTiming == currentFractionalPart) {
                result.beats = targetPreciseTiming - currentFractionalPart;
            } else if (abars == 0 && currentFractionalPart > targetPreciseTiming) {
                result.beats = 1 + targetPreciseTiming - (barRemainder + currentFractionalPart);
            } else {
                result.beats = abars + targetPreciseTiming - (barRemainder + currentFractionalPart);
            }
            result.beats *= EnvironmentTuning.beatsPerBar;
            
            return result;
        }

        public TimeOffset getDistanceToNextBeat() {
            // Returns zero when exactly on a beat.
            return System.Math.Ceiling(preciseTiming) - preciseTiming;
        }

        public TimeOffset getDistanceToNextDivision() {
            // Scales to divisions, rounds up and scales back: with 4 divs per beat, 2.3 beats
            // gives 9.2, ceiling 10, so 0.2 beats.
            return (System.Math.Ceiling(preciseTiming * EnvironmentTuning.divsPerBeat) - preciseTiming * EnvironmentTuning.divsPerBeat) / EnvironmentTuning.divsPerBeat;
        }
        
        public TimeOffset getCurrentOffset() {
            TimeOffset result;
            result.beats = preciseTiming;
            return result;
        }

        public override string ToString() {
            return "{bars: " + bars + ", beats: " + beats + ", division: " + divs + "(" + fractionateBeat + ")} => " + getCurrentOffset();
        }
    }
}
