// Stands in for the Lasp audio-input plug-in. The microphone is a device: here it plays the 16-bit
// PCM WAV file named by the environment variable LASP_INPUT, looping and following Time.time
// (silent when none is set). Each frame's new samples run through the filters, and the peak
// after each filter is kept.
using System;
using System.IO;
using UnityEngine;

namespace Lasp
{
    public enum FilterType { Bypass, LowPass, BandPass, HighPass }

    public static class AudioInput
    {
        static string loadedPath;
        static float[] samples = new float[0];
        static int sampleRate = 48000;
        static float lastTime;
        static Biquad[] filters;
        static readonly float[] peaks = new float[4];

        /// <summary>The peak amplitude (0 to 1) of the last frame's input after the filter.</summary>
        public static float GetPeakLevel(FilterType filter)
        {
            Advance();
            return peaks[(int)filter];
        }

        static void Advance()
        {
            string path = Environment.GetEnvironmentVariable("LASP_INPUT");
            if (string.IsNullOrEmpty(path)) path = null;
            if (path != loadedPath || filters == null) Load(path);
            if (Time.time == lastTime) return;
            // Time went back (a new scene): start again from the previous frame.
            if (Time.time < lastTime)
            {
                ResetFilters();
                lastTime = Mathf.Max(0f, Time.time - Time.deltaTime);
            }
            long end = (long)((double)Time.time * sampleRate);
            long start = Math.Max((long)((double)lastTime * sampleRate), end - sampleRate);
            lastTime = Time.time;
            Array.Clear(peaks);
            if (samples.Length == 0) return;
            for (long i = start; i < end; i++)
            {
                float x = samples[i % samples.Length];
                for (int f = 0; f < 4; f++) peaks[f] = Mathf.Max(peaks[f], Mathf.Abs(filters[f].Process(x)));
            }
        }

        static void Load(string path)
        {
            loadedPath = path;
            samples = new float[0];
            if (path != null) ReadWav(path);
            ResetFilters();
            Array.Clear(peaks);
            lastTime = Mathf.Max(0f, Time.time - Time.deltaTime);
        }

        // Channels are mixed down to one.
        static void ReadWav(string path)
        {
            using (BinaryReader r = new BinaryReader(File.OpenRead(path)))
            {
                if (new string(r.ReadChars(4)) != "RIFF") throw new InvalidDataException(path + ": not a WAV file");
                r.ReadInt32();
                r.ReadChars(4);
                int channels = 1;
                while (r.BaseStream.Position + 8 <= r.BaseStream.Length)
                {
                    string id = new string(r.ReadChars(4));
                    int size = r.ReadInt32();
                    long next = r.BaseStream.Position + size + (size & 1);
                    if (id == "fmt ")
                    {
                        short format = r.ReadInt16();
                        channels = r.ReadInt16();
                        sampleRate = r.ReadInt32();
                        r.ReadInt32();
                        r.ReadInt16();
                        if (format != 1 || r.ReadInt16() != 16) throw new InvalidDataException(path + ": not 16-bit PCM");
                    }
                    else if (id == "data")
                    {
                        samples = new float[size / 2 / channels];
                        for (int i = 0; i < samples.Length; i++)
                        {
                            float sum = 0;
                            for (int c = 0; c < channels; c++) sum += r.ReadInt16() / 32768f;
                            samples[i] = sum / channels;
                        }
                    }
                    r.BaseStream.Position = next;
                }
            }
        }

        static void ResetFilters()
        {
            filters = new[]
            {
                new Biquad(FilterType.Bypass, sampleRate),
                new Biquad(FilterType.LowPass, sampleRate),
                new Biquad(FilterType.BandPass, sampleRate),
                new Biquad(FilterType.HighPass, sampleRate)
            };
        }

        // A second-order filter: low-pass at 200 Hz, band-pass about 1 kHz, high-pass at 4 kHz.
        class Biquad
        {
            readonly float b0 = 1, b1, b2, a1, a2;
            float x1, x2, y1, y2;

            public Biquad(FilterType type, int rate)
            {
                if (type == FilterType.Bypass) return;
                float freq = type == FilterType.LowPass ? 200f : type == FilterType.BandPass ? 1000f : 4000f;
                float q = type == FilterType.BandPass ? 1f : 0.7071f;
                double w = 2 * Math.PI * freq / rate;
                float cos = (float)Math.Cos(w), alpha = (float)Math.Sin(w) / (2 * q);
                float a0 = 1 + alpha;
                if (type == FilterType.LowPass) { b1 = (1 - cos) / a0; b0 = b2 = b1 / 2; }
                else if (type == FilterType.HighPass) { b1 = -(1 + cos) / a0; b0 = b2 = -b1 / 2; }
                else { b0 = alpha / a0; b1 = 0; b2 = -b0; }
                a1 = -2 * cos / a0;
                a2 = (1 - alpha) / a0;
            }

            public float Process(float x)
            {
                float y = b0 * x + b1 * x1 + b2 * x2 - a1 * y1 - a2 * y2;
                x2 = x1; x1 = x;
                y2 = y1; y1 = y;
                return y;
            }
        }
    }
}
