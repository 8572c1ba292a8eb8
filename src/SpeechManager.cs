/*
 * Runs the puppet's sound app: it records microphone clips after a three-second countdown, names
 * and saves them through AudioManager, lists and deletes them in a scroll view, and plays the
 * current clip when a 2D collider is clicked. Update runs input, then UI, then audio each frame.
 * Record, ProcessUI and ProcessAudio share the countdown, queueRecording, beep and recording
 * flags, which step a recording from queued to live to the save panel. While popupOn is set, world
 * clicks are ignored.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SpeechManager : MonoBehaviour {

    const int nSamples = 1024;

    private AudioSource audio;
    private AudioClip newSound;

    public List<AudioClip> Sounds;
    private AudioClip currentSound;

    private Button btnRecord;
    private Button btnSoundList;
    private Button btnSave;
    private Button btnCancel;

    private ScrollRect scrollViewSoundList;
    private Text info;
    private Text textSave;

    private GameObject pupu, sphere1, sphere2, hair, goatie, sampleSoundButton, pnlSave, pnlSoundItem;

    /// <summary>
    /// Snapshot of the Inspector-assigned clips, taken before disk clips are added; SetupUI uses it
    /// to hide the delete button on these built-in clips.
    /// </summary>
    private List<AudioClip> originalSounds;
    TextMeshPro infoPro;

    float initialAccValue;
    private bool popupOn = false;
    private bool queueRecording, beep, recording;
    public AudioClip BeepSound;



    private float countdown = 0;

    void Start() {
        audio = GetComponent<AudioSource>();
        freqData = new float[nSamples];
        fMax = AudioSettings.outputSampleRate / 2;
        initialAccValue = Input.acceleration.x;


        btnRecord = GameObject.Find("ButtonRecord").GetComponent<Button>();
        btnSoundList = GameObject.Find("ButtonSoundList").GetComponent<Button>();
        btnSave = GameObject.Find("ButtonSave").GetComponent<Button>();
        btnCancel = GameObject.Find("ButtonCancel").GetComponent<Button>();

        scrollViewSoundList = GameObject.Find("ScrollViewSoundList").GetComponent<ScrollRect>();
        sampleSoundButton = GameObject.Find("SampleSoundButton");
        pnlSave = GameObject.Find("PanelSave");
        pnlSoundItem = GameObject.Find("PanelSoundItem");
        textSave = GameObject.Find("TextSave").GetComponentInChildren<Text>();

        infoPro = GameObject.Find("InfoPro").GetComponent<TextMeshPro>();

        pupu = GameObject.Find("Pupu");
        sphere1 = GameObject.Find("Sphere1");
        sphere2 = GameObject.Find("Sphere2");
        hair = GameObject.Find("Hair");
        goatie = GameObject.Find("Goatie");

        LoadSounds();
        SetupUI();

        ShowMenu(false);

        // The initial clip is the first one named "what".
        currentSound = Sounds.Find(x => x.name == "what");

        btnRecord.onClick.AddListener(Record);
        btnSoundList.onClick.AddListener(ToggleSoundList);
        btnCancel.onClick.AddListener(ToggleSavePanel);
        btnSave.onClick.AddListener(Save);
    }

    private void LoadSounds() {
        originalSounds = new List<AudioClip>();
        originalSounds.AddRange(Sounds);

        // Saved clips go in front of the built-in ones, so they are listed first.
        Sounds.InsertRange(0, AudioManager.LoadFromDisk());
    }

    void Update() {
        
        ProcessInput();
        ProcessUI();
        ProcessAudio();
    }

    private void ProcessUI() {
        if (Microphone.IsRecording(string.Empty)) {
            btnRecord.GetComponentInChildren<Text>().text = "Stop";
            infoPro.text = "Recording..";
        }
        else {
            if (queueRecording) {
                // Counts down only while queued; once the value drops to zero or below,
                // ProcessAudio later in the same frame starts the microphone. Mathf.Round shows
                // 2.6 as 3.
                countdown -= Time.deltaTime;
                if (countdown > 0) {
                    infoPro.text = "Recording in " + Mathf.Round(countdown);
                    btnRecord.GetComponentInChildren<Text>().text = Mathf.Round(countdown).ToString();
                }
            }
            else {
                // A recording that ran out its 10 seconds is stopped as the button would.
                if (recording) {
                    Record();
                }
                btnRecord.GetComponentInChildren<Text>().text = "Record";
                infoPro.text = currentSound.name;

                // Called on every idle frame, so the puppet's random turning resumes as soon as a
                // recording ends.
                pupu.GetComponent<PuppetManager>().ListenStop();
            }
        }
    }
    private void ProcessInput() {
        if (Input.GetKeyDown(KeyCode.Escape)) {
            Application.Quit();
        }

        if (!popupOn) {
            if (Input.GetMouseButtonDown(0)) {
                Vector3 posMouseScreen = Input.mousePosition;
                // The depth set here is passed to ScreenToWorldPoint; the 2D ray then goes along
                // forward from that point, and any collider hit plays the current clip.
                posMouseScreen.z = -10;
                Vector3 posTarget = Camera.main.ScreenToWorldPoint(posMouseScreen);
                RaycastHit2D rayHit = Physics2D.Raycast(posTarget, Vector3.forward, Mathf.Infinity);
                if (rayHit.collider != null) {
                    Debug.Log("Click on " + rayHit.transform.gameObject.name);
                    PlayAction();
                }
                else {
                    Debug.Log("Click on empty space");
                }
            }
        }
    }

    const float movementSpeed = 100;
    private void ProcessAudio() {

        if (queueRecording && countdown < 0) {
            queueRecording = false;
            // Records at most 10 seconds at 44100 Hz without looping. The timestamp name is
            // temporary until Save renames the clip.
            newSound = Microphone.Start(string.Empty, false, 10, 44100);
            newSound.name = DateTime.Now + "!";
            recording = true;
            pupu.GetComponent<PuppetManager>().ListenStart();
        }

        // The beep sounds once, in the last second of the countdown.
        if (queueRecording && beep && countdown < 1) {
            audio.PlayOneShot(BeepSound);
            beep = false;
        }

        // The face counts as talking only while a clip plays and the average spectrum level from
        // 20 to 10000 Hz is above 0.0009.
        bool talking = (audio.isPlaying && BandVol(0, 10000) > 0.0009);
        GameObject.Find("Face").GetComponent<Animator>().SetBool("Talking", talking);
    }

    private void SetupUI() {
        // The scroll view and the row template are turned on first, because GameObject.Find only
        // finds active objects, such as ScrollContent.
        scrollViewSoundList.gameObject.SetActive(true);
        pnlSoundItem.SetActive(true);

        GameObject content = GameObject.Find("ScrollContent");
        GameObject[] previouslyAddedObjects = GameObject.FindGameObjectsWithTag("Clearable");
        foreach (var item in previouslyAddedObjects) {
            Destroy(item);
        }

        pnlSave.SetActive(false);

        // Each clip gets a clone of the template tagged Clearable, so the next rebuild can destroy
        // it. Each lambda captures its own clip's name.
        foreach (var soundClip in Sounds) {
            var instance = Instantiate(pnlSoundItem, content.transform, true);
            instance.tag = "Clearable";

            Transform buttonTransform = instance.transform.Find("SampleSoundButton");
            Transform deleteTransform = instance.transform.Find("SampleCloseButton");
            buttonTransform.GetComponentInChildren<Text>().text = soundClip.name;
            buttonTransform.GetComponent<Button>().onClick.AddListener(() => SoundClick(soundClip.name));

            if (originalSounds.Contains(soundClip)) {
                deleteTransform.gameObject.SetActive(false);
                // Without a delete button, the left offset is set to 0 so the label fills the row.
                buttonTransform.GetComponent<RectTransform>().offsetMin = new Vector2(0, buttonTransform.GetComponent<RectTransform>().offsetMin.y);
            }
            else {
                deleteTransform.GetComponent<Button>().onClick.AddListener(() => DeleteClick(soundClip.name));
            }

            if (soundClip == currentSound) {
                ColorBlock colors = buttonTransform.GetComponent<Button>().colors;
                colors.normalColor = Color.yellow;
                buttonTransform.GetComponent<Button>().colors = colors;
            }
        }

        pnlSoundItem.SetActive(false);
        RandomizeColors();
    }

    private void ShowMenu(bool show) {
        if (show) {
            // The list is rebuilt each time it opens, which is how clips saved since the last
            // rebuild appear.
            SetupUI();
        }
        else {
            scrollViewSoundList.gameObject.SetActive(false);
        }

        btnSoundList.GetComponentInChildren<Text>().text = show ? "Close" : "Sound List";
        popupOn = show;
    }

    private void SoundClick(string soundName) {
        // Clips are looked up by name, so with duplicate names the first match wins.
        currentSound = Sounds.Find(x => x.name == soundName);
        ShowMenu(false);
        PlayAction();
    }
    private void DeleteClick(string soundName) {
        var soundToRemove = Sounds.Find(x => x.name == soundName);
        Sounds.Remove(soundToRemove);

        if (soundToRemove == currentSound) {
            // When the current clip is deleted, the first remaining clip, usually the newest saved
            // one, becomes current.
            currentSound = Sounds[0];
        }
        AudioManager.DeleteFromDisk(soundToRemove);
        SetupUI();
    }
    private void PlayAction() {
        audio.clip = currentSound;
        // A pitch of 0.9 plays every clip slightly lower and slower.
        audio.pitch = 0.9f;
        audio.Play();
        RandomizeColors();
    }
    private void RandomizeColors() {
        // Any hue, saturation 0.3 to 0.6 and full brightness, giving light pastel colors.
        sphere1.GetComponent<Renderer>().material.color = UnityEngine.Random.ColorHSV(0f, 1f, 0.3f, .6f, 1, 1);
        sphere2.GetComponent<Renderer>().material.color = UnityEngine.Random.ColorHSV(0f, 1f, 0.3f, .6f, 1, 1);
    }

    private void Record() {
        // A second press while live, or ProcessUI after the 10-second limit, ends the microphone,
        // opens the save panel and beeps. Otherwise the call queues a new recording and restarts
        // the countdown at 3.
        if (recording) {
            recording = false;
            Microphone.End(string.Empty);
            ToggleSavePanel();

            audio.PlayOneShot(BeepSound);
        }
        else {
            countdown = 3;
            queueRecording = true;
            beep = true;
        }
    }

    private void Save() {
        // Blank or whitespace names are ignored and the panel stays open; a saved clip becomes
        // current and is listed first.
        if (textSave.text.Trim().Length > 0) {
            newSound.name = textSave.text.Trim();
            currentSound = newSound;
            ToggleSavePanel();
            AudioManager.SaveToDisk(newSound);
            Sounds.Insert(0, newSound);
        }
    }

    private void ToggleSoundList() {
        ShowMenu(!popupOn);
    }

    private void ToggleSavePanel() {
        // popupOn follows the panel, so world clicks stay blocked while naming. Opening it clears
        // the old name and focuses the input field.
        pnlSave.SetActive(!pnlSave.activeSelf);
        popupOn = pnlSave.activeSelf;
        if (popupOn) {
            textSave.text = string.Empty;
            GUI.SetNextControlName("InputSave");
            GUI.FocusControl("InputSave");
            GameObject.Find("InputSave").GetComponent<InputField>().ActivateInputField();
        }
    }

    float[] freqData;
    float fMax;
    /// <summary>
    /// Averages the spectrum bins covering fLow..fHigh. The 1024 bins span 0 to fMax, half the
    /// output rate. At 48000 Hz fMax is 24000, so 20 to 10000 Hz maps to bins 0..426, and 427 bins
    /// are averaged. Any exception returns 0.
    /// </summary>
    private float BandVol(float fLow, float fHigh) {

        try {
            fLow = Mathf.Clamp(fLow, 20, fMax);
            fHigh = Mathf.Clamp(fHigh, fLow, fMax);

            audio.GetSpectrumData(freqData, 0, FFTWindow.BlackmanHarris);

            float n1 = Mathf.Floor(fLow * nSamples / fMax);
            float n2 = Mathf.Floor(fHigh * nSamples / fMax);

            float sum = 0;

            for (float i = n1; i <= n2; i++) {
                sum += freqData[(int)i];
            }

            return sum / (n2 - n1 + 1);
        }
        catch (Exception) {

        }

        return 0;

    }
}
