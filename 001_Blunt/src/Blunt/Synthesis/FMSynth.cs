/*
 * Renders a polyphonic FM-style synthesizer into an interleaved float buffer. process splits each
 * host buffer into chunks of at most latency frames. For each chunk it first runs the registered
 * sequencer callbacks and advances the shared PlayHead. It then walks every enabled voice and runs
 * its operators in list order into two static scratch buffers, one for modulation and one for the
 * voice signal, before mixing the signal into the output and tracking silence. The batch methods
 * make sine, noise, filter, parameter and random-offset signals four samples at a time with
 * Mono.Simd vectors, and write their running phase, seeds, envelope and filter memory back onto
 * the operator.
 */
using Blunt.Synthesis.Filters;
using Mono.Simd;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using UnityEngine;

namespace Blunt.Synthesis
{
    /// <summary>
    /// Voices and sequencers live in lists that are replaced rather than edited in place, so a
    /// block already being rendered keeps the list it started with.
    /// </summary>
    public class FMSynth : Sound.AudioConfiguration.AudioEventListener, SequencingSynthesizer<FMSynth>
    {
        /// <summary>
        /// Upper bound on frames per chunk; the default of 128 also sets how often sequencer
        /// callbacks run.
        /// </summary>
        private int latency = 128;

        /// <summary>
        /// Linear level below which a chunk counts as quiet for the auto-disable check in process.
        /// </summary>
        private float cutoffThreshold;
        /// <summary>
        /// Quiet samples in a row after which process disables a voice; at 44100 Hz the constructor
        /// makes it 11025.
        /// </summary>
        private int numSamplesToCut;

        // Right now, no support for multiple channels.
        private List<Voice> voices = new List<Voice>(); // temporary synthesizer references...
        private List<SynthSequenceCallback<FMSynth>> sequencers = new List<SynthSequenceCallback<FMSynth>>();

        /// <summary>
        /// Incremented only by createVoice, so voices passed straight to addVoice or later removed
        /// are not reflected here.
        /// </summary>
        public int numVoices;
        public int numActiveVoices;
        public int numActiveOperators; // Maybe too fine grain
        public float denormalFlush = MathExt.dbToFraction(-96f);
        /// <summary>
        /// Scale applied to the modulator signal before it is added to a sine operator's phase;
        /// with 13, a modulator value of 0.5 shifts the phase by 6.5 radians.
        /// </summary>
        public float fmIndex = 13f;

        /// <summary>
        /// Shared timeline: sequencer callbacks see it at the start of every chunk, and Voice.play
        /// reads its time to stamp timeAtPlay.
        /// </summary>
        private PlayHead playHead = new PlayHead();

        /// <summary>
        /// polyB and polyC form the parabola 4x/pi - 4x|x|/pi^2 that synthesizeBatch evaluates; it
        /// gives 1 at x = pi/2 and 0 at x = 0 and x = pi. polyP weights the second refinement pass.
        /// </summary>
        private Vector4f polyB = new Vector4f(4f / (float)System.Math.PI);
        private Vector4f polyP = new Vector4f(0.225f);
        private Vector4f polyC = new Vector4f(-4f / ((float)System.Math.PI * (float)System.Math.PI));

        public FMSynth()
        {
            // Tuning fields are refreshed before the sample rate is read below.
            EnvironmentTuning.updateFields();
            setCutThreshold(-96f);
            numSamplesToCut = (int)EnvironmentTuning.sampleRate / 4; // 0.25 seconds of silence
        }

        public void setLatency(int newLatency)
        {
            // Rounds up to a power of two, so 100 becomes 128; any value above 2 therefore becomes
            // a multiple of four, which suits the four-wide loops.
            latency = Mathf.NextPowerOfTwo(newLatency);
        }

        public PlayHead getPlayHead()
        {
            return playHead;
        }

        public void setCutThreshold(float cutoffInDBs)
        {
            // Abs keeps the threshold non-negative, because process compares it with a
            // non-negative level.
            cutoffThreshold = Math.Abs(MathExt.dbToFraction(cutoffInDBs));
        }

        public Synthesis.Voice createVoice(int midiNote, float detuneInCents = 0f)
        {
            var v = new Voice(this);
            v.midiNote = midiNote;

            addVoice(v);

            numVoices++;
            return v;
        }

        public Synthesis.Voice createVoice()
        {
            var v = new Voice(this);

            addVoice(v);

            numVoices++;
            return v;
        }

        public void addVoice(Synthesis.Voice newVoice)
        {
            // An argument that is not an FMSynth.Voice fails the cast and is ignored. The list is
            // copied, changed and swapped in with one reference assignment, so process, which
            // reads voices once per call, keeps iterating the old list unchanged.
            var v = newVoice as Voice;
            if (v != null)
            {
                List<Voice> newList = new List<Voice>(voices);
                newList.Add(v);
                voices = newList;
            }
        }

        public void removeVoice(Synthesis.Voice newVoice)
        {
            // Same copy-and-swap as addVoice; List.Remove drops only the first match, so a voice
            // that was added twice stays in the list once.
            var v = newVoice as Voice;
            if (v != null)
            {
                List<Voice> newList = new List<Voice>(voices);
                newList.Remove(v);
                voices = newList;
            }
        }

        public void addSequencer(SynthSequenceCallback<FMSynth> cb)
        {
            // Copy-and-swap like addVoice, so doSequencing keeps its snapshot even when a callback
            // adds or removes callbacks while it runs.
            List<SynthSequenceCallback<FMSynth>> newList = new List<SynthSequenceCallback<FMSynth>>(sequencers);
            newList.Add(cb);
            sequencers = newList;
        }

        public void removeSequencer(SynthSequenceCallback<FMSynth> cb)
        {
            List<SynthSequenceCallback<FMSynth>> newList = new List<SynthSequenceCallback<FMSynth>>(sequencers);
            newList.Remove(cb);
            sequencers = newList;

        }

        /// <summary>
        /// Every callback runs with the playhead still at the chunk start, and the playhead then
        /// moves forward by the chunk's frame count, so the next chunk's callbacks see the later
        /// time.
        /// </summary>
        void doSequencing(int nSamples)
        {
            List<SynthSequenceCallback<FMSynth>> audioCallbackLocal = sequencers;// For the most part sequencing always comes before synthesis
            for (int i = 0; i < audioCallbackLocal.Count; ++i)
            {
                audioCallbackLocal[i].onSequenceCallback(this, playHead);
            }
            playHead.advance(nSamples);
        }

        /// <summary>
        /// Adds each enabled voice into data; it never overwrites. Worked split: 512 frames, 2
        /// channels and latency 128 give chunkSize 128, stepSize 256, and four passes with c = 0,
        /// 256, 512 and 768.
        /// </summary>
        public void process(float[] data, int nSampleFrames, int channels, bool channelIsEmpty)
        {
            int c = 0; //from sample #0
            int e = 0;
            int samplesAvailable = nSampleFrames * channels;

            int chunkSize = Mathf.Min(nSampleFrames, latency);

            int stepSize = chunkSize * channels;

            // Scratch buffers hold one chunk of mono frames; only the final mixing loop spreads
            // samples across channels.
            accumulatedVoiceBuffer.ensureSize(chunkSize);
            envelopeBuffer.ensureSize(chunkSize);
            modulatorBuffer.ensureSize(chunkSize);

            // The list is read once, so voices added or removed during this call take effect on
            // the next call.
            List<Voice> audioCallbackLocal = voices;

            // goes through sample frames
            do
            {
                // Sequencing runs before any voice renders, so voice changes made by callbacks
                // apply to this chunk's rendering.
                doSequencing(chunkSize);

                // Set while the modulator buffer holds modulator output that no carrier has
                // consumed yet; it is declared per chunk, not per voice.
                bool carriesModulator = false;
                // e is the end index in data, and the last pass is clipped to samplesAvailable.
                // Example: 300 frames, latency 128 and 2 channels give passes ending at 256, 512
                // and 600.
                e = c + stepSize;
                int negOffset = samplesAvailable - e;
                if (negOffset < 0)
                {
                    e += negOffset;
                }
                for (int vIndex = 0; vIndex < audioCallbackLocal.Count; ++vIndex)
                {
                    Voice v = audioCallbackLocal[vIndex];
                    // A null entry is logged and skipped rather than ending the whole block.
                    if (v == null)
                    {
                        Debug.Log("Null voice in FMSynth.List!!");
                        continue;
                    }

                    if (!v.enabled)
                        continue;

                    // Both scratch buffers are static and still hold the previous voice's samples,
                    // so each voice clears them first.
                    accumulatedVoiceBuffer.clearRange(0, chunkSize);
                    var accumulated = accumulatedVoiceBuffer.getData();

                    var carryModulator = modulatorBuffer.getData();

                    Array.Clear(carryModulator, 0, chunkSize);

                    // Per Voice operations
                    var operators = v.operators;
                    for (int opIndex = 0; opIndex < operators.Count; opIndex++)
                    {
                        Voice.Operator op = operators[opIndex];
                        // Modulator operators write into the buffer that later operators read as
                        // mod; all other operators write into the voice signal. Every batch method
                        // crossfades with what the target already holds, so at mix 1 an operator
                        // replaces the buffer instead of adding to it.
                        float[] output = op.isModulator ? carryModulator : accumulated;

                        switch (op.kind)
                        {
                            case Voice.Operator.Kind.Sine:
                                // A sine always reads the modulator buffer as phase offset; if no
                                // modulator has written to it, the buffer is zero and the sine is
                                // unmodulated.
                                synthesizeBatch(op, carryModulator, output, chunkSize);
                                break;
                            case Voice.Operator.Kind.Filter:
                                // A filter always takes the voice signal as input, even when
                                // isModulator sends its result to the modulator buffer.
                                filterBatch(op, accumulated, carryModulator, output, chunkSize);
                                break;
                            case Voice.Operator.Kind.Parameter:
                                parameterBatch(op, output, chunkSize);
                                break;
                            case Voice.Operator.Kind.Noise:
                                noiseBatch(op, output, chunkSize);
                                break;
                            case Voice.Operator.Kind.RandomOffset:
                                randomOffsetBatch(op, output, chunkSize);
                                break;
                        }

                        // Modulator stuff
                        if (op.isModulator)
                        {
                            carriesModulator = true;
                        }
                        else
                        {
                            // The first non-modulator after a run of modulators clears the
                            // modulator buffer. With sine operators at mix 1, the order M1, M2,
                            // C1, C2 lets M1 modulate M2 and M2 modulate C1, while C2 gets no
                            // modulation.
                            if (carriesModulator)
                            {
                                Array.Clear(carryModulator, 0, chunkSize);
                                carriesModulator = false;
                            }
                        }
                    } // number of Operators these loops can be interleaved

                    // accumulate to sample frame samples
                    float sampleMax = 0f;
                    // Mixes this voice into frames c to e, stepping by channels, while fAccumIndex
                    // walks the mono chunk. Each value is added to the first two slots of the
                    // frame, and the sum of squares is kept for the silence check.
                    for (int chunkIndex = c, fAccumIndex = 0; chunkIndex < e; chunkIndex += channels, fAccumIndex++)
                    {
                        float v_f = accumulated[fAccumIndex] * v.volume;
                        sampleMax += v_f * v_f;
                        data[chunkIndex] += v_f;
                        data[chunkIndex + 1] += v_f;
                    }

                    if (!v.dontKillOnSilence)
                    {
                        // Level = sqrt(sum of squares) / chunkSize. For a steady amplitude a over
                        // 128 frames this is a / sqrt(128), about 0.088a.
                        sampleMax = Mathf.Sqrt(sampleMax) / chunkSize;

                        if (cutoffThreshold > sampleMax)
                        {
                            // Quiet time grows by one chunk per quiet chunk and resets on any loud
                            // chunk. With chunkSize 128 and numSamplesToCut 11025, the voice is
                            // disabled after its 87th quiet chunk in a row, because 87 x 128 =
                            // 11136 is the first total above 11025.
                            v.timeSinceLastThreshold += chunkSize;
                            if (v.timeSinceLastThreshold > numSamplesToCut)
                            {
                                v.enabled = false;
                            }
                        }
                        else
                        {
                            v.timeSinceLastThreshold = 0;
                        }
                    }
                }

                c = e;
            } while (c < samplesAvailable); // just a pseudo while loop since we fill sample frame chunk buffers...
            // SIDENOTE - operators need to synthesize the chunk not sample frame
        }
        /// <summary>
        /// Fills output with noise shaped by the operator's ADSR envelope, using four separate
        /// generator states in noiseGenerator.seed, one per SIMD lane.
        /// </summary>
        public void noiseBatch(Voice.Operator o, float[] output, int nSamples)
        {
            Vector4f mixSig;
            Vector4f leftConstant = new Vector4f(3f);
            Vector4f amplitude = new Vector4f(o.volume);

            Vector4ui vseed = new Vector4ui(o.noiseGenerator.seed[0], o.noiseGenerator.seed[1], o.noiseGenerator.seed[2], o.noiseGenerator.seed[3]);
            Vector4ui m1 = new Vector4ui(196314165u);
            Vector4ui a1 = new Vector4ui(907633515u);
            Vector4ui orMask = new Vector4ui(1073741824u);
            Vector4ui andMask = new Vector4ui(8388607u);
            Vector4ui mixOut;

            var envelope = o.envelope;

            // deltaSamplePAttack is the attack ramp position. With reciprocalAttack 0.001, 250
            // elapsed samples put the ramp at 0.25.
            float A = envelope.reciprocalAttack;
            float deltaSamplePAttack = envelope.deltaSamples * A;

            // A pending release is taken up only here, at batch start, so it begins on a chunk
            // boundary; didMoveToRelease stops it from being entered again on later batches.
            if (envelope.shouldMoveToRelease && !envelope.didMoveToRelease){
                envelope.didMoveToRelease = true;
                envelope.stage = ADSREnvelope.Stage.Release;
            }


            // In Attack, timeVec is 1, so a lane keeps attacking while its ramp value is below 1.
            // In any other stage timeVec sits one step below the first lane's ramp value, so no
            // lane attacks and every lane takes the decay path.
            Vector4f timeVec = new Vector4f(envelope.stage != ADSREnvelope.Stage.Attack ? (deltaSamplePAttack - A) : 1f);
            // The four lanes hold consecutive ramp values, and each group advances them by 4A.
            Vector4f inTimeOutTimeVec = new Vector4f(deltaSamplePAttack, deltaSamplePAttack + A, deltaSamplePAttack + A * 2f, deltaSamplePAttack + A * 3f);
            Vector4f deltaTimeVec = new Vector4f(A * 4f);
            Vector4f mask = Vector4f.Zero;
            Vector4f resultV = Vector4f.Zero;
            // dp is the per-sample decay factor: the release pole in Release and the decay pole
            // otherwise. dPVec = dp^4 moves all four lanes on by one group.
            float dp = envelope.stage == ADSREnvelope.Stage.Release ? envelope.releasePole : envelope.decayPole;
            Vector4f sustainOrZeroVec = new Vector4f(envelope.stage == ADSREnvelope.Stage.Release ? 0f : envelope.sustainLevel);
            Vector4f dPVec = new Vector4f(dp * dp * dp * dp);
            Vector4f impulse;
            float tmpAuxVol = envelope.auxVol;

            // If the ramp reaches 1 within this batch, the decay starts from a peak of 1 rather
            // than from the stored level.
            if (envelope.stage == ADSREnvelope.Stage.Attack && (deltaSamplePAttack + nSamples * A) > 1f)
            {
                tmpAuxVol = 1f;
            }
            // Decay heads toward sustain and release toward zero. With sustain 0.5 and a start of
            // 1, aux starts at 0.5 and the output 0.5 + 0.5 * dp^k falls toward 0.5. The lanes
            // start at aux times dp^0 to dp^3, so consecutive samples continue one curve.
            float initAuxVal = envelope.stage == ADSREnvelope.Stage.Release ? tmpAuxVol : tmpAuxVol - envelope.sustainLevel;
            Vector4f auxVec = new Vector4f(initAuxVal, initAuxVal * dp, initAuxVal * dp * dp, initAuxVal * dp * dp * dp);

            Vector4f multMask, readInSignal; // for multiplication
            // All bits set (Multiplicative) makes multMask the incoming buffer value; no bits
            // (Additive) makes it 1.
            Vector4f allBitsInZero = SimdExt.vAllBits;
            if (o.op != Voice.Operator.Operation.Multiplicative)
            {
                allBitsInZero = SimdExt.vNoBits;
            }

            Vector4f vMix = new Vector4f(o.mix);
            Vector4f vMixMinus = new Vector4f(1f - o.mix);
            var vFinalOne = SimdExt.vOne;
            Vector4f vDenormal = new Vector4f(EnvironmentTuning.denormalFlush);

            for (int n = 0; n < nSamples; n += 4)
            {
                readInSignal = output.GetVector(n);
                // One linear congruential step per lane, wrapping modulo 2^32.
                vseed = vseed * m1 + a1;
                // The shift and andMask keep 23 seed bits as a float mantissa, and orMask supplies
                // fixed exponent bits. Reinterpreting as floats therefore varies only the
                // mantissa, and leftConstant is then subtracted.
                mixOut = vseed.ArithmeticRightShift(9);
                mixOut = mixOut & andMask | orMask;
                mixSig = (Vector4f)mixOut - leftConstant;

                // Envelope
                mask = timeVec.CompareNotLessEqual(inTimeOutTimeVec);
                // CompareNotLessEqual sets all bits where timeVec exceeds the ramp. The & and
                // AndNot pair uses this to pick, per lane, either the ramp value or sustainOrZero
                // plus aux.
                resultV = inTimeOutTimeVec & mask | mask.AndNot(sustainOrZeroVec + auxVec);

                // Attacking lanes keep aux unchanged with a factor of 1, and decaying lanes
                // multiply it by dp^4, so aux only starts shrinking once a lane leaves the attack.
                impulse = (mask & vFinalOne) | mask.AndNot(dPVec);
                inTimeOutTimeVec += deltaTimeVec;
                auxVec *= impulse;
                // Lanes whose aux is at or below the denormal flush level are set to zero.
                auxVec &= vDenormal.CompareLessThan(auxVec);


                // Multiplication placed here
                multMask = readInSignal & allBitsInZero | allBitsInZero.AndNot(vFinalOne);
                // output = noise * multMask * mix * envelope * volume + input * (1 - mix).
                mixSig = mixSig * multMask * vMix * resultV * amplitude + readInSignal * vMixMinus;
                output.SetVector(mixSig, n);
            }

            // Seeds are stored back so the noise continues instead of repeating every batch.
            o.noiseGenerator.seed[0] = vseed.X;
            o.noiseGenerator.seed[1] = vseed.Y;
            o.noiseGenerator.seed[2] = vseed.Z;
            o.noiseGenerator.seed[3] = vseed.W;

            // Gives 1.0 in lanes past the attack; if the final lane is past it, the envelope moves
            // to Decay.
            mask = mask.AndNot(Vector4f.One);
            if (mask.W > 0f && envelope.stage == ADSREnvelope.Stage.Attack) // we moved from attack to decaying...
            {
                envelope.stage = ADSREnvelope.Stage.Decay;
            }
            // The last lane's output becomes the start level for the next batch's decay or
            // release.
            envelope.auxVol = resultV.W;
            envelope.deltaSamples += nSamples;

            // Once deltaSamples reaches attackTime it is held there, so it does not keep growing.
            envelope.deltaSamples = envelope.deltaSamples > envelope.attackTime ? envelope.attackTime : envelope.deltaSamples; // clip?  we want it to peak
        }

        /// <summary>
        /// Writes the constant currentParameterValue, which reset draws on each play, through the
        /// same multMask and mix logic as the other batch methods; no envelope is applied.
        /// </summary>
        public void randomOffsetBatch(Voice.Operator o, float[] output, int nSamples)
        {
            // Envelope params
            Vector4f amplitude = new Vector4f(o.volume);

            // For output
            Vector4f resultV, cParam = new Vector4f(o.currentParameterValue), multMask;
            Vector4f multMaskIsZero = SimdExt.vAllBits;
            if (o.op != Voice.Operator.Operation.Multiplicative)
            {
                multMaskIsZero = SimdExt.vNoBits;
            }
            Vector4f readInSignal;

            Vector4f vMix = new Vector4f(o.mix);
            Vector4f vMixMinus = new Vector4f(1f - o.mix);

            var vFinalOne = SimdExt.vOne;

            for (int n = 0; n < nSamples; n += 4)
            {
                readInSignal = output.GetVector(n);
                multMask = readInSignal & multMaskIsZero | multMaskIsZero.AndNot(vFinalOne);
                resultV = cParam * multMask * vMix * amplitude + readInSignal * vMixMinus;
                output.SetVector(resultV, n);
            }
        }

        /// <summary>
        /// Outputs a linear ramp from startingValue to goal, where lane k sits at min((deltaSamples
        /// + k) * omega, 1). With omega 0.001, start 0 and goal 1, the output is 0.5 at sample 500
        /// and holds 1 from sample 1000.
        /// </summary>
        public void parameterBatch(Voice.Operator o, float[] output, int nSamples)
        {
            var smoothStepFilter = o.smoothStepFilter;
            // If currentParameterValue was changed outside this method, the ramp is rebased so it
            // starts from that value.
            if (smoothStepFilter.currentValue != o.currentParameterValue)
            {
                smoothStepFilter.currentValue = smoothStepFilter.startingValue = o.currentParameterValue;
            }

            // Envelope params
            Vector4f amplitude = new Vector4f(o.volume), sMax = new Vector4f();
            Vector4f del = new Vector4f(smoothStepFilter.deltaSamples, smoothStepFilter.deltaSamples + 1, smoothStepFilter.deltaSamples + 2, smoothStepFilter.deltaSamples + 3);
            Vector4f omegaV = new Vector4f(smoothStepFilter.omega);
            Vector4f goalV = new Vector4f(smoothStepFilter.goal);
            Vector4f stV = new Vector4f(smoothStepFilter.startingValue);


            // For output
            Vector4f resultV = new Vector4f(), multMask;
            Vector4f multMaskIsZero = SimdExt.vAllBits;
            if (o.op != Voice.Operator.Operation.Multiplicative)
            {
                multMaskIsZero = SimdExt.vNoBits;
            }
            Vector4f readInSignal;

            Vector4f vMix = new Vector4f(o.mix);
            Vector4f vMixMinus = new Vector4f(1f - o.mix);

            var vFinalOne = SimdExt.vOne;

            Vector4f two = new Vector4f(2);
            Vector4f three = new Vector4f(3);
            Vector4f four = new Vector4f(4);
            for (int n = 0; n < nSamples; n += 4)
            {
                readInSignal = output.GetVector(n);
                sMax = VectorOperations.Min(del * omegaV, vFinalOne);
                resultV = goalV * (sMax) + stV * (vFinalOne - sMax);
                del += four;
                multMask = readInSignal & multMaskIsZero | multMaskIsZero.AndNot(vFinalOne);
                sMax = resultV * multMask * vMix * amplitude + readInSignal * vMixMinus;
                output.SetVector(sMax, n);
            }
            // Once the ramp is complete, deltaSamples is pinned to round(1/omega) so it does not
            // keep growing.
            smoothStepFilter.deltaSamples += nSamples;
            if (smoothStepFilter.deltaSamples * smoothStepFilter.omega > 1f)
            {
                smoothStepFilter.deltaSamples = Mathf.RoundToInt(1f / smoothStepFilter.omega);
            }
            // The final ramp value, taken before mix and volume, is stored so the next call and
            // parameterSetGoal continue from it.
            smoothStepFilter.currentValue = resultV.W;
            o.currentParameterValue = smoothStepFilter.currentValue;
        }

        /// <summary>
        /// Runs a state-variable filter over the voice signal, with the cutoff moved per sample by
        /// the modulator buffer and the envelope. Coefficients are computed four lanes at a time,
        /// but the recursion runs sample by sample because each step needs the state left by the
        /// previous one.
        /// </summary>
        public void filterBatch(Voice.Operator o, float[] input, float[] mod, float[] output, int nSamples)
        {
            // log2(1 / normalizedFrequency) * modulationDepth: the octave span from the base
            // cutoff up to normalized frequency 1. A base of 0.25 at depth 1 gives 2 octaves.
            Vector4f envelopeOctaves = new Vector4f(Mathf.Log(1f / o.filter.normalizedFrequency)) * SimdExt.vLN2Rec;
            var depth = new Vector4f(o.modulationDepth);

            envelopeOctaves *= depth;

            Vector4f overQ = new Vector4f(1f / o.filter.Q); // 1 / Q

            Vector4f one = SimdExt.vOne;

            Vector4f p0Fixed = new Vector4f(0.02000330f);
            Vector4f p1Fixed = new Vector4f(0.317550f);
            Vector4f commonFactor;
            Vector4ui wSinExp;

            Vector4f normVecPI = new Vector4f(o.filter.normalizedFrequency) * SimdExt.vPi;

            Vector4f containerSin = new Vector4f(o.filter.f);

            Vector4f mask;

            Vector4f minExponent = new Vector4f(-126.0f);
            Vector4f exponentBias = new Vector4f(126.942696f);

            Vector4f mantissaScale = new Vector4f(8388608.0f);
            float[] envelopeRescale = envelopeBuffer.getData();
            // The envelope fills the shared envelopeBuffer for this chunk before the loop reads
            // it.
            o.envelope.processBatch(envelopeRescale, nSamples);
            Vector4f mask0Filt = SimdExt.vNoBits;
            Vector4f mask1Filt = SimdExt.vNoBits;
            Vector4f mask2Filt = SimdExt.vNoBits;
            // Exactly one selector gets all bits: LP keeps the V2 result, HP the Y1 result, and BP
            // the Z1 result.
            if (o.filterType == Voice.Operator.FilterTypes.LP)
            {
                mask0Filt = SimdExt.vAllBits;
            }
            else if (o.filterType == Voice.Operator.FilterTypes.HP)
            {
                mask1Filt = SimdExt.vAllBits;
            }
            else
            {
                mask2Filt = SimdExt.vAllBits;
            }

            // Per-lane scratch arrays used twice each: containerOut holds g and then the low-pass,
            // Ss holds g + 1/Q and then the band-pass, and Cs holds the normalising factor and
            // then the high-pass.
            float[] Cs = new float[4];
            float[] Ss = new float[4];
            float[] containerOut = new float[4];
            uint[] wsi = new uint[4];

            float lZ1, lZ2;
            // Getting of Z1 and Z2 outside so that register allocator doesnt have to accommadate
            lZ1 = o.filter.z1;
            lZ2 = o.filter.z2;

            float At, Y1, Z1, V2;
            Vector4f allBitsInZero = SimdExt.vAllBits;
            if (o.op != Voice.Operator.Operation.Multiplicative)
            {
                allBitsInZero = SimdExt.vNoBits;
            }
            Vector4f multMask, readInSignal; // for multiplication
            Vector4f vMix = new Vector4f(o.mix);
            Vector4f vMixMinus = new Vector4f(1f - o.mix);
            Vector4f Amp = new Vector4f(o.volume);


            // input is the voice buffer, so this offset stays in that buffer for every later
            // operator.
            input[0] += 0.00000000001f; // prevent initial stage denormals
            for (int n = 0; n < nSamples; n += 4)
            {
                // compute modded EF to push into freq
                mask = VectorOperations.Max(mod.GetVector(n), minExponent);

                // Exponent in octaves: the modulator value, floored at -126, plus envelope times
                // envelopeOctaves. With a base of 0.25, depth 1, envelope 0.5 and no modulation
                // this is 1 octave, so the cutoff term becomes 0.5 before the pi scaling.
                mask += envelopeRescale.GetVector(n) * envelopeOctaves;
                // The bias and the 2^23 scale place the exponent in the float exponent field, so
                // reinterpreting the integer bits gives roughly 2^x; the -126 floor keeps the
                // exponent in the normal range.
                mask = (mask + exponentBias) * mantissaScale;
                wSinExp = (Vector4ui)(new Vector4i((int)mask.X, (int)mask.Y, (int)mask.Z, (int)mask.W));
                containerSin = (Vector4f)wSinExp * normVecPI;


                // sinX                                                                                           
                commonFactor = containerSin * containerSin;
                // The odd polynomial x + p1 x^3 + p0 x^5 of x = pi * cutoff gives the gain g, used
                // as At below.
                containerSin = ((commonFactor * p0Fixed + p1Fixed) * commonFactor + one) * containerSin;

                containerOut.SetVector(containerSin, 0);

                // reuse mask
                mask = containerSin + overQ;
                // g + 1/Q, the weight on the first state in the high-pass node.
                Ss.SetVector(mask, 0);

                // reuse mask again gods help our senses
                mask = one / (containerSin * mask + one);

                // 1 / (g(g + 1/Q) + 1), the normalising factor for the high-pass node.
                Cs.SetVector(mask, 0);

                // Get the input samples
                readInSignal = input.GetVector(n);


                // Start filtration process  
                // filter four samples at a time
                At = containerOut[0];
                // Trapezoidal state-variable step: Y1 is high-pass, Z1 band-pass and V2 low-pass,
                // and both states advance by 2g times their node value. The same step repeats for
                // lanes 1 to 3, each with its own coefficients but sharing the running state.
                Y1 = (input[n] - Ss[0] * lZ1 - lZ2) * Cs[0];
                Z1 = lZ1 + At * Y1;
                V2 = lZ2 + At * Z1;
                lZ1 += 2f * At * Y1;
                lZ2 += 2f * At * Z1;

                containerOut[0] = V2;
                Ss[0] = Z1;
                Cs[0] = Y1;

                At = containerOut[1];
                Y1 = (input[n + 1] - Ss[1] * lZ1 - lZ2) * Cs[1];
                Z1 = lZ1 + At * Y1;
                V2 = lZ2 + At * Z1;
                lZ1 += 2f * At * Y1;
                lZ2 += 2f * At * Z1;

                containerOut[1] = V2;
                Ss[1] = Z1;
                Cs[1] = Y1;

                At = containerOut[2];
                Y1 = (input[n + 2] - Ss[2] * lZ1 - lZ2) * Cs[2];
                Z1 = lZ1 + At * Y1;
                V2 = lZ2 + At * Z1;
                lZ1 += 2f * At * Y1;
                lZ2 += 2f * At * Z1;

                containerOut[2] = V2;
                Ss[2] = Z1;
                Cs[2] = Y1;

                At = containerOut[3];
                Y1 = (input[n + 3] - Ss[3] * lZ1 - lZ2) * Cs[3];
                Z1 = lZ1 + At * Y1;
                V2 = lZ2 + At * Z1;
                lZ1 += 2f * At * Y1;
                lZ2 += 2f * At * Z1;

                containerOut[3] = V2;
                Ss[3] = Z1;
                Cs[3] = Y1;

                // using mask and container sin check/store results
                mask = containerOut.GetVector(0) & mask0Filt;
                // multMask is the incoming voice signal in Multiplicative mode and 1 otherwise.
                multMask = readInSignal & allBitsInZero | allBitsInZero.AndNot(one);

                // Only the chosen response survives the selectors; it is then scaled by multMask,
                // mix and volume and crossfaded with the input.
                mask |= Ss.GetVector(0) & mask2Filt;
                mask |= Cs.GetVector(0) & mask1Filt;
                mask = mask * multMask * vMix * Amp + readInSignal * vMixMinus;
                output.SetVector(mask, n);
            }

            // Set Z1 and Z2 back to the filter
            o.filter.z1 = lZ1;
            o.filter.z2 = lZ2;
        }

        /// <summary>
        /// Renders an enveloped sine with phase modulation from mod. Lane k of each group is at
        /// phase + k*omega, and the envelope and mix rules match noiseBatch.
        /// </summary>
        public void synthesizeBatch(Voice.Operator o, float[] mod, float[] output, int nSamples)
        {
            // SIDE NOTE - Accidental optimizations cause underlying IEEE floating points precision divergencies
            Vector4f polyb = this.polyB; //(4f / Mathf.PI);
            Vector4f polyc = this.polyC;//(-4f / (Mathf.PI * Mathf.PI));
            Vector4f polyp = this.polyP;//(0.225f);

            var signMask = SimdExt.vSignMask;
            var chunkZeroOmega = new Vector4f(o.phase, o.phase + o.omega, o.phase + o.omega * 2, o.phase + o.omega * 3);
            Vector4f containerV = Vector4f.Zero;

            Vector4f piVector = Vector4f.Pi;
            Vector4f deltaOmega = new Vector4f(o.omega * 4);

            Vector4f amplitude = new Vector4f(o.volume), sineResult;



            var PiTwo = SimdExt.vPiTwo;
            var facVec = SimdExt.vPiTwoRec;
            Vector4f fmIndex = new Vector4f(this.fmIndex);


            var finVecOne = SimdExt.vOne;

            // Envelope - Yikes, that's a lot of vectors
            Vector4f floorOffset = new Vector4f(64f), turns;

            var envelope = o.envelope;

            float A = envelope.reciprocalAttack;
            float deltaSamplePAttack = envelope.deltaSamples * A;

            if (envelope.shouldMoveToRelease && !envelope.didMoveToRelease)
            {
                envelope.didMoveToRelease = true;
                envelope.stage = ADSREnvelope.Stage.Release;
            }


            Vector4f timeVec = new Vector4f(envelope.stage != ADSREnvelope.Stage.Attack ? (deltaSamplePAttack - A) : 1f);
            Vector4f inTimeOutTimeVec = new Vector4f(deltaSamplePAttack, deltaSamplePAttack + A, deltaSamplePAttack + A * 2f, deltaSamplePAttack + A * 3f);
            Vector4f deltaTimeVec = new Vector4f(A * 4f);
            Vector4f mask = Vector4f.Zero;
            Vector4f resultV = Vector4f.Zero;
            float dp = envelope.stage == ADSREnvelope.Stage.Release ? envelope.releasePole : envelope.decayPole;
            Vector4f sustainOrZeroVec = new Vector4f(envelope.stage == ADSREnvelope.Stage.Release ? 0f : envelope.sustainLevel);
            Vector4f dPVec = new Vector4f(dp * dp * dp * dp);
            Vector4f impulse;
            float tmpAuxVol = envelope.auxVol;

            if (envelope.stage == ADSREnvelope.Stage.Attack && (deltaSamplePAttack + nSamples * A) > 1f)
            {
                tmpAuxVol = 1f;
            }
            float initAuxVal = envelope.stage == ADSREnvelope.Stage.Release ? tmpAuxVol : tmpAuxVol - envelope.sustainLevel;
            Vector4f dpPowers = new Vector4f(1f, dp, dp * dp, dp * dp * dp);
            Vector4f auxVec = new Vector4f(initAuxVal) * dpPowers;

            Vector4f multMask, readInSignal; // for multiplication
            Vector4f allBitsInZero = SimdExt.vAllBits;
            if (o.op != Voice.Operator.Operation.Multiplicative)
            {
                allBitsInZero = SimdExt.vNoBits;
            }

            Vector4f vMix = new Vector4f(o.mix);
            Vector4f vMixMinus = new Vector4f(1f - o.mix);
            Vector4f vDenormal = new Vector4f(EnvironmentTuning.denormalFlush);

            for (int n = 0; n < nSamples; n += 4)
            {
                // w_t offset only fmIndex remain
                containerV = chunkZeroOmega + mod.GetVector(n) * fmIndex;
                // Phase expressed in cycles.
                turns = facVec * containerV;

                // Round down by truncating a positively offset value
                //   See http://stackoverflow.com/questions/14650885/how-to-truncate-float-values-in-a-vector-in-sse2/14650902#14650902
                //
                turns += floorOffset;

                // The +64 and -64 make truncation act as a floor for phases above -64 cycles:
                // -1.25 becomes 62.75, truncates to 62, and ends as -2.
                turns = new Vector4f((int)turns.X, (int)turns.Y, (int)turns.Z, (int)turns.W);
                turns -= floorOffset;
                // Removing whole cycles leaves [0, 2pi), and subtracting pi moves the value into
                // [-pi, pi), the range the parabola below is built for.
                containerV -= turns * PiTwo;
                containerV -= piVector;

                // Parabola B x + C x|x|, with signMask giving |x|; at x = pi/2 this gives 2 - 1 =
                // 1.
                sineResult = polyb * containerV + polyc * containerV * (containerV & signMask);
                // Each lane moves on by four samples of phase.
                chunkZeroOmega += deltaOmega;

                // p(|x| - 1)x + x; this is our polyita 
                sineResult = polyp * (sineResult * (sineResult & signMask) - sineResult) + sineResult;

                // The target buffer's current content, used for Multiplicative scaling and for the
                // (1 - mix) crossfade.
                readInSignal = output.GetVector(n);


                // Envelope check
                mask = timeVec.CompareNotLessEqual(inTimeOutTimeVec);
                // Envelope selection and stepping match noiseBatch: attacking lanes output the
                // ramp, and the rest output sustainOrZero plus the decaying aux.
                resultV = inTimeOutTimeVec & mask | mask.AndNot(sustainOrZeroVec + auxVec);

                impulse = (mask & finVecOne) | mask.AndNot(dPVec);
                inTimeOutTimeVec += deltaTimeVec;
                auxVec *= impulse;
                auxVec &= vDenormal.CompareLessThan(auxVec);


                // Multiplication placed here
                multMask = readInSignal & allBitsInZero | allBitsInZero.AndNot(finVecOne);

                // In Additive mode at mix 1 the sine replaces the buffer content; at mix 0.5 the
                // two are averaged.
                sineResult = sineResult * multMask * vMix * resultV * amplitude + readInSignal * vMixMinus;

                output.SetVector(sineResult, n);
            }
            // Only the unmodulated advance is kept; the modulator's phase contribution is not
            // stored.
            o.phase += nSamples * o.omega;
            // Subtracts whole turns, so 7.0 rad becomes about 0.717 rad.
            o.phase -= (int)(MathExt.fPiTwoRec * o.phase) * MathExt.fPiTwo;

            mask = mask.AndNot(Vector4f.One);
            // Same attack-to-decay change, peak hand-off and deltaSamples clipping as at the end
            // of noiseBatch.
            if ((envelope.stage == ADSREnvelope.Stage.Attack) && mask.W > 0f)
            {
                envelope.stage = ADSREnvelope.Stage.Decay;
            }
            envelope.auxVol = resultV.W;
            envelope.deltaSamples += nSamples;

            envelope.deltaSamples = envelope.deltaSamples > envelope.attackTime ? envelope.attackTime : envelope.deltaSamples; // clip?  we want it to peak
        }

        public void integerPhaseWrap()
        {

        }

        // 4 chunk size is too small a divergence to depart from SSE
        // environment ideal array size is the lowest denominator which is 4
        private static CResizableContainer<float> accumulatedVoiceBuffer =
            new CResizableContainer<float>();
        /// <summary>
        /// These fields are static, so every FMSynth instance shares the scratch buffers. process
        /// resizes them with ensureSize, and their contents only mean something within one pass.
        /// </summary>
        private static CResizableContainer<float> envelopeBuffer =
            new CResizableContainer<float>();
        private static CResizableContainer<float> modulatorBuffer =
            new CResizableContainer<float>();

        /// <summary>
        /// Per-note state: the ordered operator list that process runs top to bottom each chunk,
        /// plus the host synth whose playhead time play records.
        /// </summary>
        public class Voice : Synthesis.Voice
        {
            public List<Operator> operators;
            public FMSynth hostSynth;

            public Voice(FMSynth s) : base(s)
            {
                operators = new List<Operator>();
                hostSynth = s;
                dontKillOnSilence = false;
            }

            /// <summary>
            /// One processing stage of a voice. kind picks the batch method, isModulator picks the
            /// target buffer, and op, mix and volume set how its signal combines with that buffer.
            /// </summary>
            public class Operator
            {
                public enum Kind
                {
                    Noise,
                    Sine,
                    Filter,
                    Parameter,
                    RandomOffset,
                }

                public enum Operation
                {
                    Additive,
                    Multiplicative,
                }

                public enum FilterTypes
                {
                    LP,
                    HP,
                    BP
                }

                public Kind kind;
                public Operation op;
                /// <summary>
                /// phase and omega are radians and radians per sample; reset restores phase to
                /// phaseOffset.
                /// </summary>
                public float phase, phaseOffset, omega;
                public ADSREnvelope envelope;
                public float volume;
                public float mix;
                /// <summary>
                /// Multiplier on the voice frequency in setPitch; 2 puts the operator an octave up.
                /// </summary>
                public float pitchRelation;

                /// <summary>
                /// Scales envelopeOctaves in filterBatch; at 0 the envelope no longer moves the
                /// cutoff.
                /// </summary>
                public float modulationDepth;
                /// <summary>
                /// Fixed operators keep their omega when setPitch runs.
                /// </summary>
                public bool isFixed;
                public bool isModulator;
                public SVFBiquad filter;
                public FilterTypes filterType;

                public WhiteNoise noiseGenerator = new WhiteNoise();

                public Func<float> randomizer;

                public float currentParameterValue;
                public SmoothStep smoothStepFilter = SmoothStep.constant(0);


                /// <summary>
                /// Defaults give an additive sine at full mix and volume, with the ADSR set from
                /// four zeros and omega 0.
                /// </summary>
                public Operator()
                {
                    volume = 1f;
                    envelope = new ADSREnvelope();
                    envelope.setADSR(0, 0, 0, 0);
                    kind = Kind.Sine;
                    op = Operation.Additive;
                    phaseOffset = phase = omega = 0;
                    pitchRelation = 1f;
                    isFixed = false;
                    isModulator = false;
                    mix = 1f;
                    currentParameterValue = 0;
                    modulationDepth = 0;
                }

                /// <summary>
                /// Called from Voice.play for every operator. It needs a randomizer when kind is
                /// RandomOffset, and it clears filter memory whatever the kind.
                /// </summary>
                public void reset()
                {
                    envelope.stop();

                    phase = phaseOffset;
                    if (kind == Kind.RandomOffset)
                    {
                        currentParameterValue = randomizer();
                    }

                    filter.z1 = filter.z2 = 0;
                }

                public void parameterSetGoal(float goal, float timeInMs)
                {
                    if (float.IsInfinity(goal) || float.IsNaN(goal))
                    {
                        return;
                    }
                    float st = currentParameterValue;
                    var smooth = SmoothStep.design(goal, timeInMs);
                    smooth.currentValue = smooth.startingValue = st;
                    smoothStepFilter = smooth;
                }

                public void parameterSetValue(float value)
                {
                    float st = currentParameterValue;
                    var smooth = SmoothStep.constant(value);
                    smooth.currentValue = smooth.startingValue = st;
                    smoothStepFilter = smooth;
                }
            }

            /// <summary>
            /// Only starts the envelope release; the voice stays enabled until stop is called or,
            /// unless dontKillOnSilence is set, silence detection in process disables it.
            /// </summary>
            public override void release()
            {
                foreach (var op in operators)
                {
                    op.envelope.release();
                }
            }

            public override void stop()
            {
                enabled = false;

                foreach (var op in operators)
                {
                    op.envelope.stop();
                }
            }

            public override void play(float volumeInDBs)
            {
                // Disabling first and enabling last means process skips this voice while its
                // operators are being reset.
                enabled = false;
                // Linear gain that process applies to every sample of this voice.
                volume = MathExt.dbToFraction(volumeInDBs);
                foreach (var op in operators)
                {
                    op.reset();
                }
                timeAtPlay = (float)hostSynth.getPlayHead().timeInSeconds;
                // Resets the silence counter so a replayed voice gets the full numSamplesToCut
                // before it can be disabled.
                timeSinceLastThreshold = 0;
                enabled = true; // Last op
            }

            public override void play()
            {
                enabled = false;
                foreach (var op in operators)
                {
                    op.reset();
                }
                timeAtPlay = (float)hostSynth.getPlayHead().timeInSeconds;
                timeSinceLastThreshold = 0;
                enabled = true; // Last op
            }

            public Operator createAndAddOperator()
            {
                var op = new Operator();
                operators.Add(op);
                return op;
            }

            /// <summary>
            /// Marked fixed so setPitch leaves it alone; the randomizer is first called by reset
            /// when the voice plays.
            /// </summary>
            public Operator createAndAddRandomOffset(Func<float> randomizer)
            {
                Operator op = new Operator();
                op.kind = Operator.Kind.RandomOffset;
                op.isFixed = true;
                op.randomizer = randomizer;
                operators.Add(op);
                return op;
            }

            public Operator createAndAddRandomOffset()
            {
                var rng = new Utils.CheapRandom(0);
                return createAndAddRandomOffset(rng.random11);
            }

            public Operator createAndAddFilter(Operator.FilterTypes filterType, float cutoff, float Q)
            {
                Operator op = new Operator();
                op.kind = Operator.Kind.Filter;
                op.filterType = filterType;
                op.isFixed = true;

                op.filter.design(cutoff, Q);

                op.envelope.isVCA = false;
                operators.Add(op);
                return op;
            }

            public Operator createAndAddParameter(float initialValue)
            {
                Operator op = new Operator();
                op.kind = Operator.Kind.Parameter;
                op.isFixed = true;
                operators.Add(op);

                // Added to the list first, then set; the ramp starts from currentParameterValue,
                // which is 0 for a new operator.
                op.parameterSetValue(initialValue);
                return op;
            }

            public override void setPitch(float freq)
            {
                foreach (var op in operators)
                {
                    if (!op.isFixed)
                    {
                        // omega = pitchRelation * 2pi * freq / sampleRate, computed in double and
                        // stored as float; 440 Hz at 44100 Hz with relation 1 gives about 0.0627
                        // rad per sample.
                        op.omega = (float)(op.pitchRelation * 2.0 * Math.PI * freq / EnvironmentTuning.sampleRate);
                    }
                }
            }
        }
    }
}
