// Stand-in for TextMeshPro (Unity engine not available here): text components and an input field that hold their values.
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions { Center }

    public abstract class TMP_Text : Graphic
    {
        public string text = "";
        public float fontSize = 36;
        public TextAlignmentOptions alignment;
    }

    public class TextMeshProUGUI : TMP_Text { }

    /// <summary>The start types into it by setting text.</summary>
    public class TMP_InputField : Selectable
    {
        public string text = "";
    }
}
