/*
 * Each scene builds a synth and its voices, then gives Render the synth's process method and a
 * callback keyed on block index. Render calls the callback before each block, so notes, releases
 * and re-analysis fall on block starts. It then clears the block, has the synth render it and
 * appends it to one interleaved stereo array, which it finally writes as a 16-bit PCM WAV.
 */
using System;
using System.IO;
using Blunt.ImageSignalTransforms;
using Blunt.Probability.Music;
using Blunt.Sound.GenerativeMusic;
using Blunt.Synthesis;
using UnityEngine;
using Op = Blunt.Synthesis.FMSynth.Voice.Operator;

// Plays the part of the game's audio scripts for the Blunt library: builds a synth, feeds it
// blocks through process as the audio output would, and writes what it rendered to a WAV file.
static class BluntScenes
{
    /// <summary>
    /// Frames per block; scene times are block counts, so every event snaps to a 512-frame step.
    /// </summary>
    const int Block = 512;

    /// <summary>
    /// A modulator with pitchRelation ratio and volume depth, sustaining at 0.2, feeds a carrier at
    /// volume 0.5 that sustains at sustain; both decay over decay ms.
    /// </summary>
    static FMSynth.Voice FmVoice(FMSynth synth, float ratio, float depth, float decay, float sustain)
    {
        var v = (FMSynth.Voice)synth.createVoice();
        Op mod = v.createAndAddOperator();
        mod.isModulator = true;
        mod.pitchRelation = ratio;
        mod.volume = depth;
        mod.envelope.setADSR(2, decay, 0.2f, 300);
        Op carrier = v.createAndAddOperator();
        carrier.volume = 0.5f;
        carrier.envelope.setADSR(8, decay, sustain, 400);
        return v;
    }

    // An FM voice with a little noise through an enveloped low-pass filter, playing a phrase.
    public static void FmScene(string[] args)
    {
        var synth = new FMSynth();
        FMSynth.Voice v = FmVoice(synth, 2f, 0.15f, 600, 0.5f);
        Op noise = v.createAndAddOperator();
        noise.kind = Op.Kind.Noise;
        noise.mix = 0.08f;
        noise.envelope.setADSR(1, 120, 0f, 50);
        Op lp = v.createAndAddFilter(Op.FilterTypes.LP, 1500, 0.8f);
        lp.modulationDepth = 0.4f;
        lp.envelope.setADSR(5, 400, 0.2f, 400);

        int[] notes = { 57, 60, 64, 69, 67, 64 };
        // Blocks per half second: at 48000 Hz, 48000 / 2 / 512 truncates to 46, so notes start
        // about 0.49 s apart and are released 30 blocks after they start.
        int per = (int)EnvironmentTuning.sampleRate / 2 / Block;
        Render(args, "fm.wav", 3.6f, synth.process, b =>
        {
            if (b % per == 0 && b / per < notes.Length)
            {
                // MIDI to hertz around note 69 at 440 Hz: 57 gives 220 Hz.
                v.setPitch((float)(440 * Math.Pow(2, (notes[b / per] - 69) / 12.0)));
                v.play(-3f);
            }
            else if (b % per == per * 2 / 3)
                v.release();
        });
    }

    // Analyses a drawn colour picture and plays it through ImageSynth; halfway through, the same
    // picture read along its other axis is crossfaded in.
    public static void ImageScene(string[] args)
    {
        const int w = 64, h = 64;
        var image = new Color32[w * h];
        // Red falls 4 a row from 255 to 3, green rises 4 a column from 0 to 252 and blue swings
        // between 8 and 248, so every channel stays inside a byte.
        for (int y = 0; y < h; ++y)
            for (int x = 0; x < w; ++x)
                image[y * w + x] = new Color32((byte)(255 - 4 * y), (byte)(4 * x), (byte)(128 + 120 * Mathf.Sin(x * 0.2f)), 255);
        var settings = new ColourBoxFilterKernel1D.BoxFilterSettings { imageWidth = w, imageHeight = h, kernelSize = 0.25f };
        var coeffs = new ColourImageCoeffs1D();
        coeffs.bufferSize = 32;
        ColourBoxFilterKernel1D.analyse(image, coeffs, settings);
        FloatColour dev = ColourAnalysis.rgbDeviation(coeffs);
        Console.WriteLine("major colour component: " + ColourAnalysis.majorColourComponent(coeffs)
            + string.Format(" (deviation r {0:0.000} g {1:0.000} b {2:0.000})", dev.red, dev.green, dev.blue));

        Host.Reset();
        Host.Run(6);
        var synth = new ImageSynth();
        synth.resynthesize(coeffs);
        var v = (ImageSynth.Voice)synth.createVoice();
        v.addOscillator(1f);
        v.addOscillator(1.5f, 0.3f);
        v.adsr.setADSR(60, 400, 0.6f, 700);
        v.setPitch(110f);
        // 93 blocks a second at 48000 Hz: re-analysis comes at block 139, about 1.48 s, and
        // release at block 279.
        int second = (int)EnvironmentTuning.sampleRate / Block;
        Render(args, "image.wav", 4f, synth.process, b =>
        {
            if (b == 0)
                v.play(-14f);
            if (b == second * 3 / 2)
            {
                settings.swapAxis = true;
                ColourBoxFilterKernel1D.analyse(image, coeffs, settings);
                Host.Run(30);
                synth.resynthesize(coeffs);
            }
            if (b == second * 3)
                v.release();
        });
    }

    // A bass and a lead on one FMSynth, each with its own rhythms, over a four-chord loop.
    public static void MusicScene(string[] args)
    {
        var synth = new FMSynth();
        var piece = new MusicPiece<FMSynth>(new Sequencer<FMSynth>(synth), new CallbackSequencer<FMSynth>(synth), synth);
        int[] roots = { 45, 41, 48, 43 };
        int[] chord = { 0, 4, 7, 12 };
        var rnd = new System.Random(3);
        // Bass: each note is the bar's root an octave down (33, 29, 36, 31) for 0.75 beats; its
        // first rhythm spaces notes 1.5, 0.5, 1.0 and, to the bar's end, 1.0 beats.
        piece.createAndAddInstrument(
            new GenericVoiceBuffer(FmVoice(synth, 1f, 0.2f, 300, 0.6f), FmVoice(synth, 1f, 0.2f, 300, 0.6f)),
            new RandomSequenceList(1, new[] { 0.0, 1.5, 2.0, 3.0 }, new[] { 0.0, 2.0, 2.5 }),
            p => new[] { new Sequencer<FMSynth>.NoteInfo(roots[p.bars % 4] - 12, -4f, 0.75) });
        // Lead: a random chord tone an octave above the root, so bar 0 gives 57, 61, 64 or 69; its
        // first rhythm starts half a beat into the bar.
        piece.createAndAddInstrument(
            new GenericVoiceBuffer(FmVoice(synth, 3f, 0.1f, 250, 0.3f), FmVoice(synth, 3f, 0.1f, 250, 0.3f), FmVoice(synth, 3f, 0.1f, 250, 0.3f)),
            new RandomSequenceList(2, new[] { 0.5, 1.0, 1.75, 2.5, 3.5 }, new[] { 0.0, 0.75, 1.5, 2.25, 3.0 }),
            p => new[] { new Sequencer<FMSynth>.NoteInfo(roots[p.bars % 4] + 12 + chord[rnd.Next(4)], -10f, 0.4) });

        int second = (int)EnvironmentTuning.sampleRate / Block;
        Render(args, "music.wav", 9f, synth.process, b =>
        {
            if (b == 0)
                piece.playPiece(0.0);
            if (b == second * 7)
                piece.stopPiece(0.0);
        });
    }

    static void Render(string[] args, string name, float seconds, Action<float[], int, int, bool> process, Action<int> beforeBlock)
    {
        // Program has already dropped the scene name, so args[0] here is the output path.
        string path = args.Length > 0 ? args[0] : name;
        int rate = (int)EnvironmentTuning.sampleRate;
        // Whole blocks only: 3.6 s at 48000 Hz is 172800 frames, or 337 blocks, which is 3.595 s.
        int blocks = (int)(seconds * rate) / Block;
        var all = new float[blocks * Block * 2];
        var buffer = new float[Block * 2];
        for (int b = 0; b < blocks; ++b)
        {
            beforeBlock(b);
            Array.Clear(buffer);
            process(buffer, Block, 2, true);
            Array.Copy(buffer, 0, all, b * buffer.Length, buffer.Length);
        }

        double sum = 0;
        using (var w = new BinaryWriter(File.Create(path)))
        {
            // The u8 literals write raw bytes with no length prefix; the RIFF size is 36 header
            // bytes plus two bytes per sample.
            w.Write("RIFF"u8); w.Write(36 + all.Length * 2); w.Write("WAVEfmt "u8);
            // PCM format 1, 2 channels, byte rate rate × 4 and block align 4: two 16-bit samples a
            // frame.
            w.Write(16); w.Write((short)1); w.Write((short)2); w.Write(rate); w.Write(rate * 4); w.Write((short)4); w.Write((short)16);
            w.Write("data"u8); w.Write(all.Length * 2);
            foreach (float s in all)
            {
                sum += s * s;
                // Clamped first so loud samples stop at ±32767; 0.5 becomes 16384.
                w.Write((short)Math.Round(Math.Clamp(s, -1f, 1f) * 32767));
            }
        }
        // RMS over both channels together; an all-silent render gives 0 and prints negative
        // infinity dBFS.
        double rms = Math.Sqrt(sum / all.Length);
        Console.WriteLine("wrote {0}: {1:0.00} s, 16-bit stereo at {2} Hz, RMS {3:0.0000} ({4:0.0} dBFS)",
            Path.GetFullPath(path), (double)blocks * Block / rate, rate, rms, 20 * Math.Log10(rms));
    }
}
