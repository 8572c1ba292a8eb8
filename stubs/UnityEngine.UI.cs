// Stand-in for Unity's UI (UnityEngine.UI), TextMesh Pro (TMPro), scene loading
// (UnityEngine.SceneManagement) and UnityEngine.Networking: only what src/ calls.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine.UI {

    public struct ColorBlock {
        public Color normalColor;
    }

    public class Button : Component {
        public class ButtonClickedEvent {
            readonly List<Action> listeners = new List<Action>();
            public void AddListener(Action call) { listeners.Add(call); }
            public void Invoke() { listeners.ForEach(call => call()); }
        }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();
        public ColorBlock colors;

        // Listeners added at run time are not copied.
        internal override Component CopyTo(GameObject owner) {
            var copy = (Button)base.CopyTo(owner);
            copy.onClick = new ButtonClickedEvent();
            return copy;
        }
    }

    public class Text : Component {
        public string text = "";
    }

    public class ScrollRect : Component {
    }

    public class InputField : Component {
        public void ActivateInputField() { }
    }
}

namespace TMPro {

    public class TextMeshPro : Component {
        public string text = "";
    }
}

namespace UnityEngine.SceneManagement {

    public static class SceneManager {
        // The scene changes in the next frame: its objects go and the host builds the new one.
        public static void LoadScene(string sceneName) { Engine.sceneToLoad = sceneName; }
    }
}

namespace UnityEngine.Networking {
}
