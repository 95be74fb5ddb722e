// Stand-in for Unity's UI types (UnityEngine.UI, CanvasRenderer, UnityEngine.Events,
// UnityEngine.EventSystems.EventTrigger): components that keep what is set on them; a button's
// onClick is invoked by the host's click.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase { }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void RemoveAllListeners() => listeners.Clear();
        public void Invoke() { foreach (var l in listeners.ToArray()) l(); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => listeners.Add(call);
        public void Invoke(T0 arg) { foreach (var l in listeners.ToArray()) l(arg); }
    }
}

namespace UnityEngine.EventSystems
{
    public class EventTrigger : MonoBehaviour { }
}

namespace UnityEngine
{
    public class CanvasRenderer : Component
    {
        Color color = Color.white;
        public void SetColor(Color c) => color = c;
        public Color GetColor() => color;
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    public class Graphic : Behaviour
    {
        public Color color = Color.white;
        public Material material;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
        public float fillAmount = 1f;
    }

    public class RawImage : Graphic
    {
        public Texture texture;
    }

    public class Font : Object
    {
        public Font(string name) { this.name = name; }
    }

    public class Text : Graphic
    {
        public string text = "";
        public Font font;
        public int fontSize = 40;
        /// <summary>Half the font size for each character, as a plain measure.</summary>
        public float preferredWidth => (text ?? "").Length * fontSize * 0.5f;
    }

    public class Button : Behaviour
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public class Dropdown : Behaviour
    {
        public class OptionData { public string text; }
        public List<OptionData> options = new List<OptionData>();
        public Text captionText;
        int selected;
        /// <summary>The chosen option; choosing one shows its text in the caption.</summary>
        public int value
        {
            get => selected;
            // Unlike Unity's Dropdown, the value is not clamped to the options and no change event
            // is sent. A value past the last option leaves the caption unchanged.
            set { selected = value; if (captionText != null && value < options.Count) captionText.text = options[value].text; }
        }
    }

    public class ScrollRect : Behaviour
    {
        public Vector2 normalizedPosition;
    }

    public class CanvasGroup : Behaviour
    {
        public bool blocksRaycasts = true;
    }
}
