// Stand-in for TextMesh Pro's text components (TMPro.TMP_Text, TextMeshProUGUI, TMP_FontAsset, TMP_TextInfo and
// the option enums). A text holds its string and settings; textInfo counts the characters of the text with its
// rich-text tags removed (four vertex colours per character, as TMP lays them out). Nothing is drawn.
using System;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    [Flags]
    public enum FontStyles
    {
        Normal = 0, Bold = 1, Italic = 2, Underline = 4, LowerCase = 8, UpperCase = 16,
        SmallCaps = 32, Strikethrough = 64, Superscript = 128, Subscript = 256, Highlight = 512
    }

    public enum HorizontalAlignmentOptions { Left = 0x1, Center = 0x2, Right = 0x4, Justified = 0x8, Flush = 0x10, Geometry = 0x20 }

    public enum TextAlignmentOptions
    {
        TopLeft = 0x101, Top = 0x102, TopRight = 0x104, TopJustified = 0x108, TopFlush = 0x110, TopGeoAligned = 0x120,
        Left = 0x201, Center = 0x202, Right = 0x204, Justified = 0x208, Flush = 0x210, CenterGeoAligned = 0x220,
        BottomLeft = 0x401, Bottom = 0x402, BottomRight = 0x404, BottomJustified = 0x408, BottomFlush = 0x410, BottomGeoAligned = 0x420,
        BaselineLeft = 0x801, Baseline = 0x802, BaselineRight = 0x804, BaselineJustified = 0x808, BaselineFlush = 0x810, BaselineGeoAligned = 0x820,
        MidlineLeft = 0x1001, Midline = 0x1002, MidlineRight = 0x1004, MidlineJustified = 0x1008, MidlineFlush = 0x1010, MidlineGeoAligned = 0x1020,
        CaplineLeft = 0x2001, Capline = 0x2002, CaplineRight = 0x2004, CaplineJustified = 0x2008, CaplineFlush = 0x2010, CaplineGeoAligned = 0x2020,
        Converted = 0xFFFF
    }

    [Flags]
    public enum TMP_VertexDataUpdateFlags { None = 0x0, Vertices = 0x1, Uv0 = 0x2, Uv2 = 0x4, Uv4 = 0x8, Colors32 = 0x10, All = 0xFF }

    public class TMP_FontAsset : ScriptableObject { }

    public struct TMP_CharacterInfo
    {
        public char character;
        public int index;
        public int lineNumber;
        public int vertexIndex;
        public int materialReferenceIndex;
        public bool isVisible;
        public Color32 color;
    }

    public struct TMP_MeshInfo
    {
        public int vertexCount;
        public Color32[] colors32;
    }

    public class TMP_TextInfo
    {
        public TMP_Text textComponent;
        public int characterCount;
        public int spaceCount;
        public int wordCount;
        public int lineCount;
        public TMP_CharacterInfo[] characterInfo = new TMP_CharacterInfo[8];
        public TMP_MeshInfo[] meshInfo = { new TMP_MeshInfo { colors32 = new Color32[32] } };

        public TMP_TextInfo() { }
        public TMP_TextInfo(TMP_Text textComponent) { this.textComponent = textComponent; }
    }

    public abstract class TMP_Text : MaskableGraphic
    {
        /// <summary>
        /// Strips every angle-bracket span, while TMP strips only the tags it recognises and shows
        /// other tags as text; so "a&lt;b&gt;c" and "a&lt;foo&gt;c" both parse to "ac" here.
        /// </summary>
        static readonly Regex Tags = new Regex("<[^<>]*>");

        [SerializeField] protected string m_text = "";
        [SerializeField] protected TMP_FontAsset m_fontAsset;
        [SerializeField] protected float m_fontSize = 36f;
        [SerializeField] protected FontStyles m_fontStyle = FontStyles.Normal;
        [SerializeField] protected TextAlignmentOptions m_textAlignment = TextAlignmentOptions.TopLeft;
        [SerializeField] protected float m_characterSpacing;
        [SerializeField] protected bool m_isRichText = true;
        [SerializeField] protected bool m_enableAutoSizing;
        [SerializeField] protected int m_maxVisibleCharacters = 99999;

        [NonSerialized] TMP_TextInfo m_textInfo;
        [NonSerialized] bool m_meshDirty = true;

        public virtual string text
        {
            get => m_text;
            set { m_text = value ?? ""; m_meshDirty = true; }
        }
        public TMP_FontAsset font { get => m_fontAsset; set => m_fontAsset = value; }
        public FontStyles fontStyle { get => m_fontStyle; set => m_fontStyle = value; }
        public TextAlignmentOptions alignment { get => m_textAlignment; set => m_textAlignment = value; }
        public HorizontalAlignmentOptions horizontalAlignment
        {
            get => (HorizontalAlignmentOptions)((int)m_textAlignment & 0xFF);
            set => m_textAlignment = (TextAlignmentOptions)(((int)m_textAlignment & 0xFF00) | (int)value);
        }
        public float characterSpacing { get => m_characterSpacing; set => m_characterSpacing = value; }

        public override Color color
        {
            get => base.color;
            set { base.color = value; m_meshDirty = true; }
        }

        /// <summary>The character info as of the last mesh build (rebuilt when the text changed).</summary>
        public TMP_TextInfo textInfo
        {
            get { if (m_textInfo == null || m_meshDirty) ForceMeshUpdate(); return m_textInfo; }
        }

        /// <summary>The text without its rich-text tags.</summary>
        public string GetParsedText() => m_isRichText ? Tags.Replace(m_text ?? "", "") : (m_text ?? "");

        /// <summary>Lays the text out again: one visible character per non-white-space glyph, four vertices each.</summary>
        public void ForceMeshUpdate() => ForceMeshUpdate(false, false);

        /// <summary>
        /// Both flags are ignored, so the text is always counted again, even on an inactive object,
        /// which TMP skips unless ignoreActiveState is true. No width or wrapping is applied, so
        /// lines break only at '\n' characters.
        /// </summary>
        public void ForceMeshUpdate(bool ignoreActiveState, bool forceTextReparsing)
        {
            string parsed = GetParsedText();
            var info = m_textInfo ??= new TMP_TextInfo(this);
            int n = parsed.Length;
            info.characterCount = n;
            int size = Math.Max(8, n);
            if (info.characterInfo == null || info.characterInfo.Length < size) info.characterInfo = new TMP_CharacterInfo[size];
            else Array.Clear(info.characterInfo, 0, info.characterInfo.Length);
            var colors = new Color32[size * 4];
            Color32 c = color;
            int spaces = 0, words = 0, line = 0;
            bool inWord = false;
            for (int i = 0; i < n; i++)
            {
                char ch = parsed[i];
                bool white = char.IsWhiteSpace(ch);
                if (white) { spaces++; inWord = false; } else if (!inWord) { words++; inWord = true; }
                info.characterInfo[i] = new TMP_CharacterInfo
                {
                    character = ch, index = i, lineNumber = line, vertexIndex = i * 4,
                    materialReferenceIndex = 0, isVisible = !white, color = c
                };
                for (int v = 0; v < 4; v++) colors[i * 4 + v] = c;
                if (ch == '\n') line++;
            }
            info.spaceCount = spaces;
            info.wordCount = words;
            info.lineCount = n == 0 ? 0 : line + 1;
            info.meshInfo = new[] { new TMP_MeshInfo { vertexCount = n * 4, colors32 = colors } };
            m_meshDirty = false;
        }

        /// <summary>Would upload the mesh data; nothing is drawn.</summary>
        public void UpdateVertexData(TMP_VertexDataUpdateFlags flags) { }
    }

    public class TextMeshProUGUI : TMP_Text { }
}
