// Stand-in for Unity's UI (uGUI, UnityEngine.UI): the components the game touches, with their values and UnityEvents; no drawing or layout.
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Graphic : UIBehaviour
    {
        public Color color = Color.white;
    }

    public class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        public Sprite sprite;
        float _fill = 1f;
        public float fillAmount { get { return _fill; } set { _fill = Mathf.Clamp01(value); } }
    }

    public class Text : MaskableGraphic
    {
        string _text = "";
        public string text { get { return _text; } set { _text = value ?? ""; } }
        public int fontSize = 14;
    }

    public class Outline : UIBehaviour
    {
        public Color effectColor = new Color(0f, 0f, 0f, 0.5f);
    }

    public class Mask : UIBehaviour { }
    public class VerticalLayoutGroup : UIBehaviour { }
    public class LayoutElement : UIBehaviour { }

    public class ScrollRect : UIBehaviour
    {
        float _h, _v;
        public float horizontalNormalizedPosition { get { return _h; } set { _h = Mathf.Clamp01(value); } }
        public float verticalNormalizedPosition { get { return _v; } set { _v = Mathf.Clamp01(value); } }
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable = true;
        Image _image;
        /// <summary>The target graphic; if none was set, the Image on the same object (as the editor sets it).</summary>
        public Image image { get { if (_image == null) _image = GetComponent<Image>(); return _image; } set { _image = value; } }

        public virtual void Select() { EventSystem.current.SetSelectedGameObject(gameObject); }
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool> { }
        public ToggleEvent onValueChanged = new ToggleEvent();
        bool _isOn;
        ToggleGroup _group;

        /// <summary>On a change: a toggle switched on in a group switches the others off (the last one on a group
        /// without allowSwitchOff stays on), then onValueChanged fires.</summary>
        public bool isOn {
            get { return _isOn; }
            set {
                if (_isOn == value) return;
                _isOn = value;
                if (_group != null && _group.IsActive() && IsActive() && (_isOn || (!_group.AnyTogglesOn() && !_group.allowSwitchOff))) {
                    _isOn = true;
                    _group.NotifyToggleOn(this);
                }
                onValueChanged.Invoke(_isOn);
            }
        }

        public ToggleGroup group {
            get { return _group; }
            set { _group = value; Register(); }
        }

        void OnEnable() { Register(); }
        void Register() { if (_group != null && _isOn && IsActive()) _group.NotifyToggleOn(this); }
    }

    public class ToggleGroup : UIBehaviour
    {
        public bool allowSwitchOff;

        /// <summary>The group's members: active, enabled toggles whose group is this one.</summary>
        List<Toggle> Toggles()
        {
            var list = new List<Toggle>();
            foreach (var t in FindObjectsOfType<Toggle>()) if (t.group == this && t.IsActive()) list.Add(t);
            return list;
        }

        public IEnumerable<Toggle> ActiveToggles() { return Toggles().FindAll(t => t.isOn); }
        public bool AnyTogglesOn() { return Toggles().Exists(t => t.isOn); }

        public void NotifyToggleOn(Toggle toggle)
        {
            foreach (var t in Toggles()) if (t != toggle) t.isOn = false;
        }

        // Unity's group keeps one toggle on unless it may switch all off.
        void Start()
        {
            var all = Toggles();
            if (!allowSwitchOff && all.Count > 0 && !AnyTogglesOn()) all[0].isOn = true;
        }
    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float> { }
        public SliderEvent onValueChanged = new SliderEvent();
        public RectTransform handleRect;
        float _min, _max = 1f, _value;
        bool _whole;

        public float minValue { get { return _min; } set { _min = value; Set(_value); } }
        public float maxValue { get { return _max; } set { _max = value; Set(_value); } }
        public bool wholeNumbers { get { return _whole; } set { _whole = value; Set(_value); } }
        /// <summary>Clamped to [minValue, maxValue] (rounded with wholeNumbers); fires onValueChanged when it changes.</summary>
        public float value { get { return _value; } set { Set(value); } }

        void Set(float v)
        {
            v = Mathf.Clamp(v, _min, _max);
            if (_whole) v = Mathf.Round(v);
            if (v == _value) return;
            _value = v;
            onValueChanged.Invoke(v);
        }
    }

    public class Scrollbar : Selectable
    {
        public RectTransform handleRect;
        float _value;
        public float value { get { return _value; } set { _value = Mathf.Clamp01(value); } }
    }

    public class InputField : Selectable
    {
        public class OnChangeEvent : UnityEvent<string> { }
        public OnChangeEvent onValueChanged = new OnChangeEvent();
        string _text = "";

        /// <summary>Fires onValueChanged when the text changes.</summary>
        public string text {
            get { return _text; }
            set { value = value ?? ""; if (value == _text) return; _text = value; onValueChanged.Invoke(value); }
        }

        /// <summary>Focuses the field for typing: it becomes the selected object.</summary>
        public void ActivateInputField() { EventSystem.current.SetSelectedGameObject(gameObject); }
    }

    public class Dropdown : Selectable
    {
        [System.Serializable]
        public class OptionData
        {
            public string text;
            public OptionData() { }
            public OptionData(string text) { this.text = text; }
        }
        public class DropdownEvent : UnityEvent<int> { }
        public DropdownEvent onValueChanged = new DropdownEvent();
        public List<OptionData> options = new List<OptionData>();
        int _value;

        /// <summary>The chosen option's index, clamped to the options; fires onValueChanged when it changes.</summary>
        public int value {
            get { return _value; }
            set {
                if (value == _value || options.Count == 0) return;
                _value = Mathf.Clamp(value, 0, options.Count - 1);
                onValueChanged.Invoke(_value);
            }
        }
    }
}
