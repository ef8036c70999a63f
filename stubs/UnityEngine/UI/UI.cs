// Stand-in for the Unity engine: UnityEngine.UI (uGUI components as state plus events; no rendering or layout passes).
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(CanvasRenderer))]
    [DisallowMultipleComponent]
    public abstract partial class Graphic : UIBehaviour
    {
        [SerializeField] private Color m_Color = Color.white;
        [SerializeField] private bool m_RaycastTarget = true;

        public virtual Color color { get => m_Color; set => m_Color = value; }
        public virtual bool raycastTarget { get => m_RaycastTarget; set => m_RaycastTarget = value; }
        public RectTransform rectTransform => transform as RectTransform;
        public CanvasRenderer canvasRenderer => GetComponent<CanvasRenderer>() ?? gameObject.AddComponent<CanvasRenderer>();

        /// <summary>No tweening in the stand-in: the alpha takes its target value at once.</summary>
        public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) => canvasRenderer.SetAlpha(alpha);

        /// <summary>Shown on screen: active, enabled, not faded out by its own alpha or a parent CanvasGroup.</summary>
        internal bool IsVisible()
        {
            if (!isActiveAndEnabled || m_Color.a <= 0 || canvasRenderer.GetAlpha() <= 0) return false;
            foreach (CanvasGroup g in GetComponentsInParent<CanvasGroup>()) if (g.alpha <= 0) return false;
            return true;
        }
    }

    public abstract partial class MaskableGraphic : Graphic { }

    public partial class Text : MaskableGraphic
    {
        [SerializeField] private string m_Text = "";
        [SerializeField] private int m_FontSize = 14;
        [SerializeField] private bool m_BestFit;

        public virtual string text { get => m_Text; set => m_Text = value ?? ""; }
        public int fontSize { get => m_FontSize; set => m_FontSize = value; }
        public bool resizeTextForBestFit { get => m_BestFit; set => m_BestFit = value; }
        protected override void OnEnable() => base.OnEnable();
    }

    public partial class Image : MaskableGraphic
    {
        [SerializeField] private Sprite m_Sprite;
        [SerializeField] private float m_FillAmount = 1f;
        public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
        public float fillAmount { get => m_FillAmount; set => m_FillAmount = Mathf.Clamp01(value); }
    }

    public partial class RawImage : MaskableGraphic
    {
        [SerializeField] private Texture m_Texture;
        [SerializeField] private Rect m_UVRect = new Rect(0, 0, 1, 1);
        public Texture texture { get => m_Texture; set => m_Texture = value; }
        public Rect uvRect { get => m_UVRect; set => m_UVRect = value; }
    }

    public partial class Selectable : UIBehaviour
    {
        [SerializeField] private bool m_Interactable = true;
        [SerializeField] private Graphic m_TargetGraphic;

        public bool interactable { get => m_Interactable; set => m_Interactable = value; }
        public Graphic targetGraphic { get => m_TargetGraphic; set => m_TargetGraphic = value; }

        /// <summary>Interactable itself and not blocked by a parent CanvasGroup.</summary>
        public virtual bool IsInteractable()
        {
            if (!m_Interactable) return false;
            // Every CanvasGroup above counts here; Unity's Selectable stops at a group that has
            // ignoreParentGroups set.
            foreach (CanvasGroup g in GetComponentsInParent<CanvasGroup>()) if (!g.interactable) return false;
            return true;
        }
    }

    public partial class Button : Selectable, IPointerClickHandler
    {
        [Serializable] public partial class ButtonClickedEvent : UnityEvent { }
        [SerializeField] private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
        public ButtonClickedEvent onClick { get => m_OnClick; set => m_OnClick = value; }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left && IsActive() && IsInteractable()) m_OnClick.Invoke();
        }
    }

    public partial class ToggleGroup : UIBehaviour
    {
        private readonly System.Collections.Generic.List<Toggle> m_Toggles = new System.Collections.Generic.List<Toggle>();
        public bool allowSwitchOff { get; set; }
        internal void Register(Toggle t) { if (!m_Toggles.Contains(t)) m_Toggles.Add(t); }
        internal bool AnyOtherOn(Toggle t) => m_Toggles.Exists(x => x != t && x.isOn);
        /// <summary>
        /// Takes any toggle without checking that it belongs to the group, unlike Unity, which
        /// throws ArgumentException for a toggle that is not registered.
        /// </summary>
        public void NotifyToggleOn(Toggle toggle) { foreach (Toggle t in m_Toggles.ToArray()) if (t != toggle) t.isOn = false; }
    }

    public partial class Toggle : Selectable, IPointerClickHandler
    {
        public enum ToggleTransition { None, Fade }
        [Serializable] public partial class ToggleEvent : UnityEvent<bool> { }

        [SerializeField] private bool m_IsOn;
        [SerializeField] private ToggleGroup m_Group;
        public ToggleTransition toggleTransition = ToggleTransition.Fade;
        public Graphic graphic;
        public ToggleEvent onValueChanged = new ToggleEvent();

        public ToggleGroup group
        {
            get => m_Group;
            // The previous group keeps this toggle registered, unlike Unity, which unregisters it
            // from the old group before joining the new one.
            set { m_Group = value; if (value != null) { value.Register(this); if (m_IsOn) value.NotifyToggleOn(this); } }
        }

        /// <summary>Setting it raises onValueChanged when it changes; a group keeps one on unless it allows all off.</summary>
        public bool isOn
        {
            get => m_IsOn;
            set
            {
                if (m_IsOn == value) return;
                // Turning off the last toggle that is on returns with no event here, and the
                // active state of the group and the toggle is not checked; Unity keeps the toggle
                // on only for an active group and toggle, and then still invokes
                // onValueChanged(true).
                if (m_Group != null && !value && !m_Group.allowSwitchOff && !m_Group.AnyOtherOn(this)) return;
                m_IsOn = value;
                if (m_Group != null && value) m_Group.NotifyToggleOn(this);
                if (graphic != null) graphic.canvasRenderer.SetAlpha(value ? 1f : 0f);
                onValueChanged.Invoke(value);
            }
        }

        protected override void Start() => base.Start();
        protected override void OnEnable()
        {
            base.OnEnable();
            m_Group?.Register(this);
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left && IsActive() && IsInteractable()) isOn = !isOn;
        }
    }

    public partial class InputField : Selectable, IPointerClickHandler
    {
        [Serializable] public partial class OnChangeEvent : UnityEvent<string> { }
        [Serializable] public partial class SubmitEvent : UnityEvent<string> { }

        [SerializeField] private string m_Text = "";
        [SerializeField] private Text m_TextComponent;
        [SerializeField] private Graphic m_Placeholder;
        [SerializeField] private OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        [SerializeField] private SubmitEvent m_OnEndEdit = new SubmitEvent();

        public OnChangeEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public SubmitEvent onEndEdit { get => m_OnEndEdit; set => m_OnEndEdit = value; }
        public Text textComponent { get => m_TextComponent; set => m_TextComponent = value; }
        public Graphic placeholder { get => m_Placeholder; set => m_Placeholder = value; }
        public bool isFocused { get; private set; }

        /// <summary>Setting it updates the shown text and raises onValueChanged on a change.</summary>
        public string text
        {
            get => m_Text;
            set
            {
                string v = value ?? "";
                if (v == m_Text) return;
                m_Text = v;
                if (m_TextComponent != null) m_TextComponent.text = v;
                if (m_Placeholder != null) m_Placeholder.enabled = v.Length == 0;
                m_OnValueChanged.Invoke(v);
            }
        }

        public void ActivateInputField() { if (IsInteractable()) isFocused = true; }
        /// <summary>Ends the edit: raises onEndEdit with the text.</summary>
        public void DeactivateInputField()
        {
            if (!isFocused) return;
            isFocused = false;
            m_OnEndEdit.Invoke(m_Text);
        }
        /// <summary>
        /// Any mouse button activates the field here, while Unity's InputField ignores clicks that
        /// are not the left button.
        /// </summary>
        public virtual void OnPointerClick(PointerEventData eventData) => ActivateInputField();
    }

    public partial class Slider : Selectable
    {
        [Serializable] public partial class SliderEvent : UnityEvent<float> { }
        [SerializeField] private float m_MinValue, m_MaxValue = 1, m_Value;
        [SerializeField] private SliderEvent m_OnValueChanged = new SliderEvent();

        public SliderEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        /// <summary>
        /// Changing minValue or maxValue does not re-clamp value here, unlike Unity, which
        /// re-clamps it and may raise onValueChanged.
        /// </summary>
        public float minValue { get => m_MinValue; set => m_MinValue = value; }
        public float maxValue { get => m_MaxValue; set => m_MaxValue = value; }
        /// <summary>Clamped to [minValue, maxValue]; raises onValueChanged on a change.</summary>
        public float value
        {
            get => m_Value;
            set
            {
                float v = Mathf.Clamp(value, m_MinValue, m_MaxValue);
                if (v == m_Value) return;
                m_Value = v;
                m_OnValueChanged.Invoke(v);
            }
        }
    }

    public partial class ScrollRect : UIBehaviour
    {
        [SerializeField] private RectTransform m_Content;
        public RectTransform content { get => m_Content; set => m_Content = value; }
    }

    public partial class LayoutElement : UIBehaviour
    {
        public bool ignoreLayout { get; set; }
        public float preferredWidth { get; set; } = -1;
        public float preferredHeight { get; set; } = -1;
    }

    public abstract partial class LayoutGroup : UIBehaviour { }
    public partial class VerticalLayoutGroup : LayoutGroup { }
    public partial class HorizontalLayoutGroup : LayoutGroup { }

    public partial class AspectRatioFitter : UIBehaviour
    {
        public enum AspectMode { None, WidthControlsHeight, HeightControlsWidth, FitInParent, EnvelopeParent }
        [SerializeField] private float m_AspectRatio = 1;
        public AspectMode aspectMode { get; set; }
        /// <summary>Applies the ratio to the RectTransform size for the width/height-controlled modes.</summary>
        public float aspectRatio
        {
            get => m_AspectRatio;
            set
            {
                m_AspectRatio = value;
                // The size changes only when aspectRatio is set, and FitInParent and
                // EnvelopeParent leave it as it is; Unity's fitter also resizes for those two
                // modes and reapplies when aspectMode changes.
                if (!(transform is RectTransform rt) || value <= 0) return;
                Rect r = rt.rect;
                if (aspectMode == AspectMode.WidthControlsHeight) rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, r.width / value);
                else if (aspectMode == AspectMode.HeightControlsWidth) rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, r.height * value);
            }
        }
    }
}
