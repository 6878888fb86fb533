/*
 * Selects and loads fonts for translated and untranslated text, and lays out Chinese text within a
 * width. ChapterTitlePatch binds the level and floor title meshes to localized labels after
 * LevelTitle.Start. ChineseTextWrapper splits text into unbreakable units and inserts newlines
 * using measured widths. FontService.TryChoose and its variants walk a fixed chain of candidates
 * (combined bundle, language rule, original font, system fallbacks) and accept the first one that
 * has every glyph. The result is a FontChoice holding the font, the size to sample glyphs at, and
 * a scale relating that size back to the requested one. Loaded fonts, bundles and registered font
 * files stay cached in the service until Dispose releases them.
 */
using System;
using System.Text.RegularExpressions;
using HarmonyLib;
using UnityEngine;

namespace CrawlLocalization
{
    [HarmonyLib.HarmonyPatch(typeof(LevelTitle), "Start")]
    internal static class ChapterTitlePatch
    {
        /// <summary>
        /// Runs after LevelTitle.Start, so both meshes already hold their start text, which becomes
        /// each label's source. Does nothing while no plugin instance exists.
        /// </summary>
        static void Postfix(TextMesh ___m_textLevel, TextMesh ___m_textFloor)
        {
            if (Plugin.Instance == null)
            {
                return;
            }
            Bind(___m_textLevel);
            Bind(___m_textFloor);
        }
        /// <summary>
        /// Null meshes are skipped. Standalone and the source text, taken from the mesh's current
        /// text, are set on the label before Refresh is called.
        /// </summary>
        static void Bind(TextMesh mesh)
        {
            if (mesh == null)
            {
                return;
            }
            var label = LocalizedMenuLabel.GetOrCreate(mesh.gameObject);
            label.Standalone = true;
            label.ResetSource(mesh.text);
            label.Refresh();
        }
    }

}

namespace CrawlLocalization
{
    /// <summary>
    /// Inserts line breaks so no line exceeds a width, keeping ASCII words, rich-text tags and
    /// punctuation with their neighbours where they fit.
    /// </summary>
    internal static class ChineseTextWrapper
    {
        /// <summary>
        /// One match per unit: a b/i/size/color/material tag (opening or closing), a quad tag, a
        /// line ending, an ASCII alphanumeric run joined by hyphens or apostrophes, or else a
        /// single character. The final dot alternative makes every character belong to some unit.
        /// </summary>
        private static readonly Regex Units = new Regex(
            @"</?(?:b|i|size|color|material)(?:=[^>]*)?>|<quad\s[^>]*>|\r\n|[\r\n]|[A-Za-z0-9]+(?:[-'][A-Za-z0-9]+)*|.",
            RegexOptions.Compiled);
        /// <summary>
        /// Characters that must not start a line; a single-character unit from this set is appended
        /// to the previous unit.
        /// </summary>
        private const string Closing = "，。！？；：、）】》」』”’％%.,!?;:)";
        /// <summary>
        /// Characters that must not end a line; the unit after one of these is appended to it.
        /// </summary>
        private const string Opening = "（【《「『“‘(";
        private static bool IsTag(string unit)
        {
            return unit.StartsWith("<", StringComparison.Ordinal)
                && unit.EndsWith(">", StringComparison.Ordinal);
        }
        /// <summary>
        /// Returns true as soon as one character falls in U+3400..U+9FFF; null or empty text gives
        /// false.
        /// </summary>
        internal static bool ContainsChinese(string text)
        {
            if (text == null)
            {
                return false;
            }
            foreach (var c in text)
            {
                if (c >= '\u3400' && c <= '\u9fff')
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Returns the text unchanged when it is empty, or when width is zero or negative. advance
        /// gives each character's width. tagWidth, when supplied, gives a tag's width; without it
        /// every tag counts as zero.
        /// </summary>
        internal static string Wrap(string text, float width, Func<char, float> advance, Func<string, float> tagWidth = null)
        {
            if (string.IsNullOrEmpty(text) || width <= 0)
            {
                return text;
            }
            var units = new System.Collections.Generic.List<string>();
            foreach (Match match in Units.Matches(text))
            {
                string unit = match.Value;
                // Closing punctuation joins the previous unit unless that unit is a tag or a line
                // ending, so "好，" stays together and the comma never begins a line.
                if (units.Count > 0
                    && !IsTag(units[units.Count - 1])
                    && unit.Length == 1
                    && Closing.IndexOf(unit[0]) >= 0
                    && units[units.Count - 1] != "\n"
                    && units[units.Count - 1] != "\r"
                    && units[units.Count - 1] != "\r\n")
                {
                    units[units.Count - 1] += unit;
                }
                else if (units.Count > 0
                    && units[units.Count - 1].Length == 1
                    && Opening.IndexOf(units[units.Count - 1][0]) >= 0
                    && !IsTag(unit)
                    && unit != "\n" && unit != "\r" && unit != "\r\n")
                {
                    // An opening mark absorbs the next unit that is not a tag or line ending, so
                    // it moves to a new line together with what follows. Because the closing check
                    // runs first, "(a)" becomes a single unit: "(" then "(a" then "(a)".
                    units[units.Count - 1] += unit;
                }
                else
                {
                    units.Add(unit);
                }
            }
            var result = new System.Text.StringBuilder();
            // Width already used on the current line; zero means the line is empty.
            float line = 0;
            foreach (string unit in units)
            {
                // Each input line ending becomes a single '\n' and resets the line width.
                if (unit == "\r\n" || unit == "\r" || unit == "\n")
                {
                    result.Append('\n');
                    line = 0;
                    continue;
                }
                if (IsTag(unit))
                {
                    float tagAdvance = tagWidth == null ? 0 : tagWidth(unit);
                    // A tag with width forces a break only if the line already has content;
                    // zero-width tags never cause a break.
                    if (tagAdvance > 0 && line > 0 && line + tagAdvance > width)
                    {
                        result.Append('\n');
                        line = 0;
                    }
                    result.Append(unit);
                    line += tagAdvance;
                    continue;
                }
                float unitWidth = 0;
                foreach (char c in unit)
                {
                    unitWidth += advance(c);
                }
                // A whole unit that does not fit moves to a new line, unless the line is already
                // empty.
                if (line > 0 && line + unitWidth > width)
                {
                    result.Append('\n');
                    line = 0;
                }
                // A space that would begin a line is dropped.
                if (line == 0 && unit == " ")
                {
                    continue;
                }
                // Characters are still checked one by one, so a unit wider than the width is
                // split. E.g. width 10, advance 4, unit "abcd" on an empty line: a (4), b (8),
                // then c would reach 12, so a break comes first, giving "ab\ncd".
                foreach (char c in unit)
                {
                    float w = advance(c);
                    if (line > 0 && line + w > width)
                    {
                        result.Append('\n');
                        line = 0;
                    }
                    result.Append(c);
                    line += w;
                }
            }
            return result.ToString();
        }
    }
}
namespace CrawlLocalization
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Text.RegularExpressions;
    using UnityEngine;
    /// <summary>
    /// Result of font selection: the font, the size glyphs are sampled at, the style, and a Scale
    /// relating the sampled size back to the requested size (1 unless set).
    /// </summary>
    internal sealed class FontChoice
    {
        internal Font Font;
        internal int Size;
        internal FontStyle Style;
        internal float Scale = 1;
    }
    /// <summary>
    /// Loads and chooses fonts, and owns the registered font files, loaded bundles and created
    /// fonts that Dispose releases.
    /// </summary>
    internal sealed class FontService : IDisposable
    {
        /// <summary>
        /// Passed as the flags to both AddFontResourceEx and RemoveFontResourceEx; removal only
        /// matches a registration made with the same flags.
        /// </summary>
        private const uint PrivateFont = 16;
        /// <summary>
        /// Sampling size used for every system-font choice.
        /// </summary>
        private const int PrimarySamplingSize = 32;
        /// <summary>
        /// Same tag set as the wrapper's units. Tags are stripped before glyph checks and height
        /// measurement, so their characters are never tested as glyphs.
        /// </summary>
        private static readonly Regex RichTags = new Regex(@"</?(?:b|i|size|color|material)(?:=[^>]*)?>|<quad\s[^>]*>", RegexOptions.Compiled);
        private readonly Action<string> warn;
        private readonly Action<string> info;
        [DllImport("gdi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int AddFontResourceEx(string file, uint flags, IntPtr reserved);
        [DllImport("gdi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool RemoveFontResourceEx(string file, uint flags, IntPtr reserved);
        /// <summary>
        /// Cache of Load results keyed by "kind|file|name". Failed loads are stored as null, so
        /// they are not attempted again.
        /// </summary>
        private readonly Dictionary<string, Font> fonts = new Dictionary<string, Font>(StringComparer.Ordinal);
        /// <summary>
        /// Set only by the constructor, and only when root/Fonts/crawl-combined.bundle exists at
        /// construction time.
        /// </summary>
        private readonly string combinedFile;
        internal bool HasCombinedFont { get { return combinedFile != null; } }
        /// <summary>
        /// Keyed case-insensitively by path while the fonts cache is case-sensitive, so two
        /// spellings of one path share a bundle but load the asset separately.
        /// </summary>
        private readonly Dictionary<string, AssetBundle> bundles = new Dictionary<string, AssetBundle>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Files registered with AddFontResourceEx, so each is registered once and removed in
        /// Dispose.
        /// </summary>
        private readonly HashSet<string> privateFiles = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Fonts created by this service, destroyed in Dispose; fonts taken from bundles are not
        /// added here.
        /// </summary>
        private readonly List<Font> ownedFonts = new List<Font>();

        /// <summary>
        /// Without a root, the combined bundle is never used.
        /// </summary>
        internal FontService(Action<string> warn, Action<string> info, string root = null)
        {
            this.warn = warn;
            this.info = info;
            if (root != null)
            {
                string candidate = Path.Combine(
                    Path.Combine(root, "Fonts"),
                    "crawl-combined.bundle");
                if (File.Exists(candidate))
                {
                    combinedFile = candidate;
                }
            }
        }

        /// <summary>
        /// Tries, in order: the combined bundle; the language rule for the original font's name, or
        /// else the "*" rule; the original font; then each fallback system font. The first
        /// candidate covering every glyph wins. When none does, it warns and returns false with
        /// choice null.
        /// </summary>
        internal bool TryChoose(LanguagePack language, Font original, int size, FontStyle style, string text, out FontChoice choice)
        {
            choice = null;
            if (TryCombined(original == null ? null : original.name, size, style, text, false, out choice))
            {
                return true;
            }
            FontRule rule;
            // A null original looks up the "" key before "*".
            if (language.Fonts.TryGetValue(original == null ? "" : original.name, out rule)
                || language.Fonts.TryGetValue("*", out rule))
            {
                Font mapped = Load(rule);
                // System fonts are sampled at the fixed size and scaled by glyph height; other
                // kinds use SamplingSize and the plain size ratio. E.g. size 20 with Chinese text
                // under Chinese rules: mappedSize 160, so the scale is rule.Scale × 20/160 =
                // rule.Scale × 0.125.
                int mappedSize = rule.Kind == "system"
                    ? PrimarySamplingSize
                    : SamplingSize(language, size, text);
                if (Covers(mapped, text, mappedSize, style))
                {
                    choice = new FontChoice
                    {
                        Font = mapped,
                        Size = mappedSize,
                        Style = style,
                        Scale = rule.Scale * (rule.Kind == "system"
                            ? HeightRatio(original, size, style, mapped, mappedSize, text)
                            : ((float)size / mappedSize))
                    };
                    return true;
                }
                warn("Mapped font unavailable or missing glyphs: " + rule.Name
                    + "; trying original/system fonts.");
            }
            int samplingSize = SamplingSize(language, size, text);
            if (Covers(original, text, samplingSize, style))
            {
                choice = new FontChoice { Font = original, Size = samplingSize, Style = style, Scale = (float)size / samplingSize };
                return true;
            }
            // Fallback names are trimmed and loaded as system fonts. Names that are not installed
            // are cached as null, and Covers rejects them.
            foreach (string name in language.FallbackFonts)
            {
                Font system = Load(new FontRule { Kind = "system", Name = name.Trim(), Scale = 1 });
                if (Covers(system, text, PrimarySamplingSize, style))
                {
                    choice = new FontChoice
                    {
                        Font = system,
                        Size = PrimarySamplingSize,
                        Style = style,
                        Scale = HeightRatio(original, size, style, system, PrimarySamplingSize, text)
                    };
                    return true;
                }
            }
            warn("No font covers translation: " + text + "; retaining original menu text.");
            return false;
        }

        /// <summary>
        /// Narrower than TryChoose: only the combined bundle and the language rule are tried, with
        /// no original or system fallback and no warnings. Any rule kind here uses SamplingSize and
        /// the plain size ratio, and rule.Scale is not applied.
        /// </summary>
        internal bool TryChooseMirror(LanguagePack language, Font original, int size, FontStyle style, string text, out FontChoice choice)
        {
            choice = null;
            if (TryCombined(original == null ? null : original.name, size, style, text, false, out choice))
            {
                return true;
            }
            FontRule rule;
            if (!language.Fonts.TryGetValue(original == null ? "" : original.name, out rule)
                && !language.Fonts.TryGetValue("*", out rule))
            {
                return false;
            }
            Font font = Load(rule);
            int samplingSize = SamplingSize(language, size, text);
            if (!Covers(font, text, samplingSize, style))
            {
                return false;
            }
            choice = new FontChoice
            {
                Font = font,
                Size = samplingSize,
                Style = style,
                Scale = (float)size / samplingSize
            };
            return true;
        }

        // Uses only the combined bundle, and only for text containing non-ASCII
        // characters, restricted to the faces the combined font has.
        internal bool TryChooseUntranslated(LanguagePack language, Font original, int size, FontStyle style, string text, out FontChoice choice)
        {
            choice = null;
            // Gives false with choice null when there is no combined bundle, the text is null, or
            // the text is pure ASCII.
            if (!HasCombinedFont || text == null)
            {
                return false;
            }
            foreach (char c in text)
            {
                if (c > 127)
                {
                    return TryCombined(original == null ? null : original.name, size, style, text, false, out choice);
                }
            }
            return false;
        }

        /// <summary>
        /// Shared by all the choosers. Only the listed game font names have a counterpart in the
        /// combined bundle; any other name, a null or empty name, or a missing bundle gives false.
        /// With gui the requested size is kept; otherwise Han text is upsampled regardless of the
        /// language's rules.
        /// </summary>
        private bool TryCombined(string name, int size, FontStyle style, string text, bool gui, out FontChoice choice)
        {
            choice = null;
            if (!HasCombinedFont || string.IsNullOrEmpty(name))
            {
                return false;
            }
            const string names =
                "CrawlLarge,CrawlSmall,CrawlMedium,CrawlTiny,CrawlInvLarge,"
                + "CrawlTextBodyThin,CrawlTextBodyWide,CrawlTextBodyTeensy,"
                + "04B_03-White,04B_04-Black";
            if (Array.IndexOf(names.Split(','), name) < 0)
            {
                return false;
            }
            Font font = Load(new FontRule
            {
                Kind = "bundle",
                File = combinedFile,
                // Unity lower-cases every asset name at build time.
                Name = "assets/fonts/" + name.ToLowerInvariant() + ".ttf",
                Scale = 1
            });
            int samplingSize = gui ? size : HanSamplingSize(size, text);
            if (!Covers(font, text, samplingSize, style))
            {
                return false;
            }
            choice = new FontChoice
            {
                Font = font,
                Size = samplingSize,
                Style = style,
                Scale = (float)size / samplingSize
            };
            return true;
        }

        /// <summary>
        /// Candidates, all checked at the requested size: the combined bundle's CrawlTextBodyThin
        /// face (whatever the original font is), the language's "CrawlOnlineOverlay" rule, the
        /// original, then the system fallbacks. When the original covers the text, it returns true
        /// with font unchanged. On failure font stays the original and false is returned.
        /// </summary>
        internal bool TryChooseGui(LanguagePack language, Font original, int size, FontStyle style, string text, out Font font)
        {
            font = original;
            FontChoice choice;
            if (TryCombined("CrawlTextBodyThin", size, style, text, true, out choice))
            {
                font = choice.Font;
                return true;
            }
            FontRule rule;
            if (language.Fonts.TryGetValue("CrawlOnlineOverlay", out rule))
            {
                Font preferred = Load(rule);
                if (Covers(preferred, text, size, style))
                {
                    font = preferred;
                    return true;
                }
            }
            if (Covers(original, text, size, style))
            {
                return true;
            }
            foreach (string name in language.FallbackFonts)
            {
                Font system = Load(new FontRule { Kind = "system", Name = name.Trim(), Scale = 1 });
                if (Covers(system, text, size, style))
                {
                    font = system;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Languages without Chinese text rules always sample at the requested size.
        /// </summary>
        internal static int SamplingSize(LanguagePack language, int size, string text)
        {
            if (!language.UsesChineseTextRules)
            {
                return size;
            }
            return HanSamplingSize(size, text);
        }

        /// <summary>
        /// Zero, negative and 64-or-larger sizes keep their size, as do null text and text with no
        /// character in U+3400..U+9FFF. Otherwise the size becomes its smallest multiple that is at
        /// least 160: size 20 gives 160, 30 gives 180, 50 gives 200.
        /// </summary>
        private static int HanSamplingSize(int size, string text)
        {
            if (size <= 0 || size >= 64 || text == null)
            {
                return size;
            }
            foreach (char c in text)
            {
                if (c >= '\u3400' && c <= '\u9fff')
                {
                    return size * ((160 + size - 1) / size);
                }
            }
            return size;
        }

        /// <summary>
        /// Returns the cached font or loads one by rule.Kind. "bundle" loads an asset from an
        /// AssetBundle. "ttf" first registers the file with Windows. "system" first checks that the
        /// font is installed. All kinds other than "bundle" then create an OS font by rule.Name.
        /// Any exception becomes a warning and a cached null.
        /// </summary>
        private Font Load(FontRule rule)
        {
            string key = rule.Kind + "|" + rule.File + "|" + rule.Name;
            Font cached;
            if (fonts.TryGetValue(key, out cached))
            {
                return cached;
            }
            Font font = null;
            try
            {
                if (rule.Kind == "bundle")
                {
                    AssetBundle bundle;
                    if (!bundles.TryGetValue(rule.File, out bundle))
                    {
                        if (!File.Exists(rule.File))
                        {
                            throw new FileNotFoundException("Font bundle not found.", rule.File);
                        }
                        // The bundle is stored even when loading returned null, so it is not
                        // reloaded; later lookups in that bundle throw just below.
                        bundle = AssetBundle.LoadFromFile(rule.File);
                        bundles.Add(rule.File, bundle);
                    }
                    if (bundle == null)
                    {
                        throw new InvalidOperationException("Cannot load bundle; use a Windows bundle compatible with Unity 5.4.2.");
                    }
                    font = bundle.LoadAsset<Font>(rule.Name);
                    if (font == null)
                    {
                        throw new InvalidOperationException("Font asset not found: " + rule.Name);
                    }
                }
                else
                {
                    // Each file is registered once. The font is then created by rule.Name, so
                    // nothing confirms that the registered file is the face Unity picks.
                    if (rule.Kind == "ttf" && !privateFiles.Contains(rule.File))
                    {
                        if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                        {
                            throw new PlatformNotSupportedException("Private TTF loading requires Windows. Use a compatible bundle on other platforms.");
                        }
                        if (!File.Exists(rule.File))
                        {
                            throw new FileNotFoundException("Font file not found.", rule.File);
                        }
                        if (AddFontResourceEx(rule.File, PrivateFont, IntPtr.Zero) == 0)
                        {
                            throw new InvalidOperationException("Windows rejected font file (error " + Marshal.GetLastWin32Error() + ").");
                        }
                        privateFiles.Add(rule.File);
                    }
                    if (rule.Kind == "system" && !Array.Exists(Font.GetOSInstalledFontNames(),
                        name => string.Equals(name, rule.Name, StringComparison.OrdinalIgnoreCase)))
                    {
                        throw new InvalidOperationException("System font is not installed: " + rule.Name);
                    }
                    // Created as a dynamic font at size 32; Covers and HeightRatio pass their own
                    // sizes when requesting glyphs.
                    font = Font.CreateDynamicFontFromOSFont(rule.Name, 32);
                    if (font == null)
                    {
                        throw new InvalidOperationException("Unity could not create font: " + rule.Name);
                    }
                    // Kept across scene loads and recorded so that Dispose can destroy it.
                    UnityEngine.Object.DontDestroyOnLoad(font);
                    ownedFonts.Add(font);
                }
            }
            catch (Exception ex)
            {
                warn("Font load failed [" + key + "]: " + ex.Message);
            }
            // Stored after the catch, so a failed load is cached as null too.
            fonts[key] = font;
            if (font != null)
            {
                info((rule.Kind == "bundle" ? "Loaded embedded font: "
                    : "Created font by family (file identity unverified): ") + key);
            }
            return font;
        }

        /// <summary>
        /// A font with no material, any glyph that is missing or has zero width or height, or any
        /// exception gives false. Whitespace and control characters are not checked, so null, empty
        /// or blank text is covered by any font that has a material.
        /// </summary>
        private bool Covers(Font font, string text, int size, FontStyle style)
        {
            try
            {
                if (font == null || font.material == null)
                {
                    return false;
                }
                text = RichTags.Replace(text ?? "", "");
                if (font.dynamic)
                {
                    // Dynamic fonts need the characters requested at this size and style before
                    // GetCharacterInfo can report them.
                    font.RequestCharactersInTexture(text, size, style);
                }
                foreach (char c in text)
                {
                    if (char.IsWhiteSpace(c) || char.IsControl(c))
                    {
                        continue;
                    }
                    CharacterInfo glyph;
                    if (!font.GetCharacterInfo(c, out glyph, size, style)
                        || glyph.glyphWidth <= 0 || glyph.glyphHeight <= 0)
                    {
                        return false;
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                warn("Font glyph check failed; trying next font: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Returns the factor that makes the replacement's glyph height match the original's. The
        /// target is the height of the original's 'A', or 0.7 × originalSize when the original is
        /// null or lacks 'A'. The target is divided by the height of the first non-ASCII,
        /// non-whitespace character the replacement has, or else by 0.7 × size. E.g. 'A' 14 high
        /// and a replacement glyph 28 high give 0.5.
        /// </summary>
        private static float HeightRatio(Font original, int originalSize, FontStyle style, Font replacement, int size, string text)
        {
            float targetHeight = originalSize * 0.7f;
            if (original != null)
            {
                CharacterInfo reference;
                if (original.dynamic)
                {
                    original.RequestCharactersInTexture("A", originalSize, style);
                }
                if (original.GetCharacterInfo('A', out reference, originalSize, style))
                {
                    // Heights are clamped to at least 1, so no division is by zero.
                    targetHeight = Mathf.Max(1, reference.maxY - reference.minY);
                }
            }
            text = RichTags.Replace(text, "");
            foreach (char c in text)
            {
                if (c <= 127 || char.IsWhiteSpace(c))
                {
                    continue;
                }
                CharacterInfo glyph;
                if (replacement.GetCharacterInfo(c, out glyph, size, style))
                {
                    return targetHeight / Mathf.Max(1, glyph.maxY - glyph.minY);
                }
            }
            return targetHeight / Mathf.Max(1f, size * 0.7f);
        }

        /// <summary>
        /// Destroys created fonts, unloads bundles together with the assets loaded from them, and
        /// unregisters private font files. It then empties every cache, so later loads start fresh.
        /// </summary>
        public void Dispose()
        {
            foreach (var font in ownedFonts)
            {
                if (font != null)
                {
                    UnityEngine.Object.Destroy(font);
                }
            }
            foreach (var bundle in bundles.Values)
            {
                if (bundle != null)
                {
                    bundle.Unload(true);
                }
            }
            foreach (var file in privateFiles)
            {
                RemoveFontResourceEx(file, PrivateFont, IntPtr.Zero);
            }
            fonts.Clear();
            bundles.Clear();
            ownedFonts.Clear();
            privateFiles.Clear();
        }
    }
    /// <summary>
    /// Font source taken from the language settings. Kind selects how Load obtains it ("bundle",
    /// "ttf", "system"). File is the bundle or font path, and Name is the asset path or family
    /// name. Scale multiplies the chosen scale in TryChoose.
    /// </summary>
    internal sealed class FontRule
    {
        internal string Kind;
        internal string File;
        internal string Name;
        internal float Scale;
    }
}
