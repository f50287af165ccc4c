// Stand-in for the Unity engine, not the engine: events, UI widgets, TextMeshPro text and the
// input devices, with only the members the game's scripts call. Nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    /// <summary>
    /// Keeps widget state in plain fields and events as listener lists that Invoke runs over a
    /// copy; host presses queued through InputState.Press turn into wasPressedThisFrame at the next
    /// BeginFrame and last for that frame only.
    /// </summary>
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase { }

    public class UnityEvent : UnityEventBase
    {
        private readonly List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void Invoke() { foreach (var l in listeners.ToArray()) l(); }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        private readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => listeners.Add(call);
        public void Invoke(T0 arg0) { foreach (var l in listeners.ToArray()) l(arg0); }
    }
}

namespace UnityEngine
{
    public class Canvas : Behaviour
    {
        /// <summary>No layout is computed here, so there is nothing to bring up to date.</summary>
        public static void ForceUpdateCanvases() { }
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }

    public class RawImage : Graphic
    {
        public Texture texture;
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable = true;
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }
        [SerializeField] private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
        public ButtonClickedEvent onClick => m_OnClick;
    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float> { }
        [SerializeField] private SliderEvent m_OnValueChanged = new SliderEvent();
        [SerializeField] private float m_Value;
        public float minValue;
        public float maxValue = 1f;
        public SliderEvent onValueChanged => m_OnValueChanged;

        /// <summary>Clamped to minValue and maxValue; onValueChanged fires when the value changes.</summary>
        public float value
        {
            get => m_Value;
            set
            {
                // Unity's Slider also rounds the value when wholeNumbers is set; this one has no
                // such option and keeps fractions.
                float v = Mathf.Clamp(value, minValue, maxValue);
                if (v == m_Value) return;
                m_Value = v;
                m_OnValueChanged.Invoke(v);
            }
        }
    }

    public class ScrollRect : MonoBehaviour
    {
        public float verticalNormalizedPosition = 1f;
    }
}

namespace TMPro
{
    public class TMP_Text : UnityEngine.UI.Graphic
    {
        [UnityEngine.SerializeField] private string m_text = "";
        public string text { get => m_text; set => m_text = value; }
    }

    public class TextMeshProUGUI : TMP_Text { }
}

namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl
    {
        internal bool pending;
        /// <summary>True for the one frame after the host presses it.</summary>
        public bool wasPressedThisFrame { get; internal set; }
    }

    public class TouchControl
    {
        public ButtonControl press { get; } = new ButtonControl();
    }
}

namespace UnityEngine.InputSystem
{
    using UnityEngine.InputSystem.Controls;

    public class Mouse
    {
        public static Mouse current { get; } = new Mouse();
        public ButtonControl leftButton { get; } = new ButtonControl();
    }

    public class Keyboard
    {
        public static Keyboard current { get; } = new Keyboard();
        public ButtonControl spaceKey { get; } = new ButtonControl();
        public ButtonControl f5Key { get; } = new ButtonControl();
    }

    /// <summary>The stand-in is a desktop with no touchscreen, so current is null.</summary>
    public class Touchscreen
    {
        public static Touchscreen current => null;
        public TouchControl primaryTouch { get; } = new TouchControl();
    }

    internal static class InputState
    {
        private static ButtonControl[] All => new[] { Mouse.current.leftButton, Keyboard.current.spaceKey, Keyboard.current.f5Key };

        internal static void Press(ButtonControl control) => control.pending = true;

        internal static void BeginFrame()
        {
            foreach (var c in All)
            {
                c.wasPressedThisFrame = c.pending;
                c.pending = false;
            }
        }

        internal static void Clear()
        {
            foreach (var c in All) c.pending = c.wasPressedThisFrame = false;
        }
    }
}
