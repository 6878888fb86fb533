/*
 * Makes tutorial message boxes localizable and wraps their Chinese text by measured glyph width.
 * Before the box sets its content or shows its button, each of its GUIText fields gets a
 * LocalizedMenuLabel. The wrap prefix replaces TextWrapper's own wrapping only when the active
 * language uses Chinese text rules, the input contains Chinese, the mesh carries a label and sits
 * under a tutorial box. TutorialTextMetrics gives ChineseTextWrapper per-character advances and
 * tag widths while tracking size, bold and italic tags as they are met, so tags must arrive in
 * text order; a fresh instance is made for each wrap.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using HarmonyLib;

namespace CrawlLocalization
{
    [HarmonyPatch(typeof(GuiTutorialMessageBox), "SetContent")]
    internal static class TutorialMessagePatch
    {
        private static void Prefix(GUIText ___m_textMessage) { Bind(___m_textMessage); }
        /// <summary>
        /// GetOrCreate is called only to attach the label. It is skipped while the plugin is
        /// unloaded or the field is null.
        /// </summary>
        internal static void Bind(GUIText gui) { if (Plugin.Instance != null && gui != null) LocalizedMenuLabel.GetOrCreate(gui.gameObject, false); }
    }

    [HarmonyPatch(typeof(GuiTutorialMessageBox), "ShowButton")]
    internal static class TutorialButtonPatch
    {
        private static void Prefix(GUIText ___m_textButton) { TutorialMessagePatch.Bind(___m_textButton); }
    }

    [HarmonyPatch(typeof(TextWrapper), "WrapText")]
    internal static class TutorialWrapPatch
    {
        /// <summary>
        /// Returning true lets the game's wrapper run. Returning false, with __result set, skips
        /// it.
        /// </summary>
        private static bool Prefix(string input, float width, UnityEngine.TextMesh ___textMesh, ref string __result)
        {
            var mesh = ___textMesh;
            if (Plugin.Instance == null || !Plugin.Instance.Language.UsesChineseTextRules || mesh == null || mesh.font == null
                || !ChineseTextWrapper.ContainsChinese(input) || mesh.GetComponent<LocalizedMenuLabel>() == null || mesh.GetComponentInParent<GuiTutorialMessageBox>() == null) return true;
            var metrics = new TutorialTextMetrics(mesh);
            __result = ChineseTextWrapper.Wrap(input, width, metrics.Advance, metrics.TagWidth);
            return false;
        }
    }

    internal sealed class TutorialTextMetrics
    {
        /// <summary>
        /// Captures the number after size=, with an optional quote, e.g. &lt;size='24'&gt; gives 24
        /// and &lt;quad size=32.5&gt; gives 32.5.
        /// </summary>
        private static readonly Regex Size = new Regex("\\bsize\\s*=\\s*[\"']?([0-9]+(?:\\.[0-9]+)?)", RegexOptions.IgnoreCase);
        private readonly UnityEngine.Font font;
        private readonly float scale;
        private readonly int baseSize;
        private readonly UnityEngine.FontStyle baseStyle;
        /// <summary>
        /// Sizes saved by nested &lt;size=...&gt; tags, restored by &lt;/size&gt;.
        /// </summary>
        private readonly Stack<int> sizes = new Stack<int>();
        /// <summary>
        /// bold and italic are nesting depths, so any positive depth adds that style to the mesh's
        /// base style.
        /// </summary>
        private int size, bold, italic;
        internal TutorialTextMetrics(UnityEngine.TextMesh mesh)
        {
            // A mesh fontSize of 0 or less means the font's own size is used.
            font = mesh.font; baseSize = size = mesh.fontSize > 0 ? mesh.fontSize : font.fontSize;
            baseStyle = mesh.fontStyle;
            // Converts font units to world units. For example, characterSize 1 at x scale 2 gives
            // 0.2, so a 30-unit advance measures 6.
            scale = mesh.characterSize * 0.1f * UnityEngine.Mathf.Abs(mesh.transform.lossyScale.x);
        }
        internal float Advance(char ch)
        {
            bool boldStyle = bold > 0 || baseStyle == UnityEngine.FontStyle.Bold || baseStyle == UnityEngine.FontStyle.BoldAndItalic;
            bool italicStyle = italic > 0 || baseStyle == UnityEngine.FontStyle.Italic || baseStyle == UnityEngine.FontStyle.BoldAndItalic;
            var style = boldStyle ? italicStyle ? UnityEngine.FontStyle.BoldAndItalic : UnityEngine.FontStyle.Bold : italicStyle ? UnityEngine.FontStyle.Italic : UnityEngine.FontStyle.Normal;
            // A dynamic font must rasterize the glyph at this size and style before
            // GetCharacterInfo can report it.
            if (font.dynamic) font.RequestCharactersInTexture(ch.ToString(), size, style);
            UnityEngine.CharacterInfo info;
            // A missing glyph is measured as one em of the current size.
            return !font.GetCharacterInfo(ch, out info, size, style) ? size * scale : info.advance * scale;
        }
        /// <summary>
        /// Returns the width a tag takes. Only quad takes space; the other tags only change the
        /// running size or style and return 0.
        /// </summary>
        internal float TagWidth(string tag)
        {
            if (tag.StartsWith("<quad", System.StringComparison.OrdinalIgnoreCase))
            {
                var match = Size.Match(tag); float value;
                // With scale 0.2, <quad size=32> measures 6.4. A missing or unparsable size falls
                // back to the current size.
                return match.Success && float.TryParse(match.Groups[1].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value * scale : size * scale;
            }
            if (tag.StartsWith("<size=", System.StringComparison.OrdinalIgnoreCase))
            {
                var match = Size.Match(tag); int value;
                // A non-positive or unparsable size pushes nothing, so a later </size> pops an
                // earlier entry or falls back to baseSize.
                if (match.Success && int.TryParse(match.Groups[1].Value, out value) && value > 0) { sizes.Push(size); size = value; }
            }
            else if (string.Equals(tag, "</size>", System.StringComparison.OrdinalIgnoreCase)) size = sizes.Count > 0 ? sizes.Pop() : baseSize;
            else if (string.Equals(tag, "<b>", System.StringComparison.OrdinalIgnoreCase)) bold++;
            else if (string.Equals(tag, "</b>", System.StringComparison.OrdinalIgnoreCase)) bold = System.Math.Max(0, bold - 1);
            else if (string.Equals(tag, "<i>", System.StringComparison.OrdinalIgnoreCase)) italic++;
            else if (string.Equals(tag, "</i>", System.StringComparison.OrdinalIgnoreCase)) italic = System.Math.Max(0, italic - 1);
            return 0;
        }
    }
}
