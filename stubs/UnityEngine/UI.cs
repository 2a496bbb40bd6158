// Stand-in for the engine's UI module (UnityEngine.UI) and event system (UnityEngine.EventSystems):
// the state of each element as a player would see it; clicks come from the host calling the
// handlers a button is wired to.
using UnityEngine.Events;

namespace UnityEngine.EventSystems
{
    /// <summary>
    /// CrossFadeAlpha here sets the alpha of color at once and ignores duration and
    /// ignoreTimeScale, unlike Unity, which tweens the CanvasRenderer's alpha over the duration and
    /// leaves color alone.
    /// </summary>
    public class UIBehaviour : MonoBehaviour { }
    public class EventSystem : UIBehaviour { public static EventSystem current; }
    public class BaseEventData { public BaseEventData(EventSystem eventSystem) { } }
    public class PointerEventData : BaseEventData { public Vector2 position; public PointerEventData(EventSystem eventSystem) : base(eventSystem) { } }
    public interface IEventSystemHandler { }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
}

namespace UnityEngine.UI
{
    public class Graphic : EventSystems.UIBehaviour
    {
        public Color color = Color.white;
        public bool raycastTarget = true;
        public RectTransform rectTransform => transform as RectTransform;
        public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) { Color c = color; c.a = alpha; color = c; }
    }

    public class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public Sprite sprite;
        public Type type;
        [SerializeField] float m_FillAmount = 1;
        /// <summary>Kept within 0..1, as the engine does.</summary>
        public float fillAmount { get => m_FillAmount; set => m_FillAmount = Mathf.Clamp01(value); }
        public bool preserveAspect;
    }

    public class Text : MaskableGraphic
    {
        [SerializeField] string m_Text = "";
        public string text { get => m_Text; set => m_Text = value ?? ""; }
        public int fontSize = 14;
        public Font font;
        public TextAnchor alignment;
    }

    public class Selectable : EventSystems.UIBehaviour
    {
        public bool interactable = true;
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public class InputField : Selectable
    {
        [SerializeField] string m_Text = "";
        /// <summary>
        /// Here null only becomes an empty string, and the text is never cut to characterLimit,
        /// unlike Unity's InputField, which truncates to that limit.
        /// </summary>
        public string text { get => m_Text; set => m_Text = value ?? ""; }
        public int characterLimit;
        public Graphic placeholder;
        public Text textComponent;
    }

    public class ScrollRect : EventSystems.UIBehaviour
    {
        public bool vertical = true, horizontal = true;
        public float verticalNormalizedPosition = 1, horizontalNormalizedPosition;
        public RectTransform content;
    }
}

namespace UnityEngine
{
    public class Font : Object { }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
}
