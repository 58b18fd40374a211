// Stand-in for TextMeshPro: text objects keep their text, font, colour, size and style.
// Nothing is laid out or drawn; the preferred width is a plain estimate.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum FontStyles { Normal, Bold }

    // Callers combine a horizontal and a vertical alignment with |; nothing reads the result.
    public enum TextAlignmentOptions { TopLeft, Left, Center, Right, MidlineLeft, Midline }

    public enum TextOverflowModes { Overflow }

    public class TMP_FontAsset : ScriptableObject
    {
        public Material material = new Material(Shader.Find("Text"));
    }

    public class TMP_Text : MaskableGraphic
    {
        [SerializeField] private TMP_FontAsset fontAsset;
        [SerializeField] private Material fontMaterialInstance;

        public string text = "";
        public float fontSize;
        public FontStyles fontStyle;
        public TextAlignmentOptions alignment;
        public bool enableWordWrapping;
        public bool enableAutoSizing;
        public TextOverflowModes overflowMode;
        public Color32 faceColor;
        public Color32 outlineColor;

        public TMP_FontAsset font
        {
            get => fontAsset;
            set { fontAsset = value; fontMaterialInstance = null; }
        }

        public Material fontMaterial
        {
            get => fontMaterialInstance ??= new Material(fontAsset != null ? fontAsset.material : new Material(Shader.Find("Text")));
            set => fontMaterialInstance = value;
        }

        public float preferredWidth => text.Length * fontSize * 0.5f;

        public void ForceMeshUpdate() { }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TextMeshPro : TMP_Text { }
}
