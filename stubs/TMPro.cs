// Stand-in for TextMeshPro: text components that hold what the plugin sets; nothing is drawn.
using UnityEngine;

namespace TMPro
{
    public class TMP_FontAsset : Object { }

    public enum FontStyles { Normal, Bold }

    public enum TextAlignmentOptions { Center, Bottom }

    public enum TextWrappingModes { NoWrap, Normal }

    public enum TextOverflowModes { Overflow, Ellipsis }

    /// <summary>
    /// Not abstract here, unlike TextMeshPro's TMP_Text, which a component must subclass.
    /// </summary>
    public class TMP_Text : MonoBehaviour
    {
        public string text { get; set; } = "";
        public TMP_FontAsset font { get; set; }
        public float fontSize { get; set; }
        public FontStyles fontStyle { get; set; }
        public Color color { get; set; } = Color.white;
        public TextAlignmentOptions alignment { get; set; }
        public TextWrappingModes textWrappingMode { get; set; }
        public TextOverflowModes overflowMode { get; set; }
        public bool raycastTarget { get; set; } = true;
    }

    public class TextMeshProUGUI : TMP_Text { }
}
