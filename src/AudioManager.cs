/*
 * Stores AudioClips as binary files in Application.persistentDataPath and rebuilds them later.
 * SaveToDisk copies the clip's metadata and interleaved samples into an AudioClipSample, then
 * writes the name, frequency, samples, channels, the array length and every float, in that order.
 * LoadFromDisk reads the same fields back in the same order and creates a new clip from them.
 * GetPath gives each file a "lanvozo-" name prefix, and the bulk loader uses that prefix to find
 * the files again.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// In-memory holder for one clip; the binary format is written by hand below, not by Unity
/// serialization.
/// </summary>
[System.Serializable]
class AudioClipSample
{
    public string name;
    public int frequency;
    public int samples;
    public int channels;
    public float[] sample;
}

public class AudioManager : MonoBehaviour
{
    public static void SaveToDisk(AudioClip audioClip)
    {
        // AudioClip Sample -> FileStream -> File Path.
        FileStream file = File.Create(GetPath(audioClip));

        AudioClipSample audioClipSample = new AudioClipSample();
        audioClipSample.name = audioClip.name;
        // Samples are per channel, so a stereo clip of 44100 samples needs 88200 floats.
        audioClipSample.sample = new float[audioClip.samples * audioClip.channels];
        audioClipSample.frequency = audioClip.frequency;
        audioClipSample.samples = audioClip.samples;
        audioClipSample.channels = audioClip.channels;

        audioClip.GetData(audioClipSample.sample, 0);

        BinaryWriter writer = new BinaryWriter(file);
        writer.Write(audioClipSample.name ?? string.Empty);
        writer.Write(audioClipSample.frequency);
        writer.Write(audioClipSample.samples);
        writer.Write(audioClipSample.channels);
        // The count is stored so the reader can size its array without recomputing samples times
        // channels.
        writer.Write(audioClipSample.sample.Length);
        foreach (float value in audioClipSample.sample)
        {
            writer.Write(value);
        }
        writer.Flush();
        file.Close();

        Debug.Log(GetPath(audioClip));
    }

    public static void DeleteFromDisk(AudioClip audioClip)
    {
        string path = GetPath(audioClip);

        if (File.Exists(path))
        {
            File.Delete(path);
        }
    }

    public static AudioClip LoadFromDisk(string fullPath)
    {
        // Is File Exist?
        if (File.Exists(fullPath))
        {
            // AudioClip Sample -> FileStream -> File Path
            FileStream file = File.Open(fullPath, FileMode.Open);
            BinaryReader reader = new BinaryReader(file);
            AudioClipSample audioClipSample = new AudioClipSample();
            audioClipSample.name = reader.ReadString();
            audioClipSample.frequency = reader.ReadInt32();
            audioClipSample.samples = reader.ReadInt32();
            audioClipSample.channels = reader.ReadInt32();
            // The length read here sizes the array, and exactly that many floats follow in the
            // file.
            int length = reader.ReadInt32();
            audioClipSample.sample = new float[length];
            for (int i = 0; i < length; i++)
            {
                audioClipSample.sample[i] = reader.ReadSingle();
            }
            file.Close();

            // FileStream -> AudioClip
            var newAudioClip = AudioClip.Create(audioClipSample.name, audioClipSample.samples, audioClipSample.channels,
                audioClipSample.frequency, false);

            newAudioClip.SetData(audioClipSample.sample, 0);
            return newAudioClip;
        }
        // If there isn't just debug log
        else
        {
            Debug.Log("File Not Found!");
            // Callers get null when no file exists at the given path.
            return null;
        }
    }

    public static List<AudioClip> LoadFromDisk()
    {
        var regex = new Regex("lanvozo-.*");
        var audioClips = new List<AudioClip>();

        // The regex is not anchored, so it matches any full path that contains "lanvozo-".
        var paths = Directory.GetFiles(Application.persistentDataPath, "*").Where(path => regex.IsMatch(path)).ToList();
        foreach (var path in paths)
        {
            audioClips.Add(LoadFromDisk(path));
        }

        return audioClips;
    }

    /// <summary>
    /// Characters that are invalid in file names act as split points and are joined back with
    /// underscores, so a clip named "a/b" is saved as "lanvozo-a_b".
    /// </summary>
    private static string GetPath(AudioClip clip)
    {
        //    get local path

        return Application.persistentDataPath + "/lanvozo-" + string.Join("_", clip.name.Split(Path.GetInvalidFileNameChars()));
    }
}
