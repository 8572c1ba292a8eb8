// Stand-in for Unity's audio (UnityEngine): clips, a source that plays in game time and gives a
// spectrum, and a microphone that records from the WAV file named by MICROPHONE_WAV.
using System;
using System.IO;
using System.Text;

namespace UnityEngine;

public enum FFTWindow { BlackmanHarris }

public static class AudioSettings {
    public const int outputSampleRate = 48000;
}

public class AudioClip : Object {
    public int samples, channels, frequency;
    internal float[] data;

    public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) {
        return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency,
            data = new float[lengthSamples * channels] };
    }

    // Samples are interleaved; the offset counts samples per channel.
    public void GetData(float[] target, int offsetSamples) {
        Array.Copy(data, offsetSamples * channels, target, 0, Math.Min(target.Length, data.Length - offsetSamples * channels));
    }

    public void SetData(float[] source, int offsetSamples) {
        Array.Copy(source, 0, data, offsetSamples * channels, Math.Min(source.Length, data.Length - offsetSamples * channels));
    }
}

public class AudioSource : Component {
    public AudioClip clip;
    public float pitch = 1;
    float playStart = float.NaN;

    // The clip's sample position now; it plays faster at a higher pitch.
    float Position => (Time.time - playStart) * pitch * clip.frequency;

    public bool isPlaying => clip != null && Position < clip.samples;

    public void Play() { playStart = Time.time; }

    public void PlayOneShot(AudioClip oneShot) { Console.WriteLine("[audio] one shot: " + oneShot.name); }

    // The magnitude spectrum of the output from the play position, by a plain DFT: the bins
    // span 0 to half the output rate, and a full-scale sine peaks near 1.
    public void GetSpectrumData(float[] spectrum, int channel, FFTWindow window) {
        Array.Clear(spectrum);
        if (!isPlaying) return;
        int n = spectrum.Length * 2;
        var input = new float[n];
        var cos = new float[n];
        var sin = new float[n];
        for (int j = 0; j < n; j++) {
            int index = (int)(Position + j * pitch * clip.frequency / AudioSettings.outputSampleRate);
            input[j] = index < clip.samples ? clip.data[index * clip.channels + channel] : 0;
            cos[j] = (float)Math.Cos(2 * Math.PI * j / n);
            sin[j] = (float)Math.Sin(2 * Math.PI * j / n);
        }
        for (int k = 0; k < spectrum.Length; k++) {
            float re = 0, im = 0;
            for (int j = 0; j < n; j++) {
                int turn = k * j % n;
                re += input[j] * cos[turn];
                im -= input[j] * sin[turn];
            }
            spectrum[k] = 2 * (float)Math.Sqrt(re * re + im * im) / n;
        }
    }
}

public static class Microphone {
    static bool recording;
    static float startTime, lengthSec;

    // A mono clip of lengthSec seconds, filled from the 16-bit PCM WAV file named by
    // MICROPHONE_WAV (silence where it is unset).
    public static AudioClip Start(string deviceName, bool loop, int lengthSec, int frequency) {
        var clip = AudioClip.Create("Microphone", lengthSec * frequency, 1, frequency, false);
        string path = Environment.GetEnvironmentVariable("MICROPHONE_WAV");
        if (!string.IsNullOrEmpty(path)) {
            float[] wav = ReadWav(path, out int rate);
            for (int i = 0; i < clip.samples; i++) {
                long index = (long)i * rate / frequency;
                clip.data[i] = index < wav.Length ? wav[index] : 0;
            }
        }
        recording = true;
        startTime = Time.time;
        Microphone.lengthSec = lengthSec;
        return clip;
    }

    public static bool IsRecording(string deviceName) => recording && Time.time - startTime < lengthSec;

    public static void End(string deviceName) { recording = false; }

    // The first channel of the "data" chunk.
    static float[] ReadWav(string path, out int rate) {
        byte[] bytes = File.ReadAllBytes(path);
        int channels = 1;
        rate = 44100;
        for (int pos = 12; pos + 8 <= bytes.Length;) {
            string id = Encoding.ASCII.GetString(bytes, pos, 4);
            int size = BitConverter.ToInt32(bytes, pos + 4);
            if (id == "fmt ") {
                channels = BitConverter.ToInt16(bytes, pos + 10);
                rate = BitConverter.ToInt32(bytes, pos + 12);
            }
            else if (id == "data") {
                var samples = new float[Math.Min(size, bytes.Length - pos - 8) / (2 * channels)];
                for (int i = 0; i < samples.Length; i++) {
                    samples[i] = BitConverter.ToInt16(bytes, pos + 8 + i * 2 * channels) / 32768f;
                }
                return samples;
            }
            pos += 8 + size + (size & 1);
        }
        return new float[0];
    }
}
