// Stand-in for Unity's UI (UnityEngine.UI, UnityEngine.EventSystems, UnityEngine.Events and the
// canvas types): components keep their settings; a Button runs its onClick when clicked while it
// is active and interactable. Nothing is laid out or drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay }
    public enum TextAnchor { UpperLeft }
    public enum CursorLockMode { None, Locked }

    public static class Cursor
    {
        /// <summary>
        /// This starts as Locked here, while Unity starts with CursorLockMode.None.
        /// </summary>
        public static CursorLockMode lockState { get; set; } = CursorLockMode.Locked;
        public static bool visible { get; set; }
    }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode;
        public int sortingOrder;
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
    }

    public class RectOffset
    {
        public int left, right, top, bottom;
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent
    {
        private readonly List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void RemoveAllListeners() => listeners.Clear();
        public void Invoke() { foreach (UnityAction call in listeners.ToArray()) call(); }
    }

    public class UnityEvent<T0>
    {
        private readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => listeners.Add(call);
        public void RemoveAllListeners() => listeners.Clear();
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> call in listeners.ToArray()) call(arg0); }
    }
}

namespace UnityEngine.EventSystems
{
    public enum EventTriggerType { PointerEnter, PointerExit, PointerDown, PointerUp }

    public class BaseEventData { }

    public class PointerEventData : BaseEventData { }

    public class EventTrigger : MonoBehaviour
    {
        public class TriggerEvent : Events.UnityEvent<BaseEventData> { }

        public class Entry
        {
            public EventTriggerType eventID;
            public TriggerEvent callback = new TriggerEvent();
        }

        /// <summary>
        /// The entries are only stored, and unlike Unity, nothing here calls them on pointer
        /// events.
        /// </summary>
        public List<Entry> triggers = new List<Entry>();
    }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
        public RectTransform rectTransform => (RectTransform)transform;
    }

    public class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced }
        public Sprite sprite;
        public Type type;
        public bool preserveAspect;
    }

    public struct ColorBlock
    {
        public Color normalColor, highlightedColor, pressedColor, disabledColor;
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable = true;
        public Graphic targetGraphic;
        public ColorBlock colors;
        /// <summary>
        /// Only this component's own flag counts here, while Unity also makes a Selectable
        /// non-interactable when a parent CanvasGroup disallows interaction.
        /// </summary>
        public bool IsInteractable() => interactable;
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : Events.UnityEvent { }
        public ButtonClickedEvent onClick { get; } = new ButtonClickedEvent();

        public void OnPointerClick(EventSystems.PointerEventData eventData)
        {
            // The event data is ignored, so any click counts, unlike Unity, which reacts only to
            // the left button.
            if (isActiveAndEnabled && IsInteractable()) onClick.Invoke();
        }
    }

    public class Shadow : MonoBehaviour
    {
        public Color effectColor;
        public Vector2 effectDistance;
    }

    public class Outline : Shadow { }

    [RequireComponent(typeof(RectTransform))]
    public class LayoutGroup : MonoBehaviour
    {
        public RectOffset padding;
        public TextAnchor childAlignment;
    }

    public class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing;
        public bool childForceExpandWidth, childForceExpandHeight, childControlWidth, childControlHeight;
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public class GridLayoutGroup : LayoutGroup
    {
        public enum Corner { UpperLeft }
        public enum Axis { Horizontal }
        public enum Constraint { FixedColumnCount }
        public Vector2 cellSize;
        public Vector2 spacing;
        public Corner startCorner;
        public Axis startAxis;
        public Constraint constraint;
        public int constraintCount;
    }

    public class ContentSizeFitter : MonoBehaviour
    {
        public enum FitMode { PreferredSize }
        public FitMode verticalFit;
    }

    public class LayoutElement : MonoBehaviour
    {
        public float preferredWidth, preferredHeight;
    }

    public class ScrollRect : MonoBehaviour
    {
        public bool horizontal, vertical;
        public float scrollSensitivity;
        public RectTransform viewport, content;
    }

    public class Mask : MonoBehaviour
    {
        public bool showMaskGraphic;
    }

    public class RectMask2D : MonoBehaviour { }

    public class CanvasScaler : MonoBehaviour
    {
        public enum ScaleMode { ScaleWithScreenSize }
        public ScaleMode uiScaleMode;
        public Vector2 referenceResolution;
    }

    public class GraphicRaycaster : MonoBehaviour { }
}
