// Plain stand-in for TextMeshPro (TMPro): text components that hold their text, font and layout settings.
// Nothing is drawn.
using UnityEngine;

namespace TMPro
{
    public enum TextAlignmentOptions { Center = 514 }
    public enum TextOverflowModes { Overflow, Ellipsis }

    public class TMP_FontAsset : Object
    {
    }

    public class TMP_Text : MonoBehaviour
    {
        public string text;
        public TMP_FontAsset font;
        public Color color;
        public RectTransform rectTransform => (RectTransform)transform;
    }

    /// <summary>World-space text; like Unity's, it brings a MeshRenderer onto its object.</summary>
    public class TextMeshPro : TMP_Text
    {
        public bool richText = true;
        public bool enableWordWrapping = true;
        public TextAlignmentOptions alignment;
        public TextOverflowModes overflowMode;
        public bool enableAutoSizing;
        public float fontSizeMin;
        public float fontSizeMax;

        private void Awake()
        {
            if (GetComponent<MeshRenderer>() == null) gameObject.AddComponent<MeshRenderer>();
        }
    }
}
