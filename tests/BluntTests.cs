using System;
using System.Collections.Generic;
using System.Linq;
using Blunt.ImageSignalTransforms;
using Blunt.Probability.Music;
using Blunt.Sound.GenerativeMusic;
using Blunt.Synthesis;
using UnityEngine;
using Xunit;
using Op = Blunt.Synthesis.FMSynth.Voice.Operator;

public class BluntTests
{
    // Renders blocks of frames stereo frames and returns the peak of each block.
    static List<float> Render(Action<float[], int, int, bool> process, int blocks, int frames = 128)
    {
        var peaks = new List<float>();
        var data = new float[frames * 2];
        for (int b = 0; b < blocks; ++b)
        {
            // Each block starts from silence, so its peak reflects only what process wrote into
            // it.
            Array.Clear(data);
            process(data, frames, 2, true);
            Assert.All(data, s => Assert.True(float.IsFinite(s)));
            peaks.Add(data.Max(Math.Abs));
        }
        return peaks;
    }

    static FMSynth.Voice Carrier(FMSynth synth, out Op carrier, float a, float d, float s, float r)
    {
        // The out parameter hands back the carrier so that a test can read its envelope.
        var v = (FMSynth.Voice)synth.createVoice();
        carrier = v.createAndAddOperator();
        carrier.envelope.setADSR(a, d, s, r);
        return v;
    }

    /// <summary>
    /// Follows one voice with modulators, noise, three filters and a multiplicative gain from
    /// note-on through release to being disabled, then checks a hard stop.
    /// </summary>
    [Fact]
    public void FmVoice_RendersFadesOnReleaseDisablesWhenSilentAndStops()
    {
        var synth = new FMSynth();
        var v = (FMSynth.Voice)synth.createVoice(69);
        Op offset = v.createAndAddRandomOffset();
        offset.isModulator = true;
        Op mod = v.createAndAddOperator();
        mod.isModulator = true;
        mod.mix = 0.5f;
        mod.pitchRelation = 2;
        mod.volume = 0.3f;
        mod.envelope.setADSR(1, 100, 0.5f, 50);
        Op carrier = v.createAndAddOperator();
        carrier.envelope.setADSR(5, 50, 0.5f, 50);
        Op noise = v.createAndAddOperator();
        noise.kind = Op.Kind.Noise;
        noise.mix = 0.1f;
        noise.envelope.setADSR(1, 30, 0.2f, 50);
        foreach (var type in new[] { Op.FilterTypes.LP, Op.FilterTypes.HP, Op.FilterTypes.BP })
            v.createAndAddFilter(type, type == Op.FilterTypes.HP ? 100 : 3000, 0.7f).envelope.setADSR(0, 0, 1, 0);
        Op gain = v.createAndAddParameter(0.5f);
        gain.op = Op.Operation.Multiplicative;
        v.setPitch(440);

        var data = new float[256];
        v.play(-6f);
        synth.process(data, 128, 2, true);
        Assert.True(data.Max() > 0.01f);
        for (int i = 0; i < data.Length; i += 2)
            Assert.Equal(data[i], data[i + 1]);

        // Envelope times are milliseconds (an attack of 10 is a 480-sample ramp in the next test),
        // so 100 blocks, 12,800 samples, pass every attack and decay here and the peak is the
        // sustain level.
        List<float> held = Render(synth.process, 100);
        Assert.InRange(held.Last(), 0.02f, 0.5f);
        v.release();
        List<float> released = Render(synth.process, 50);
        // The 50 ms release is 2,400 samples, under 19 blocks, so after 50 blocks the voice is
        // near silent.
        Assert.True(released[5] < held.Last() && released[49] < 1e-4f);
        // The voice is silent but still enabled; it is disabled only within the next 100 blocks.
        Assert.True(v.enabled);
        Render(synth.process, 100);
        Assert.False(v.enabled);

        v.play(-6f);
        Assert.True(Render(synth.process, 10).Last() > 0.01f);
        // stop skips the release, so the next block is exactly zero.
        v.stop();
        Assert.Equal(0f, Render(synth.process, 1)[0]);
    }

    [Fact]
    public void FmEnvelope_RampsDecaysToSustainReleasesAndSweepsTheFilter()
    {
        var synth = new FMSynth();
        // 375 Hz: one period every 128 samples, so each block's peak is the envelope there.
        FMSynth.Voice v = Carrier(synth, out _, 10, 20, 0.5f, 20);
        v.setPitch(375);
        v.play();
        List<float> p = Render(synth.process, 40);
        Assert.True(p[0] < p[1] && p[1] < p[2] && p[2] < 0.9f);     // 480-sample ramp
        // The attack ends inside block 3 and the 960-sample decay by block 12, so by block 39 only
        // the 0.5 sustain remains.
        Assert.InRange(p.Take(6).Max(), 0.95f, 1.01f);
        Assert.InRange(p[39], 0.49f, 0.51f);
        v.release();
        p = Render(synth.process, 40);
        // A release of 20 is 960 samples, 7.5 blocks, so block 0 still holds most of the sustain.
        Assert.True(p[0] > 0.3f && p[39] == 0f);

        // Released in the middle of its attack, the level falls from where the ramp was.
        v.play();
        float reached = Render(synth.process, 2)[1];
        v.release();
        p = Render(synth.process, 3);
        // Two blocks, 256 samples, fall mid-attack; the release starts from that partial level
        // with no jump upward.
        Assert.True(p[0] <= reached && p[2] < p[0]);

        // The filter's envelope opens a low cutoff by half the octaves up to the sample rate.
        var filtered = Carrier(new FMSynth(), out _, 0, 0, 1, 0);
        Op lp = filtered.createAndAddFilter(Op.FilterTypes.LP, 200, 0.7f);
        lp.modulationDepth = 0.5f;
        // A depth of 0.5 starts the cutoff at 200 * sqrt(48,000 / 200), about 3.1 kHz, above the 2
        // kHz tone; as the envelope decays over 40 ms (15 blocks) the cutoff returns to 200 Hz,
        // more than three octaves below the tone.
        lp.envelope.setADSR(0, 40, 0, 0);
        filtered.setPitch(2000);
        filtered.play();
        p = Render(filtered.hostSynth.process, 120);
        Assert.True(p[0] > 0.5f && p[119] < 0.02f);
    }

    [Fact]
    public void ImageAnalysis_BoxFiltersBothAxesFindsTheMajorColourAndTheSpectrum()
    {
        // 8 x 8: red grows down the rows, green along the columns.
        var image = new Color32[64];
        for (int i = 0; i < 64; ++i)
            image[i] = new Color32((byte)(32 * (i / 8)), (byte)(32 * (i % 8)), 0, 255);
        var settings = new ColourBoxFilterKernel1D.BoxFilterSettings { imageWidth = 8, imageHeight = 8, kernelSize = 0.5f };
        var colour = new ColourImageCoeffs1D();
        colour.bufferSize = 3;
        // Sizes are rounded up: 3 reads back as 4.
        Assert.Equal(4, colour.bufferSize);
        var intensity = new ImageCoeffs1D();
        intensity.bufferSize = 4;

        // Each box is two rows by the four middle columns.
        ColourBoxFilterKernel1D.analyse(image, colour, settings);
        ColourBoxFilterKernel1D.analyse(image, intensity, settings);
        for (int i = 0; i < 4; ++i)
        {
            // Box i averages rows 2i and 2i+1, giving red 32 * (2i + 0.5); columns 2 to 5 give a
            // green average of 112.
            Assert.Equal(32 * (2 * i + 0.5) / 255, colour.red[i], 9);
            Assert.Equal(112 / 255.0, colour.green[i], 9);
            Assert.Equal(0, colour.blue[i]);
            Assert.Equal((colour.red[i] + colour.green[i]) / 3, intensity.intensity[i], 9);
        }
        // Boxes two rows apart differ by 64 in red, which is 64/765 after dividing by 255 and by
        // 3.
        Assert.Equal(64 / 765.0, intensity.intensity[1] - intensity.intensity[0], 9);
        // Red and green both average 112/255, so red is picked on something other than its mean.
        Assert.Equal(ColourComponent.Red, ColourAnalysis.majorColourComponent(colour));

        // Swapped, the boxes run along the columns from the right edge.
        settings.swapAxis = true;
        ColourBoxFilterKernel1D.analyse(image, colour, settings);
        ColourBoxFilterKernel1D.analyse(image, intensity, settings);
        for (int i = 0; i < 4; ++i)
        {
            Assert.Equal(112 / 255.0, colour.red[i], 9);
            // Box 0 takes columns 7 and 6, so green falls by 64 with each box.
            Assert.Equal(32 * (6.5 - 2 * i) / 255, colour.green[i], 9);
        }
        Assert.Equal(-64 / 765.0, intensity.intensity[1] - intensity.intensity[0], 9);

        // A kernel as long as the boxed axis is cut to the other axis: 4 x 8 upright, then 8 x 4 swapped.
        settings = new ColourBoxFilterKernel1D.BoxFilterSettings { imageWidth = 4, imageHeight = 8, kernelSize = 1 };
        ColourBoxFilterKernel1D.analyse(image, colour, settings);
        ColourBoxFilterKernel1D.analyse(image, intensity, settings);
        // Read 4 wide, row r is entries 4r to 4r+3: box 3 (entries 24 to 31) is red 96 throughout,
        // and box 0 (entries 0 to 7) has greens from 0 to 224 averaging 112.
        Assert.Equal(32 * 3 / 255.0, colour.red[3], 9);
        Assert.Equal(32 * 3.5 / 255, colour.green[0], 9);
        Assert.Equal((colour.red[3] + colour.green[3]) / 3, intensity.intensity[3], 9);
        settings = new ColourBoxFilterKernel1D.BoxFilterSettings { imageWidth = 8, imageHeight = 4, kernelSize = 1, swapAxis = true };
        ColourBoxFilterKernel1D.analyse(image, colour, settings);
        ColourBoxFilterKernel1D.analyse(image, intensity, settings);
        // Read 8 wide and 4 high, box 0 is columns 7 and 6 (red averaging 32 * 1.5), and box 3 is
        // columns 1 and 0 (green averaging 32 * 0.5).
        Assert.Equal(32 * 1.5 / 255, colour.red[0], 9);
        Assert.Equal(32 * 0.5 / 255, colour.green[3], 9);
        Assert.Equal((colour.red[0] + colour.green[0]) / 3, intensity.intensity[0], 9);

        // Excess counts only from the third entry of a run: blue's runs of two leave it out.
        colour.bufferSize = 8;
        double[] blue = { 1, 1, 0, 1, 1, 0, 0, 0 }, red = { 0, 0, 0, 0, 0, 0.2, 0.2, 0.2 };
        for (int i = 0; i < 8; ++i)
        {
            colour.red[i] = red[i];
            colour.green[i] = 0;
            colour.blue[i] = blue[i];
        }
        Assert.Equal(ColourComponent.Red, ColourAnalysis.majorColourComponent(colour));
        FloatColour dev = ColourAnalysis.rgbDeviation(colour);
        // Each value equals the channel's sum over 8 entries: three 0.2s for red, four 1s for
        // blue.
        Assert.Equal(0.6 / 8, dev.red, 5);
        Assert.Equal(0, dev.green);
        Assert.Equal(4 / 8.0, dev.blue, 5);

        // Unscaled forward transform with the e^(-i...) sign over interleaved pairs.
        var fft = new FourierTransform1D();
        for (int t = 0; t < 8; ++t)
        {
            colour.red[t] = 1;
            // Two cosine cycles over 8 samples put 4 into the real parts of bins 2 and 6, which
            // are entries 4 and 12 of the pairs, while eight ones give 8 in bin 0.
            colour.green[t] = Math.Cos(2 * Math.PI * 2 * t / 8);
            colour.blue[t] = 0;
        }
        fft.forward3D(colour);
        Assert.Equal(16, colour.ftRed.size());
        Assert.Equal(8, colour.ftRed[0], 9);
        Assert.Equal(4, colour.ftGreen[4], 9);
        Assert.Equal(4, colour.ftGreen[12], 9);
        Assert.Equal(0, colour.ftGreen[2], 9);
        intensity.bufferSize = 8;
        for (int t = 0; t < 8; ++t)
            intensity.intensity[t] = Math.Sin(2 * Math.PI * t / 8);
        fft.forward1D(intensity);
        // One sine cycle gives bin 1 an imaginary part of -4 (entry 3) and bin 7 an imaginary part
        // of +4 (entry 15).
        Assert.Equal(-4, intensity.ftIntensity[3], 9);
        Assert.Equal(4, intensity.ftIntensity[15], 9);
        Assert.Equal(0, intensity.ftIntensity[2], 9);
    }

    [Fact]
    public void ImageSynth_ResynthesizesCrossfadesAndPlaysItsVoices()
    {
        Host.Reset();
        Host.Run(6);
        var coeffs = new ColourImageCoeffs1D();
        coeffs.bufferSize = 8;
        for (int t = 0; t < 8; ++t)
        {
            coeffs.red[t] = 0.8;
            coeffs.green[t] = t % 2 * 0.5;
            coeffs.blue[t] = 0.6;
        }
        var synth = new ImageSynth();
        var v = (ImageSynth.Voice)synth.createVoice();
        v.addOscillator(1f);
        v.setPitch(375f);
        v.adsr.setADSR(0, 0, 1, 20);
        v.play(-6f);
        Assert.Equal(0f, Render(synth.process, 1, 480)[0]);   // nothing until a waveform exists

        synth.resynthesize(coeffs);
        float[][] rebuilt = synth.bufferTwo;
        var data = new float[960];
        synth.process(data, 480, 2, true);
        Assert.True(data.Max() > 0.05f);
        Assert.Contains(data, s => s != 0f);
        Assert.NotEqual(data.Where((s, i) => i % 2 == 0), data.Where((s, i) => i % 2 == 1));

        // A new picture waits until the crossfade (half the time since the last call) is done.
        Host.Run(1);
        synth.resynthesize(coeffs);
        Assert.Same(rebuilt, synth.bufferTwo);
        // Ten 480-frame blocks, 0.1 s, let the crossfade finish, so the next call builds a new
        // buffer.
        Render(synth.process, 10, 480);
        synth.resynthesize(coeffs);
        Assert.NotSame(rebuilt, synth.bufferTwo);

        // Voices made while the audio thread renders leave the list it is reading alone.
        Exception thrown = null;
        var audio = new System.Threading.Thread(() =>
        {
            try { for (int n = 0; n < 300; ++n) synth.process(new float[960], 480, 2, true); }
            catch (Exception e) { thrown = e; }
        });
        audio.Start();
        while (audio.IsAlive) synth.createVoice();
        Assert.Null(thrown);

        v.release();
        List<float> p = Render(synth.process, 20, 480);
        // A release of 20 is two blocks: block 0 still sounds and block 19 is silent, yet the
        // voice stays enabled a while longer.
        Assert.True(p[0] > 0.05f && p[19] == 0f && v.enabled);
        Render(synth.process, 20, 480);
        Assert.False(v.enabled);
    }

    [Fact]
    public void PlayHead_AdvancesAndMeasuresToTheNextBarBeatAndDivision()
    {
        var p = new PlayHead();
        p.advance(5 * 24000);   // 120 beats a minute at 48 kHz
        // 120,000 samples are 5 beats and 2.5 s; bar 1, beat 1 means four beats a bar, with bars
        // and beats counted from 0.
        Assert.Equal((1, 1, 0, 5.0, 2.5), (p.bars, p.beats, p.divs, p.preciseTiming, p.timeInSeconds));
        Assert.Equal(0, p.getDistanceToNextBeat().beats);
        Assert.Equal(3, p.getDistanceToNextBar(1, 0, 0, 0).beats, 9);
        Assert.Equal(3, p.getDistanceToNextBar(2, 0, 0, 0).beats, 9);     // to bar 2, the next even one
        Assert.Equal(2, p.getDistanceToNextBar(0, 3, 0, 0).beats, 9);     // beat 3 of this bar
        Assert.Equal(3, p.getDistanceToNextBar(0, 0, 0, 0).beats, 9);     // beat 0 has passed: the next bar's
        // From 5.25, beat 1 plus 0.25 of a beat lands on 5.25 itself, and beat 1 plus 8 sixteenths
        // lands on 5.5.
        Assert.Equal(0, PlayHead.getDistanceToNextBar(5.25, 0, 1, 0, 0.25f).beats, 9);
        Assert.Equal(0.25, PlayHead.getDistanceToNextBar(5.25, 0, 1, 8, 0).beats, 9);

        p.advance(1500);   // one sixteenth of a beat
        Assert.Equal((1, 0.0625f), (p.divs, p.fractionateBeat));
        // The head is at 5.0625, which is 0.9375 from beat 6 and exactly on a division.
        Assert.Equal(0.9375, p.getDistanceToNextBeat().beats, 9);
        Assert.Equal(0, p.getDistanceToNextDivision().beats, 9);
        p.advance(600);
        // 600 samples add 0.025 beats, so the head is 0.0875 into the beat and the division at
        // 0.125 is 0.0375 away.
        Assert.Equal(0.0375, p.getDistanceToNextDivision().beats, 9);
    }

    [Fact]
    public void CallbackSequencer_CallsBackOnceDueAndRepeatsOnlyWhenAsked()
    {
        var synth = new FMSynth();
        synth.setLatency(32);   // blocks of 480 frames are whole chunks
        var cbs = new CallbackSequencer<FMSynth>(synth);
        var calls = new List<double>();
        // Re-arms 0.5 beats on for its first two calls only, so it fires at 1.0, 1.5 and 2.0.
        var token = cbs.createCallbackToken((t, p) =>
        {
            calls.Add(p.preciseTiming);
            if (calls.Count < 3)
                t.callbackIn(0.5);
        });
        token.callbackIn(1.0);
        Render(synth.process, 200, 480);   // 0.02 beats a block
        Assert.Equal(new[] { 1.0, 1.5, 2.0 }, calls);

        // A token that has fired has no delay left to resume.
        token.resumeCallbacks(synth.getPlayHead(), 1.0);
        Assert.False(token.isCallbackPending);

        // Disabled and resumed, it waits what was left of its delay plus the extra from the resume.
        token.callbackIn(1.0);
        Render(synth.process, 20, 480);
        token.disableAnyCallbacks();
        Render(synth.process, 20, 480);
        token.resumeCallbacks(synth.getPlayHead(), 0.2);
        Render(synth.process, 100, 480);
        Assert.Equal(new[] { 1.0, 1.5, 2.0, 5.6 }, calls.Select(t => Math.Round(t, 9)));
    }

    [Fact]
    public void MusicPiece_PlaysAtTheRhythmsMomentsStopsAfterItsDelayAndResumes()
    {
        var synth = new FMSynth();
        synth.setLatency(32);
        var piece = new MusicPiece<FMSynth>(new Sequencer<FMSynth>(synth), new CallbackSequencer<FMSynth>(synth), synth);
        FMSynth.Voice a = Carrier(synth, out Op aOp, 0, 0, 1, 10), b = Carrier(synth, out _, 0, 0, 1, 10);
        var first = new List<double>();
        var second = new List<double>();
        // Each call returns one note, MIDI 69 at -6 dB lasting a beat, played by a voice from the
        // buffer holding a and b.
        piece.createAndAddInstrument(new GenericVoiceBuffer(a, b), new RandomSequenceList(1, new[] { 0.0, 2.0 }),
            p => { first.Add(p.preciseTiming); return new[] { new Sequencer<FMSynth>.NoteInfo(69, -6f, 1.0) }; });
        // Begins with a rest of one beat.
        piece.createAndAddInstrument(new GenericVoiceBuffer(Carrier(synth, out _, 0, 0, 1, 10)), new RandomSequenceList(2, new[] { 1.0, 3.0 }),
            p => { second.Add(p.preciseTiming); return new Sequencer<FMSynth>.NoteInfo[0]; });

        piece.playPiece(0.0);
        Render(synth.process, 25, 480);
        Assert.Equal((true, 69), (a.enabled, a.midiNote));
        Assert.Equal(-6f, 20 * MathF.Log10(a.volume), 3);
        Assert.False(aOp.envelope.shouldMoveToRelease);
        Render(synth.process, 50, 480);
        Assert.True(aOp.envelope.shouldMoveToRelease);   // released once its beat had passed
        Assert.False(b.enabled);
        Render(synth.process, 135, 480);
        piece.stopPiece(0.5);                              // at beat 4.2, so it stops at 4.7
        Render(synth.process, 190, 480);
        Assert.False(piece.isCurrentlyPlaying());
        piece.resumePiece(0.0);                            // at beat 8: each waits what its delay had left
        Render(synth.process, 250, 480);
        // After 4.0 the first instrument's next moment was 6.0, 1.3 beats past the stop at 4.7, so
        // when resumed at 8 it plays at 9.3; the second instrument also had 1.3 left.
        Assert.Equal(new[] { 0.0, 2.0, 4.0, 9.3, 11.3 }, first.Select(t => Math.Round(t, 9)));
        Assert.Equal(new[] { 1.0, 3.0, 9.3, 11.3 }, second.Select(t => Math.Round(t, 9)));
    }
}
