// Stand-in for Unity (IMGUI: GUI, GUIStyle, GUIContent, GUIUtility, GUISkin), written for this project from its callers.
// Nothing is drawn: the calls are accepted and the state they set (colour, matrix) is kept; label texts are recorded
// (StandInLabels) so the host can read what a frame's IMGUI showed.
using System.Text.RegularExpressions;

namespace UnityEngine
{
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public static partial class GUI
    {
        public static Color color = Color.white;
        public static Matrix4x4 matrix = Matrix4x4.identity;
        public static GUISkin skin = new GUISkin();

        public static readonly System.Collections.Generic.List<string> StandInLabels = new System.Collections.Generic.List<string>();
        public static void Label(Rect position, string text, GUIStyle style) { if (StandInLabels.Count < 10000) StandInLabels.Add(text); }
        public static void DrawTexture(Rect position, Texture image) { }
    }

    public static partial class GUIUtility
    {
        public static void RotateAroundPivot(float angle, Vector2 pivotPoint)
        {
            Vector3 p = new Vector3(pivotPoint.x, pivotPoint.y, 0f);
            GUI.matrix = Matrix4x4.TRS(p, Quaternion.Euler(0f, 0f, angle), Vector3.one) * Matrix4x4.TRS(-p, Quaternion.identity, Vector3.one) * GUI.matrix;
        }
    }

    public partial class GUISkin
    {
        public GUIStyle label = new GUIStyle { wordWrap = false };
    }

    public partial class GUIContent
    {
        public string text;
        public GUIContent(string text) { this.text = text; }
    }

    public partial class GUIStyle
    {
        public int fontSize;
        public FontStyle fontStyle;
        public TextAnchor alignment;
        public bool richText, wordWrap;

        public GUIStyle() { }

        public GUIStyle(GUIStyle other)
        {
            fontSize = other.fontSize;
            fontStyle = other.fontStyle;
            alignment = other.alignment;
            richText = other.richText;
            wordWrap = other.wordWrap;
        }

        float Size => fontSize > 0 ? fontSize : 13f;

        string Plain(string text)
        {
            text = text ?? "";
            return richText ? Regex.Replace(text, "<[^>]*>", "") : text;
        }

        public Vector2 CalcSize(GUIContent content)
        {
            float w = 0f;
            string[] lines = Plain(content.text).Split('\n');
            foreach (string l in lines) w = Mathf.Max(w, l.Length * Size * 0.55f);
            return new Vector2(w, lines.Length * Size * 1.2f);
        }

        public float CalcHeight(GUIContent content, float width)
        {
            if (!wordWrap) return CalcSize(content).y;
            // Wrapping counts characters per line, not words.
            int perLine = Mathf.Max(1, Mathf.FloorToInt(width / (Size * 0.55f)));
            int rows = 0;
            foreach (string l in Plain(content.text).Split('\n')) rows += Mathf.Max(1, (l.Length + perLine - 1) / perLine);
            return rows * Size * 1.2f;
        }
    }
}
