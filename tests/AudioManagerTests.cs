/*
 * Checks the clip store in the test's data folder. A saved two-channel clip loads back as the only
 * clip, with its name, rate, channels, length and interleaved samples, and it is gone after
 * deletion. A missing path gives null and logs File Not Found!, and deleting an unsaved clip
 * leaves the folder empty.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class AudioManagerTests : Game {
    [Fact]
    public void SavedClipIsFoundAndLoadsBackWholeUntilDeleted() {
        var clip = AudioClip.Create("duet", 3, 2, 22050, false);
        var samples = new[] { 0.1f, -0.2f, 0.3f, -0.4f, 0.5f, -0.6f };
        clip.SetData(samples, 0);
        AudioManager.SaveToDisk(clip);

        AudioClip loaded = Assert.Single(AudioManager.LoadFromDisk());
        Assert.Equal(("duet", 22050, 2, 3), (loaded.name, loaded.frequency, loaded.channels, loaded.samples));
        var back = new float[6];
        loaded.GetData(back, 0);
        Assert.Equal(samples, back);

        AudioManager.DeleteFromDisk(clip);
        Assert.Empty(AudioManager.LoadFromDisk());
    }

    [Fact]
    public void MissingFileGivesNullAndDeletingAnUnsavedClipDoesNothing() {
        Assert.Null(AudioManager.LoadFromDisk(Path.Combine(data, "missing")));
        Assert.Contains("File Not Found!", log.ToString());
        AudioManager.DeleteFromDisk(AudioClip.Create("never", 1, 1, 44100, false));
        Assert.Empty(Directory.GetFiles(data));
    }
}
