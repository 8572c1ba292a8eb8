// The engine's part, since Unity can't be had here: builds the scenes' objects, runs the frames
// and takes typed commands, one a line, until the input ends or the app quits.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Runs the game without Unity. Begin resets the engine, registers a builder that lays out the main
/// scene's objects by name, and starts the splash. Main then hands each input line to Command,
/// which applies one input, runs exactly one more frame of FrameTime and prints Screen's one-line
/// summary. Screen reads the same named objects that BuildMainScene made. Begin must run before
/// Command or Screen, and commands act through the shared static Input, Time and Engine state.
/// </summary>
public static class Host {
    /// <summary>
    /// Game seconds per frame, twenty frames a second: wait 1 runs twenty steps, and Command's own
    /// step makes 1.05 s in all.
    /// </summary>
    public const float FrameTime = 0.05f;
    public const string Help = "commands: wait SECONDS | tap X Y | click NAME | play SOUND | delete SOUND | type TEXT | esc";

    public static void Main() {
        Begin();
        Console.WriteLine(Help);
        string line;
        // The quit flag is checked before the next read, so after esc the loop ends without
        // waiting for more input.
        while (!Application.quitRequested && (line = Console.ReadLine()) != null) {
            Command(line);
        }
    }

    public static void Begin() {
        Engine.Reset();
        // Engine.Step calls this when a scene load is pending; any name other than MainScene
        // leaves an empty scene.
        Engine.SceneBuilder = scene => { if (scene == "MainScene") BuildMainScene(); };
        // Begin creates only the splash object; the main scene's objects appear once a load of
        // MainScene reaches Engine.Step.
        new GameObject("SplashManager").AddComponent<SplashManager>();
    }

    static GameObject Make(string name, Transform parent = null) {
        var gameObject = new GameObject(name);
        gameObject.transform.SetParent(parent);
        return gameObject;
    }

    static Button MakeButton(string name, Transform parent = null) {
        var gameObject = Make(name, parent);
        // The label sits on a child named Text, where Screen and ItemButton read it through
        // GetComponentInChildren.
        Make("Text", gameObject.transform).AddComponent<Text>();
        return gameObject.AddComponent<Button>();
    }

    // Built-in clips are blank placeholders: one silent second.
    static AudioClip Blank(string name) => AudioClip.Create(name, 44100, 1, 44100, false);

    /// <summary>
    /// Screen, ActiveButton and ItemButton find these objects by name, so renaming one breaks those
    /// lookups.
    /// </summary>
    static void BuildMainScene() {
        Make("Main Camera").AddComponent<Camera>();
        Make("Background").AddComponent<BackgroundManager>();
        var pupu = Make("Pupu");
        pupu.transform.position = new Vector3(540, 960, 0);
        // The box spans x 290 to 790 and y 560 to 1360 around (540, 960), and screen points map to
        // world unchanged, so tap 540 960 hits Pupu and tap 10 10 misses.
        pupu.AddComponent<Collider2D>().size = new Vector2(500, 800);
        var puppet = pupu.AddComponent<PuppetManager>();
        puppet.TargetsPositionY = new List<float> { 20, 340, 45, 315 };
        Make("Face", pupu.transform).AddComponent<Animator>();
        Make("Sphere1", pupu.transform).AddComponent<Renderer>();
        Make("Sphere2", pupu.transform).AddComponent<Renderer>();
        Make("Hair", pupu.transform);
        Make("Goatie", pupu.transform);
        Make("InfoPro").AddComponent<TextMeshPro>();

        var speech = Make("SpeechManager");
        speech.AddComponent<AudioSource>();
        var speechManager = speech.AddComponent<SpeechManager>();
        speechManager.Sounds = new List<AudioClip> { Blank("what") };
        speechManager.BeepSound = Blank("beep");
        Make("AdManager").AddComponent<AdManager>();

        MakeButton("ButtonRecord");
        MakeButton("ButtonSoundList");
        var list = Make("ScrollViewSoundList");
        list.AddComponent<ScrollRect>();
        var item = Make("PanelSoundItem", Make("ScrollContent", list.transform).transform);
        // Made with new GameObject rather than Make so that its RectTransform replaces the default
        // Transform before any parent is set; parenting first would leave the replaced Transform
        // in the item's child list.
        var sample = new GameObject("SampleSoundButton");
        sample.AddComponent<RectTransform>().SetParent(item.transform);
        Make("Text", sample.transform).AddComponent<Text>();
        sample.AddComponent<Button>();
        Make("SampleCloseButton", item.transform).AddComponent<Button>();

        var save = Make("PanelSave").transform;
        Make("TextSave", save).AddComponent<Text>();
        Make("InputSave", save).AddComponent<InputField>();
        MakeButton("ButtonSave", save);
        MakeButton("ButtonCancel", save);
    }

    /// <summary>
    /// Find sees only objects active in the hierarchy, so a hidden or missing button gives null and
    /// click falls through to the help line.
    /// </summary>
    static Button ActiveButton(string name) => GameObject.Find(name)?.GetComponent<Button>();

    // The open sound list's item for a sound: its play button, or its delete button where it has one.
    static Button ItemButton(string sound, bool delete) {
        // The PanelSoundItem built here keeps the Untagged tag, so only objects tagged Clearable
        // are searched, each matched by its play button's label.
        var item = GameObject.FindGameObjectsWithTag("Clearable")
            .FirstOrDefault(i => i.transform.Find("SampleSoundButton").GetComponentInChildren<Text>().text == sound);
        var button = item?.transform.Find(delete ? "SampleCloseButton" : "SampleSoundButton").gameObject;
        // An inactive button counts as absent, so delete on an item whose close button is hidden
        // prints the help line.
        return button != null && button.activeSelf ? button.GetComponent<Button>() : null;
    }

    /// <summary>
    /// Carries out one command, runs one frame and prints what the screen shows; a line it can't
    /// read prints the commands and changes nothing.
    /// </summary>
    public static bool Command(string line) {
        // At most two parts, the command word and the rest, so type hello world keeps hello world
        // as one argument.
        string[] words = line.Trim().Split(' ', 2);
        // A bare type gives an empty argument, which clears the save text.
        string arg = words.Length > 1 ? words[1].Trim() : "";
        string[] xy = arg.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        switch (words[0]) {
            case "wait" when float.TryParse(arg, NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds):
                // Half a frame of slack absorbs float drift in t: wait 3.1 runs 62 steps, and with
                // the step below the total is 3.15 s.
                for (float t = FrameTime; t <= seconds + FrameTime / 2; t += FrameTime) Engine.Step(FrameTime);
                break;
            case "tap" when xy.Length == 2 && float.TryParse(xy[0], out float x) && float.TryParse(xy[1], out float y):
                Input.mousePosition = new Vector3(x, y, 0);
                // The press lasts only through the step at the end of this method, which clears
                // it.
                Input.mouseDown = true;
                break;
            case "click" when ActiveButton(arg) is Button button:
                button.onClick.Invoke();
                break;
            case "play" or "delete" when ItemButton(arg, words[0] == "delete") is Button itemButton:
                itemButton.onClick.Invoke();
                break;
            // TextSave is found only while the save panel is active in the hierarchy.
            case "type" when GameObject.Find("TextSave") is GameObject textSave:
                textSave.GetComponent<Text>().text = arg;
                break;
            case "esc":
                Input.keyDown = KeyCode.Escape;
                break;
            default:
                Console.WriteLine(Help);
                // An unreadable line runs no frame, so game time does not advance.
                return false;
        }
        // Stepping after the input is set lets this frame's Update calls see the tap or key before
        // Step clears it.
        Engine.Step(FrameTime);
        Console.WriteLine(Screen());
        return true;
    }

    /// <summary>
    /// Each channel is scaled to 0 to 255 and truncated, so 0.5 gives 7F.
    /// </summary>
    static string Hex(Color c) => $"#{(int)(c.r * 255):X2}{(int)(c.g * 255):X2}{(int)(c.b * 255):X2}";

    // One line of what the screen shows.
    public static string Screen() {
        // Only the main scene has InfoPro, so its absence marks the splash, shown with the game
        // time.
        if (GameObject.Find("InfoPro") == null) return $"[splash] {Time.time:0.00}s";
        string ButtonText(string name) => GameObject.Find(name).GetComponentInChildren<Text>().text;
        var items = GameObject.FindGameObjectsWithTag("Clearable").Select(item => {
            var button = item.transform.Find("SampleSoundButton");
            // Marks the current sound with *, as in [*hello [x], what]; the [x] follows when the
            // item's close button is active.
            return (button.GetComponent<Button>().colors.normalColor.Equals(Color.yellow) ? "*" : "")
                + button.GetComponentInChildren<Text>().text
                + (item.transform.Find("SampleCloseButton").gameObject.activeSelf ? " [x]" : "");
        }).ToList();
        // Past the splash, each object named below must be active, since every lookup is
        // dereferenced at once.
        var audio = GameObject.Find("SpeechManager").GetComponent<AudioSource>();
        var pupu = GameObject.Find("Pupu");
        return $"info \"{GameObject.Find("InfoPro").GetComponent<TextMeshPro>().text}\""
            + $" | record \"{ButtonText("ButtonRecord")}\" | list \"{ButtonText("ButtonSoundList")}\""
            + (items.Count > 0 ? " [" + string.Join(", ", items) + "]" : "")
            + (GameObject.Find("PanelSave") != null ? " | save panel open" : "")
            + (audio.isPlaying ? $" | playing {audio.clip.name} at pitch {audio.pitch:0.0#}" : "")
            + $" | head {pupu.transform.localEulerAngles.y:0.0} | background {GameObject.Find("Background").transform.localEulerAngles.z:0.0}"
            + $" | talking {GameObject.Find("Face").GetComponent<Animator>().GetBool("Talking")}"
            + $" | spheres {Hex(GameObject.Find("Sphere1").GetComponent<Renderer>().material.color)} {Hex(GameObject.Find("Sphere2").GetComponent<Renderer>().material.color)}";
    }
}
