/*
 * Drives whole runs through Host commands and asserts on the printed screens, the log and the data
 * folder. Each test gets a fresh engine and folder from Game, and times follow Command's stepping:
 * a wait of s seconds adds s/0.05 frames plus one. So StartMain's wait 3.1 ends at 3.15 s, past
 * the splash.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The jobs of shared/JOBS.md, each from the start, and the rules they rest on.
/// </summary>
public class JobTests : Game {
    [Fact]
    public void SplashLoadsTheMainSceneAfterThreeSeconds() {
        // wait 2.9 ends at 2.95 s, still in the splash; wait 0.2 adds five frames, reaching 3.2 s
        // in the main scene.
        Assert.StartsWith("[splash]", Run("wait 2.9"));
        Assert.StartsWith("info \"what\"", Run("wait 0.2"));
    }

    [Fact]
    public void MainSceneRequestsATopBanner() {
        StartMain();
        Assert.Contains("[ads] banner 320x50 at Top requested for YOUR_AD_UNIT_ID", log.ToString());
    }

    [Fact]
    public void BackgroundTurnsTwoDegreesASecond() {
        StartMain();
        float start = GameObject.Find("Background").transform.localEulerAngles.z;
        Run("wait 10");
        // wait 10 runs 201 frames, 10.05 s, so turning two degrees a second moves the background
        // 20.1 degrees.
        Assert.Equal(start + 20.1, GameObject.Find("Background").transform.localEulerAngles.z, 0.01);
    }

    [Fact]
    public void HeadTurnsToRandomTargetsHoldsWithoutThemAndTurnsToDefault() {
        StartMain();
        var puppet = Find<PuppetManager>("Pupu");
        // A single target fixes where the random turn goes, so the head can be checked against 90.
        puppet.TargetsPositionY = new List<float> { 90 };
        Run("wait 9");
        Assert.Equal(90, Head(), 2.0);

        puppet.TargetsPositionY.Clear();
        float still = Head();
        Run("wait 4");
        Assert.Equal(still, Head());

        puppet.DefaultPosition = 200;
        puppet.MoveToDefault();
        Run("wait 6");
        Assert.Equal(200, Head(), 2.0);
    }

    [Theory]
    [InlineData(10, 350, -1)]
    [InlineData(350, 10, 1)]
    public void HeadTurnsTheShorterWayAcrossZeroAndStopsWithinTwoDegrees(float from, float to, int direction) {
        StartMain();
        var puppet = Find<PuppetManager>("Pupu");
        puppet.TargetsPositionY = new List<float> { to };
        // The angle is set just before the move starts, so one frame shows the direction: 10 to
        // 350 steps down to 9, and 350 to 10 steps up to 351.
        puppet.transform.localEulerAngles = new Vector3(0, from, 0);
        puppet.MoveToRandom();
        Engine.Step(Host.FrameTime);
        Assert.Equal(from + direction, Head(), 0.01);

        Run("wait 6");
        float stopped = Head();
        Run("wait 1");
        Assert.Equal(stopped, Head());
        // The turn ends 1.5 to 2 degrees short of the target and then holds still.
        Assert.InRange(System.Math.Abs(stopped - to), 1.5, 2);
    }

    [Fact]
    public void TapOnThePuppetPlaysAndRecoloursAndTapElsewhereOnlyLogs() {
        StartMain();
        Color before1 = Find<Renderer>("Sphere1").material.color, before2 = Find<Renderer>("Sphere2").material.color;
        // Pupu's box holds 540, 960; 10, 10 lies outside it, and that tap only logs.
        Assert.Contains("| playing what at pitch 0.9 |", Run("tap 540 960"));
        Assert.NotEqual(before1, Find<Renderer>("Sphere1").material.color);
        Assert.NotEqual(before2, Find<Renderer>("Sphere2").material.color);

        Run("wait 2");
        string screen = Run("tap 10 10");
        Assert.DoesNotContain("playing", screen);
        Assert.Contains("Click on empty space", log.ToString());
    }

    [Fact]
    public void TapsAreIgnoredWhileTheListOrTheSavePanelIsOpen() {
        StartMain();
        Run("click ButtonSoundList");
        Assert.DoesNotContain("playing", Run("tap 540 960"));
        Run("click ButtonSoundList");
        RecordAndStop();
        Assert.DoesNotContain("playing", Run("tap 540 960"));
        Assert.DoesNotContain("Click on", log.ToString());
    }

    [Fact]
    public void FaceTalksOnlyWhileALoudSoundPlays() {
        StartMain();
        Assert.Contains("playing what at pitch 0.9 | head", Run("tap 540 960"));
        Assert.Contains("talking False", Host.Screen());

        Run("wait 2");
        // One second of a loud 1 kHz tone.
        var tone = Enumerable.Range(0, 44100).Select(i => 0.8f * (float)System.Math.Sin(2 * System.Math.PI * 1000 * i / 44100));
        Find<SpeechManager>("SpeechManager").Sounds[0].SetData(tone.ToArray(), 0);
        Assert.Contains("talking True", Run("tap 540 960"));
        // At pitch 0.9 the one-second clip lasts about 1.11 s, so after 1.2 s it has ended and the
        // face stops talking.
        Assert.Contains("talking False", Run("wait 1.2"));
    }

    [Fact]
    public void RecordCountsDownBeepsRecordsAndStopsIntoTheSavePanel() {
        StartMain();
        // Counting from the click at 3.2 s: the wait 1.5 screen comes 1.55 s later and still shows
        // 1, the beep has come by 2.1 s, and Recording.. shows at 3.15 s.
        Assert.Contains("info \"Recording in 3\" | record \"3\"", Run("click ButtonRecord"));
        Assert.Contains("\"Recording in 1\"", Run("wait 1.5"));
        Assert.DoesNotContain("beep", log.ToString());
        Assert.Contains("\"Recording in 1\"", Run("wait 0.5"));
        Assert.Contains("[audio] one shot: beep", log.ToString());
        Assert.Contains("info \"Recording..\" | record \"Stop\"", Run("wait 1"));

        Run("wait 5");
        Assert.Equal(310, Head(), 2.0);

        Assert.Contains("record \"Record\" | list \"Sound List\" | save panel open", Run("click ButtonRecord"));
        Assert.Equal("", Find<Text>("TextSave").text);
        Assert.Equal(2, Regex.Matches(log.ToString(), "one shot: beep").Count);

        // A recording that runs out its 10 seconds opens the panel by itself.
        Assert.Contains("save panel open", Run("click ButtonCancel", "click ButtonRecord", "wait 13.1"));
    }

    [Fact]
    public void SaveRefusesABlankNameThenKeepsTheNamedRecordingFirstAndCurrent() {
        StartMain();
        RecordAndStop();
        // A bare type clears the name, and saving with it leaves the panel open.
        Assert.Contains("save panel open", Run("type", "click ButtonSave"));

        string screen = Run("type hello", "click ButtonSave");
        Assert.StartsWith("info \"hello\"", screen);
        Assert.DoesNotContain("save panel", screen);
        // The saved file is named lanvozo- followed by the recording's name.
        Assert.True(File.Exists(Path.Combine(data, "lanvozo-hello")));
        Assert.Contains("[*hello [x], what]", Run("click ButtonSoundList"));
    }

    [Fact]
    public void CancelClosesTheSavePanelWithoutSaving() {
        StartMain();
        RecordAndStop();
        Assert.DoesNotContain("save panel", Run("type hello", "click ButtonCancel"));
        Assert.Empty(Directory.GetFiles(data));
    }

    [Fact]
    public void PickingASoundInTheListMakesItCurrentAndPlaysIt() {
        AudioManager.SaveToDisk(AudioClip.Create("older", 44100, 1, 44100, false));
        StartMain();
        // Saved sounds come before the built-in what, * marks the current one, and only saved
        // sounds show [x].
        Assert.Contains("list \"Close\" [older [x], *what]", Run("click ButtonSoundList"));
        string screen = Run("play older");
        Assert.StartsWith("info \"older\"", screen);
        Assert.Contains("list \"Sound List\" | playing older at pitch 0.9", screen);
        Assert.Contains("[*older [x], what]", Run("click ButtonSoundList"));
    }

    [Fact]
    public void DeletingTheCurrentSoundRemovesItsFileAndFallsBackToTheFirst() {
        AudioManager.SaveToDisk(AudioClip.Create("older", 44100, 1, 44100, false));
        StartMain();
        RecordAndSave("hello");
        Run("click ButtonSoundList");
        // Deleting the current hello makes older, the first in the list, current.
        Assert.Contains("info \"older\" | record \"Record\" | list \"Close\" [*older [x], what]", Run("delete hello"));
        Assert.Equal(new[] { "lanvozo-older" }, Directory.GetFiles(data).Select(Path.GetFileName));
    }

    [Fact]
    public void SavedSoundsAreListedBeforeTheBuiltInOnesOnTheNextStart() {
        StartMain();
        RecordAndSave("hello");
        // Begin resets the engine but not the data folder, so the saved sound loads again.
        Host.Begin();
        StartMain();
        Assert.Contains("[hello [x], *what]", Run("click ButtonSoundList"));
    }

    [Fact]
    public void EscapeQuits() {
        StartMain();
        Run("esc");
        Assert.True(Application.quitRequested);
    }
}
