// Stand-in for Unity's UnityEngine.EventSystems: the selection (EventSystem), pointer event data and handler interfaces.
namespace UnityEngine.EventSystems
{
    /// <summary>Base of every UI component.</summary>
    public class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive() { return isActiveAndEnabled; }
    }

    public class EventSystem : UIBehaviour
    {
        static EventSystem _current;
        GameObject _selected;

        /// <summary>The first enabled EventSystem; made on first use (on a DontDestroyOnLoad object) if there is none,
        /// and made again after it was destroyed.</summary>
        public static EventSystem current {
            get {
                if (_current == null) {
                    _current = FindObjectOfType<EventSystem>();
                    if (_current == null) {
                        var go = new GameObject("EventSystem");
                        DontDestroyOnLoad(go);
                        _current = go.AddComponent<EventSystem>();
                    }
                }
                return _current;
            }
            set { _current = value; }
        }

        void OnEnable() { if (_current == null) _current = this; }

        public GameObject currentSelectedGameObject { get { return _selected; } }

        public void SetSelectedGameObject(GameObject selected) { _selected = selected; }
    }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public Vector2 delta;
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
    }

    public interface IEventSystemHandler { }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
    public interface IDropHandler : IEventSystemHandler { void OnDrop(PointerEventData eventData); }
}
