// Stand-in for TextMeshPro: text objects keep their text, font, colour, size and style.
// Nothing is laid out or drawn; the preferred width is a plain estimate.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    [Flags]
    public enum FontStyles { Normal = 0, Bold = 1, Italic = 2, Underline = 4, LowerCase = 8, UpperCase = 16, SmallCaps = 32, Strikethrough = 64 }

    public enum TextAlignmentOptions
    {
        TopLeft = 257, Top = 258, TopRight = 260,
        Left = 513, Center = 514, Right = 516,
        BottomLeft = 1025, Bottom = 1026, BottomRight = 1028,
        MidlineLeft = 4097, Midline = 4098, MidlineRight = 4100
    }

    public enum TextOverflowModes { Overflow, Ellipsis, Masking, Truncate, ScrollRect, Page, Linked }

    public class TMP_FontAsset : ScriptableObject
    {
        public Material material = new Material(Shader.Find("TextMeshPro/Distance Field"));
    }

    public class TMP_Text : MaskableGraphic
    {
        [SerializeField] private TMP_FontAsset fontAsset;
        [SerializeField] private Material fontMaterialInstance;

        public string text = "";
        public float fontSize = 36f;
        public FontStyles fontStyle;
        public TextAlignmentOptions alignment = TextAlignmentOptions.TopLeft;
        public bool enableWordWrapping = true;
        public bool enableAutoSizing;
        public TextOverflowModes overflowMode;
        public Color32 faceColor = new Color32(255, 255, 255, 255);
        public Color32 outlineColor = new Color32(0, 0, 0, 255);

        public TMP_FontAsset font
        {
            get => fontAsset;
            set { fontAsset = value; fontMaterialInstance = null; }
        }

        public Material fontMaterial
        {
            get => fontMaterialInstance ??= new Material(fontAsset != null ? fontAsset.material : new Material(Shader.Find("TextMeshPro/Distance Field")));
            set => fontMaterialInstance = value;
        }

        public float preferredWidth => text.Length * fontSize * 0.5f;

        public void ForceMeshUpdate() { }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TextMeshPro : TMP_Text { }
}
