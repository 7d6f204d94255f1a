// Stand-in for Unity's UI (UnityEngine.UI, UnityEngine.Events, UnityEngine.EventSystems, TMPro),
// sprites and textures. Not Unity's code; the controls keep their values and raise their events.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

    public abstract class UnityEventBase
    {
        /// <summary>The listeners, so that Instantiate can point those on the copied objects at the copies.</summary>
        internal abstract System.Collections.IList listeners { get; }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        readonly List<UnityAction> _listeners = new List<UnityAction>();
        internal override System.Collections.IList listeners { get { return _listeners; } }
        public void AddListener(UnityAction call) { _listeners.Add(call); }
        public void RemoveAllListeners() { _listeners.Clear(); }
        public void Invoke() { foreach (UnityAction a in _listeners.ToArray()) a(); }
    }

    [Serializable]
    public abstract class UnityEvent<T0> : UnityEventBase
    {
        readonly List<UnityAction<T0>> _listeners = new List<UnityAction<T0>>();
        internal override System.Collections.IList listeners { get { return _listeners; } }
        public void AddListener(UnityAction<T0> call) { _listeners.Add(call); }
        public void RemoveAllListeners() { _listeners.Clear(); }
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> a in _listeners.ToArray()) a(arg0); }
    }

    [Serializable]
    public abstract class UnityEvent<T0, T1, T2> : UnityEventBase
    {
        readonly List<UnityAction<T0, T1, T2>> _listeners = new List<UnityAction<T0, T1, T2>>();
        internal override System.Collections.IList listeners { get { return _listeners; } }
        public void AddListener(UnityAction<T0, T1, T2> call) { _listeners.Add(call); }
        public void RemoveAllListeners() { _listeners.Clear(); }
        public void Invoke(T0 arg0, T1 arg1, T2 arg2) { foreach (var a in _listeners.ToArray()) a(arg0, arg1, arg2); }
    }
}

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour { }
}

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public class Canvas : Behaviour { public RenderMode renderMode; }
    public class CanvasGroup : Behaviour { public float alpha = 1f; }

    public class Texture2D : Object
    {
        public byte[] bytes;
        public int width, height;
        public Texture2D(int width, int height) { this.width = width; this.height = height; }

        /// <summary>Keeps the bytes; a PNG's size is read from its header.</summary>
        public bool LoadImage(byte[] data)
        {
            bytes = data;
            // Only PNG is recognized, by its first two bytes, and its size is read from the header
            // without decoding. Anything else, JPG included, returns false but is still kept in
            // bytes, where Unity decodes both PNG and JPG.
            if (data == null || data.Length < 24 || data[0] != 0x89 || data[1] != 'P')
                return false;
            width = data[16] << 24 | data[17] << 16 | data[18] << 8 | data[19];
            height = data[20] << 24 | data[21] << 16 | data[22] << 8 | data[23];
            return true;
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture;
        /// <summary>
        /// The rect and pivot are ignored; the sprite keeps only the texture and takes its name.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return new Sprite { texture = texture, name = texture?.name }; }
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;
    using UnityEngine.EventSystems;

    public class Graphic : UIBehaviour { public Color color = Color.white; }

    public class Text : Graphic
    {
        [SerializeField] string m_Text = string.Empty;
        public TextAnchor alignment;

        public string text
        {
            get { return m_Text; }
            set { m_Text = value ?? string.Empty; }
        }
    }

    public class Image : Graphic
    {
        public Sprite sprite;
        public float fillAmount = 1f;
    }

    public class Selectable : UIBehaviour { public bool interactable = true; }

    public class Button : Selectable
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public class Toggle : Selectable
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }
        public ToggleEvent onValueChanged = new ToggleEvent();
        [SerializeField] bool m_IsOn;

        public bool isOn
        {
            get { return m_IsOn; }
            set
            {
                if (m_IsOn == value)
                    return;
                m_IsOn = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    public class InputField : Selectable
    {
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }

        public SubmitEvent onEndEdit = new SubmitEvent();
        public OnChangeEvent onValueChanged = new OnChangeEvent();
        public Graphic placeholder;
        public Text textComponent;
        public int caretPosition;
        public bool isFocused;
        [SerializeField] string m_Text = string.Empty;

        public string text
        {
            get { return m_Text; }
            set
            {
                value = value ?? string.Empty;
                if (m_Text == value)
                    return;
                m_Text = value;
                if (textComponent != null)
                    textComponent.text = value;
                onValueChanged.Invoke(value);
            }
        }

        /// <summary>Unity's default input field control comes with a Placeholder and a Text child.</summary>
        internal override void OnAdded()
        {
            // Adding the component here also creates both children. In Unity, AddComponent adds
            // none, and they come only with the editor's default control.
            placeholder = Child("Placeholder");
            textComponent = Child("Text");
        }

        Text Child(string childName)
        {
            var go = new GameObject(childName);
            go.transform.SetParent(transform);
            return go.AddComponent<Text>();
        }
    }

    public class ContentSizeFitter : UIBehaviour { }

    public class ScrollRect : UIBehaviour { public float horizontalNormalizedPosition; }

    public class GraphicRaycaster : Behaviour { }

    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }
        public enum ScreenMatchMode { MatchWidthOrHeight, Expand, Shrink }
        public ScaleMode uiScaleMode;
        public Vector2 referenceResolution;
        public ScreenMatchMode screenMatchMode;
        public float matchWidthOrHeight;
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.UI.Graphic
    {
        public string text = string.Empty;
        public float alpha { get { return color.a; } set { color = new UnityEngine.Color(color.r, color.g, color.b, value); } }
    }
}
