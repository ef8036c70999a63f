// Stand-in for the Unity engine: UnityEngine.EventSystems (UIBehaviour, pointer click data and handler, EventSystem).
namespace UnityEngine.EventSystems
{
    /// <summary>UI objects carry a RectTransform (the stand-in adds it when a UI component is added).</summary>
    [RequireComponent(typeof(RectTransform))]
    public abstract partial class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void OnDisable() { }
        protected virtual void OnDestroy() { }
        public virtual bool IsActive() => isActiveAndEnabled;
    }

    public partial interface IEventSystemHandler { }
    public partial interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }

    public partial class BaseEventData
    {
        /// <summary>
        /// The eventSystem argument is dropped in this stub; Unity's BaseEventData keeps it for
        /// currentInputModule and selectedObject.
        /// </summary>
        public BaseEventData(EventSystem eventSystem) { }
        public bool used { get; private set; }
        public void Use() => used = true;
    }

    public partial class PointerEventData : BaseEventData
    {
        public enum InputButton { Left, Right, Middle }
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        public Vector2 position { get; set; }
        public Vector2 pressPosition { get; set; }
        /// <summary>
        /// Starts at 1 in this stub, unlike Unity, where a new PointerEventData has clickCount 0.
        /// </summary>
        public int clickCount { get; set; } = 1;
        public InputButton button { get; set; }
        public GameObject pointerPress { get; set; }
    }

    public partial class EventSystem : UIBehaviour
    {
        public static EventSystem current { get; set; }
        protected override void OnEnable() { if (current == null) current = this; }
        protected override void OnDisable() { if (current == this) current = null; }
    }
}
