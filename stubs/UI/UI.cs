// Stand-in for Unity UI (uGUI) and the UI types of UnityEngine (Unity engine not available here): components that hold their values; nothing is drawn.
using UnityEngine.Events;

namespace UnityEngine
{
    public enum TextAnchor { MiddleCenter }

    public sealed class Canvas : Behaviour { }

    /// <summary>A plain component beside the object's Transform (not a replacement of it): it holds anchors and offsets.</summary>
    public sealed class RectTransform : Component
    {
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f), anchorMax = new Vector2(0.5f, 0.5f), offsetMin, offsetMax;
    }
}

namespace UnityEngine.UI
{
    public abstract class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }

    public class Text : Graphic
    {
        public string text = "";
        public TextAnchor alignment;
        public int fontSize = 14;
    }

    public class Outline : MonoBehaviour { }

    public class Selectable : MonoBehaviour
    {
        public Graphic targetGraphic;
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour { }

    public class StandaloneInputModule : MonoBehaviour { }
}
