/*
 * Loads per-language translation tables, font rules and path filters from a plugin folder, and
 * applies them to the game's TextMesh menu text through Harmony patches. LanguagePack reads the
 * tab-separated files under Languages/<id> into exact and numeric lookups. Patches on menu
 * initialisation, GUIText.SetText and SetFontScale attach a LocalizedMenuLabel to each TextMesh
 * and send text through its Translate, which asks Plugin.Fonts for a font and swaps material and
 * atlas, or restores the original font. MenuTextMeshes binds other TextMeshes by hierarchy path,
 * and a wrap patch breaks Chinese text by glyph widths in selected menus.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using BepInEx;
using HarmonyLib;
using UnityEngine;

namespace CrawlLocalization
{
	internal sealed class LanguagePack
	{
		internal string Id;
		/// <summary>
		/// True for "zh" and any id beginning "zh-" or "zh_", ignoring case; NormalizeId turns
		/// zh-CN into zh-Hans, which qualifies.
		/// </summary>
		internal bool UsesChineseTextRules { get { return Id != null && (string.Equals(Id, "zh", StringComparison.OrdinalIgnoreCase) || Id.StartsWith("zh-", StringComparison.OrdinalIgnoreCase) || Id.StartsWith("zh_", StringComparison.OrdinalIgnoreCase)); } }
		/// <summary>
		/// Counts exact entries plus numeric rules; fonts and TextMesh paths are not included.
		/// </summary>
		internal int Count { get { return exact.Count + numeric.Count; } }

		internal static string NormalizeId(string id)
		{
			// Null becomes empty, which fails the pattern below and yields "en". For example
			// "ZH-cn" gives "zh-Hans", while "../x" gives "en", so the id is joined into a
			// directory path only when it holds letters, digits, '_' and '-'.
			id = (id ?? "").Trim();
			if (string.Equals(id, "zh-CN", StringComparison.OrdinalIgnoreCase) || string.Equals(id, "zh-Hans", StringComparison.OrdinalIgnoreCase)) return "zh-Hans";
			if (string.Equals(id, "zh-TW", StringComparison.OrdinalIgnoreCase) || string.Equals(id, "zh-Hant", StringComparison.OrdinalIgnoreCase)) return "zh-Hant";
			if (string.Equals(id, "en", StringComparison.OrdinalIgnoreCase)) return "en";
			return Regex.IsMatch(id, "\\A[A-Za-z0-9][A-Za-z0-9_-]*\\z") ? id : "en";
		}

		internal static string ResolveFile(string root, string relative)
		{
			if (string.IsNullOrEmpty(relative) || Path.IsPathRooted(relative)) throw new FormatException("Expected a relative file path.");
			// The trailing separator is stripped from the root and added back, so the prefix test
			// below requires the file to lie strictly under the root; the root path itself fails.
			string rootPath = Path.GetFullPath(root).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar), file = Path.GetFullPath(Path.Combine(rootPath + Path.DirectorySeparatorChar, relative));
			if (!file.StartsWith(rootPath + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase)) throw new FormatException("File must stay inside the plugin folder.");
			return file;
		}

		internal static LanguagePack Load(string root, string id, Action<string> warn)
		{
			// "en" returns an empty pack without reading any file.
			LanguagePack pack = new LanguagePack{ Id = NormalizeId(id) };
			if (pack.Id == "en") return pack;
			string dir = Path.Combine(Path.Combine(root, "Languages"), pack.Id);
			// Every file feeds one pack, so a source repeated across files counts as a duplicate.
			// Only translations.tsv is read when absent, which makes ReadLines warn; the other
			// files are skipped silently if missing.
			foreach (string file in new string[]{ "translations.tsv", "vault-translations.tsv", "deity-translations.tsv", "chapter-translations.tsv", "shop-translations.tsv", "gameplay-translations.tsv", "progression-translations.tsv", "shop-il-translations.tsv", "crawlonline-translations.tsv", "tutorial-translations.tsv" })
			{
				string path = Path.Combine(dir, file);
				if (file != "translations.tsv" && !File.Exists(path)) continue;
				ReadLines(path, warn, line => {
					string[] cells = line.Split('\t');
					// An empty translation is accepted only for "@shop.il:" sources. Any exception
					// in this lambda is turned into a warning by ReadLines and only this row is
					// dropped.
					if ((cells.Length != 2 && cells.Length != 3) || cells[0].Length == 0 || (cells[1].Length == 0 && !cells[0].StartsWith("@shop.il:", StringComparison.Ordinal))) throw new FormatException("Expected source<TAB>translation[<TAB>comment].");
					if (cells[1] == "@TODO") return;
					// Unescaping runs before line-ending normalisation, so an escaped "\r\n" in
					// the file ends up as a single "\n".
					string source = NormalizeText(Unescape(cells[0])), translated = Unescape(cells[1]);
					NumericTranslation numericRule = NumericTranslation.Create(source, translated);
					// Keyed sources under @shop., @progression. and @online: are always stored as
					// exact entries, even where a numeric rule could be built.
					if (source.StartsWith("@shop.", StringComparison.Ordinal) || source.StartsWith("@progression.", StringComparison.Ordinal) || source.StartsWith("@online:", StringComparison.Ordinal)) numericRule = null;
					if (numericRule != null)
					{
						// Linear, case-insensitive scan, matching the comparer of the exact
						// dictionary.
						foreach (NumericTranslation existing in pack.numeric) if (string.Equals(existing.Source, source, StringComparison.OrdinalIgnoreCase)) throw new FormatException("Duplicate source: " + source);
						pack.numeric.Add(numericRule);
					}
					else if (pack.exact.ContainsKey(source)) throw new FormatException("Duplicate source: " + source);
					else pack.exact.Add(source, translated);
				});
			}
			// Five columns with a scale in (0, 10], parsed with the invariant culture. Font files
			// are resolved against the plugin root, not the language folder; "system" fonts keep
			// an empty file.
			ReadLines(Path.Combine(dir, "fonts.tsv"), warn, line => {
				string[] cells = line.Split('\t');
				float ratio;
				if (cells.Length != 5 || cells[0].Length == 0 || cells[3].Length == 0 || !float.TryParse(cells[4], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out ratio) || float.IsNaN(ratio) || float.IsInfinity(ratio) || ratio <= 0f || ratio > 10f) throw new FormatException("Expected original<TAB>kind<TAB>file<TAB>family/asset<TAB>scale (0..10).");
				if (cells[1] != "ttf" && cells[1] != "bundle" && cells[1] != "system") throw new FormatException("Font kind must be ttf, bundle or system.");
				string file = cells[1] == "system" ? "" : ResolveFile(root, cells[2]);
				if (pack.Fonts.ContainsKey(cells[0])) throw new FormatException("Duplicate font mapping: " + cells[0]);
				pack.Fonts.Add(cells[0], new FontRule{ Kind = cells[1], File = file, Name = cells[3], Scale = ratio });
			});
			// Only FallbackFonts and Name are accepted; Name is read and ignored. The key is
			// trimmed but the semicolon-separated fallback entries are not, and empty entries are
			// dropped.
			ReadLines(Path.Combine(dir, "language.ini"), warn, line => {
				int split = line.IndexOf('=');
				if (split <= 0) throw new FormatException("Expected key=value.");
				string key = line.Substring(0, split).Trim();
				if (key == "FallbackFonts") pack.FallbackFonts = line.Substring(split + 1).Split(new[]{';'}, StringSplitOptions.RemoveEmptyEntries);
				else if (key != "Name") throw new FormatException("Unknown setting: " + key);
			});
			string textMeshFile = Path.Combine(dir, "textmesh-paths.txt");
			// Each line is trimmed before insertion; repeated paths collapse in the set.
			if (File.Exists(textMeshFile)) ReadLines(textMeshFile, warn, line => pack.TextMeshPaths.Add(line.Trim()));
			return pack;
		}

		internal static string[] ReadTextLines(string path)
		{
			// The decoder throws on invalid UTF-8, and ReadLines then drops the whole file with
			// one warning. The sharing flags let the file be read while another process has it
			// open for writing or deletion.
			using (FileStream input = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete)) using (StreamReader reader = new StreamReader(input, new UTF8Encoding(false, true))) { List<string> lines = new List<string>(); string line; while ((line = reader.ReadLine()) != null) lines.Add(line); return lines.ToArray(); }
		}

		private static void ReadLines(string path, Action<string> warn, Action<string> read)
		{
			try
			{
				string[] lines = ReadTextLines(path);
				// Only lines whose first character is '#' count as comments; "  # x" is handed to
				// the parser.
				for (int i = 0; i < lines.Length; i++) if (lines[i].Trim().Length != 0 && !lines[i].StartsWith("#", StringComparison.Ordinal))
				{
					// Parse errors are reported with a 1-based line number and reading continues
					// with the next line.
					try { read(lines[i]); } catch (Exception ex) { warn(path + ":" + (i + 1) + ": " + ex.Message); }
				}
			}
			catch (Exception ex) { warn("Cannot read " + path + ": " + ex.Message + "; keeping original text/font where needed."); }
		}

		internal string[] FallbackFonts = new string[0];
		/// <summary>
		/// Keyed by original font name, case-sensitive.
		/// </summary>
		internal readonly Dictionary<string, FontRule> Fonts = new Dictionary<string, FontRule>(StringComparer.Ordinal);
		/// <summary>
		/// Case-insensitive, so sources differing only in case share one entry.
		/// </summary>
		private readonly Dictionary<string, string> exact = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		/// <summary>
		/// Tried in load order by TryTranslate; the first matching rule wins.
		/// </summary>
		private readonly List<NumericTranslation> numeric = new List<NumericTranslation>();
		internal readonly HashSet<string> TextMeshPaths = new HashSet<string>(StringComparer.Ordinal);
		internal bool TryTranslate(string source, out string translated)
		{
			translated = null;
			if (source == null) return false;
			// Normalising makes game text with "\r\n" match table entries stored with "\n"; exact
			// entries are tried before numeric rules.
			source = NormalizeText(source);
			if (exact.TryGetValue(source, out translated)) return true;
			foreach (NumericTranslation rule in numeric) if (rule.TryTranslate(source, out translated)) return true;
			return false;
		}
		internal static string NormalizeText(string text) { return text.Replace("\r\n", "\n").Replace('\r', '\n'); }
		private static string Unescape(string value)
		{
			StringBuilder result = new StringBuilder();
			for (int index = 0; index < value.Length; index++)
			{
				if (value[index] != '\\') { result.Append(value[index]); continue; }
				// Only \n, \r, \t and \\ are understood; a trailing or unknown escape rejects the
				// row. For example "a\tb" as written in the file becomes a, tab, b.
				if (++index == value.Length) throw new FormatException("Trailing backslash; escape literal backslashes.");
				switch (value[index]) { case 'n': result.Append('\n'); break; case 'r': result.Append('\r'); break; case 't': result.Append('\t'); break; case '\\': result.Append('\\'); break; default: throw new FormatException("Unsupported escape sequence."); }
			}
			return result.ToString();
		}
	}

	/// <summary>
	/// The prefix binds a label and records the menu item's data text as source before the game
	/// initialises it; the postfix then binds the item's child TextMeshes.
	/// </summary>
	[HarmonyPatch(typeof(MenuTextMenuItem), "Initialise")]
	internal static class MenuInitialisePatch
	{
		private static void Prefix(MenuTextMenuItem __instance, MenuTextMenuItemData data)
		{
			if (Plugin.Instance == null || data == null) return;
			LocalizedMenuLabel label = LocalizedMenuLabel.GetOrCreate(__instance.gameObject);
			if (label == null) return;
			// Character and name selection items are marked Skip, so their text is never looked
			// up, though a font may still be chosen for it.
			label.Skip = data.m_message == "MsgCharSelect" || data.m_message == "MsgNameSelect";
			label.ResetSource(data.m_text);
		}
		private static void Postfix(MenuTextMenuItem __instance) { MenuTextMeshes.Scan(__instance.gameObject); }
	}

	[HarmonyPatch(typeof(MenuItemTextButton), "Initialise")]
	internal static class TextButtonInitialisePatch
	{
		/// <summary>
		/// Re-applies the current translation after the button initialises, if a label is attached.
		/// </summary>
		private static void Postfix(MenuItemTextButton __instance)
		{
			LocalizedMenuLabel label = __instance.GetComponent<LocalizedMenuLabel>();
			if (label != null) label.Refresh();
		}
	}

	[HarmonyPatch(typeof(GUIText), "SetText")]
	internal static class MenuDisplayPatch
	{
		/// <summary>
		/// Rewrites the text argument before the game stores it. Menu item objects get a label on
		/// demand; other objects go through Bind with refresh false, since Refresh itself calls
		/// SetText.
		/// </summary>
		private static void Prefix(GUIText __instance, ref string text)
		{
			if (Plugin.Instance == null) return;
			LocalizedMenuLabel label = __instance.GetComponent<LocalizedMenuLabel>();
			if (label == null && __instance.GetComponent<MenuTextMenuItem>() != null) label = LocalizedMenuLabel.GetOrCreate(__instance.gameObject);
			if (label == null) label = MenuTextMeshes.Bind(__instance.gameObject, false);
			if (label != null) text = label.Translate(text);
		}
		/// <summary>
		/// Records what the mesh now shows, so RefreshChangedText can tell later outside edits from
		/// this output.
		/// </summary>
		private static void Postfix(GUIText __instance)
		{
			LocalizedMenuLabel label = __instance.GetComponent<LocalizedMenuLabel>();
			if (label != null) label.CaptureRendered();
		}
	}

	[HarmonyPatch(typeof(MenuFlashEffect), "StartFlash")]
	internal static class MenuFlashPatch
	{
		/// <summary>
		/// Re-applies the translation when a flash starts, in case the item text changed.
		/// </summary>
		private static void Prefix(MenuFlashEffect __instance)
		{
			LocalizedMenuLabel label = __instance.GetComponent<LocalizedMenuLabel>();
			if (label != null) label.Refresh();
		}
	}

	[HarmonyPatch(typeof(GUIText), "SetFontScale")]
	internal static class MenuFontScalePatch
	{
		/// <summary>
		/// Keeps the game's requested scale as BaseScale and multiplies in the font rule's factor;
		/// a request of 0.5 with ScaleFactor 1.2 becomes 0.6.
		/// </summary>
		private static void Prefix(GUIText __instance, ref float scale)
		{
			LocalizedMenuLabel label = __instance.GetComponent<LocalizedMenuLabel>();
			if (label == null) return;
			label.BaseScale = scale;
			scale *= label.ScaleFactor;
		}
	}

	/// <summary>
	/// Per-TextMesh state: the untranslated source, the original font, size, style and material for
	/// restoring, and a private material when another font atlas is shown.
	/// </summary>
	public sealed class LocalizedMenuLabel : MonoBehaviour
	{
		/// <summary>
		/// Maps raw text to a provider that builds translated text from the pack; BindExternal
		/// consults it whenever new text arrives.
		/// </summary>
		internal static Func<string, Func<LanguagePack, string>> ExternalProvider;
		private Func<LanguagePack, string> boundExternalProvider;
		internal bool Skip;
		internal bool Standalone, FontOnly;
		internal Func<LanguagePack, string> TextProvider;
		internal float BaseScale;
		private TextMesh mesh;
		private Renderer textRenderer;
		private Font originalFont;
		private Material originalMaterial, localMaterial;
		private int originalSize;
		private FontStyle originalStyle;
		/// <summary>
		/// source is the untranslated text, display the text last returned by Translate, and
		/// rendered what the mesh held after the last apply.
		/// </summary>
		private string source, display, rendered, directLookup, directFallback;
		private bool usesDirectLookup, mirrored;
		internal float ScaleFactor = 1f;
		internal static LocalizedMenuLabel GetOrCreate(GameObject obj, bool fontOnly = false)
		{
			LocalizedMenuLabel label = obj.GetComponent<LocalizedMenuLabel>();
			// An existing font-only label is promoted to full translation when asked without
			// fontOnly, which also clears Skip. Objects without a TextMesh get null.
			if (label != null) { if (label.FontOnly && !fontOnly) { label.FontOnly = false; label.Skip = false; } return label; }
			TextMesh text = obj.GetComponent<TextMesh>();
			if (text == null) return null;
			label = obj.AddComponent<LocalizedMenuLabel>();
			label.mesh = text;
			label.FontOnly = fontOnly;
			label.textRenderer = text.GetComponent<Renderer>();
			label.originalFont = text.font;
			label.originalMaterial = label.textRenderer == null ? null : label.textRenderer.sharedMaterial;
			label.originalSize = text.fontSize;
			label.originalStyle = text.fontStyle;
			label.BaseScale = text.characterSize;
			// Both registrations are undone in OnDestroy; Plugin.Instance must already exist here.
			Font.textureRebuilt += label.OnTextureRebuilt;
			Plugin.Instance.Labels.Add(label);
			return label;
		}
		private void BindExternal(string text)
		{
			if (FontOnly || Skip || ExternalProvider == null) return;
			Func<LanguagePack, string> provider = ExternalProvider(text);
			// A returned provider replaces TextProvider. Otherwise the old external provider is
			// dropped only for genuinely new text, not this label's own source or display coming
			// back, and TextProvider is cleared only if it still points at that provider.
			if (provider != null) { TextProvider = provider; boundExternalProvider = provider; }
			else if (boundExternalProvider != null && text != source && text != display) { if (TextProvider == boundExternalProvider) TextProvider = null; boundExternalProvider = null; }
		}
		/// <summary>
		/// Clearing display makes the next Translate treat its input as the new source.
		/// </summary>
		internal void ResetSource(string text) { BindExternal(text); source = text; display = null; }
		internal void RefreshDirect(string lookup, string fallback)
		{
			FontOnly = false;
			string expected = mesh.text;
			// Fast path: same keys, and the mesh shows the source again, so the cached rendered
			// text is put back without choosing a font.
			if (usesDirectLookup && source == expected && directLookup == lookup && directFallback == fallback && rendered != null) { mesh.text = rendered; return; }
			directLookup = lookup;
			directFallback = fallback;
			// TranslateDirect is installed once; later calls only change the keys it reads.
			if (!usesDirectLookup) { TextProvider = TranslateDirect; usesDirectLookup = true; }
			ResetSource(expected);
			Refresh();
		}
		private string TranslateDirect(LanguagePack pack)
		{
			string translated;
			if (pack.TryTranslate(directLookup, out translated)) return translated;
			// Tries the lookup key, then the fallback key; null lets Translate fall back to
			// looking up the source itself.
			return directFallback != null && pack.TryTranslate(directFallback, out translated) ? translated : null;
		}
		internal string Translate(string text)
		{
			BindExternal(text);
			// Text equal to the last display is this label's own output, so it does not overwrite
			// source.
			if (display == null || text != display) source = text;
			try
			{
				string translated = null;
				FontChoice choice;
				Plugin plugin = Plugin.Instance;
				// A TextMesh size of 0 falls back to the font's size, and to 16 when that is 0
				// too.
				int size = originalSize > 0 ? originalSize : (originalFont != null && originalFont.fontSize > 0 ? originalFont.fontSize : 16);
				bool hasTranslation = false;
				// Skip and FontOnly labels never translate. A provider result wins; otherwise the
				// pack is searched for the source.
				if (!Skip && !FontOnly) { translated = TextProvider == null ? null : TextProvider(plugin.Language); hasTranslation = translated != null || plugin.Language.TryTranslate(source, out translated); }
				// A translation is used only if a font can render it; otherwise the untranslated
				// path below runs.
				if (hasTranslation && plugin.Fonts.TryChoose(plugin.Language, originalFont, size, originalStyle, translated, out choice)) { Apply(choice); display = translated; return display; }
				// Untranslated text may still get a replacement font; mirrored labels use the
				// mirror choice instead.
				if (mirrored ? plugin.Fonts.TryChooseMirror(plugin.Language, originalFont, size, originalStyle, source, out choice) : plugin.Fonts.TryChooseUntranslated(plugin.Language, originalFont, size, originalStyle, source, out choice)) { Apply(choice); display = source; return source; }
			}
			catch (Exception ex) { Plugin.Instance.Warn("Menu localization failed for " + source + ": " + ex.Message); }
			// Reached when no font fits or an exception occurred: the original font and material
			// return and the source is shown.
			Restore(false);
			display = source;
			return source;
		}
		/// <summary>
		/// Re-captures the mesh's current font, size, style, scale and material as the originals,
		/// copies shader and properties into any private material, then switches to font-only,
		/// non-standalone handling.
		/// </summary>
		internal void CaptureMirrorSource()
		{
			mirrored = true;
			originalFont = mesh.font;
			originalSize = mesh.fontSize;
			originalStyle = mesh.fontStyle;
			BaseScale = mesh.characterSize;
			originalMaterial = textRenderer == null ? null : textRenderer.sharedMaterial;
			if (localMaterial != null && originalMaterial != null) { localMaterial.shader = originalMaterial.shader; localMaterial.CopyPropertiesFromMaterial(originalMaterial); }
			FontOnly = true;
			Standalone = false;
			ResetSource(mesh.text);
			Refresh();
			EnsureMirrorAtlas();
		}
		private void EnsureMirrorAtlas()
		{
			if (!mirrored || mesh == null || mesh.font == null || mesh.font.material == null || textRenderer == null) return;
			// Re-applies the current font when the renderer lacks a material or shows a texture
			// other than the font atlas.
			if (textRenderer.sharedMaterial == null || textRenderer.sharedMaterial.mainTexture != mesh.font.material.mainTexture)
				Apply(new FontChoice{ Font = mesh.font, Size = mesh.fontSize, Style = mesh.fontStyle, Scale = ScaleFactor });
		}
		private void Apply(FontChoice choice)
		{
			ScaleFactor = choice.Scale;
			mesh.font = choice.Font;
			mesh.fontSize = choice.Size;
			mesh.fontStyle = choice.Style;
			// For example BaseScale 0.1 with factor 1.25 gives a character size of 0.125.
			mesh.characterSize = BaseScale * ScaleFactor;
			if (textRenderer == null) return;
			// The original font keeps the shared original material; a mirrored label does so only
			// while that material still shows the font's atlas.
			if (choice.Font == originalFont && (!mirrored || (originalMaterial != null && originalMaterial.mainTexture == choice.Font.material.mainTexture))) { textRenderer.sharedMaterial = originalMaterial; return; }
			// Created once from the original material, or the font's material if none, reused for
			// later choices and destroyed in OnDestroy.
			if (localMaterial == null) localMaterial = new Material(originalMaterial != null ? originalMaterial : choice.Font.material);
			textRenderer.sharedMaterial = localMaterial;
			UpdateAtlas();
		}
		private void OnTextureRebuilt(Font font)
		{
			// The event fires for every font, so rebuilds of fonts this mesh does not use are
			// ignored.
			if (mesh == null || font != mesh.font) return;
			if (mirrored) EnsureMirrorAtlas();
			if (font != originalFont || mirrored) UpdateAtlas();
		}
		private void UpdateAtlas()
		{
			if (mesh == null || mesh.font == null || mesh.font.material == null || localMaterial == null) return;
			Texture atlas = mesh.font.material.mainTexture;
			// Point filtering is set on the font's shared atlas texture, so it affects every user
			// of that font.
			if (atlas != null) atlas.filterMode = FilterMode.Point;
			localMaterial.mainTexture = atlas;
			// A material other than the original that sits on the renderer gets the new atlas as
			// well as the private one.
			if (textRenderer != null && textRenderer.sharedMaterial != null && textRenderer.sharedMaterial != originalMaterial) textRenderer.sharedMaterial.mainTexture = atlas;
		}
		internal void Refresh()
		{
			if (source == null || mesh == null) return;
			GUIText gui = GetComponent<GUIText>();
			// With a GUIText, text goes through SetText so MenuDisplayPatch translates it and
			// captures the result.
			if (gui != null) gui.SetText(source);
			else mesh.text = Translate(source);
			// For inactive objects the mesh text is written directly from display, or source when
			// display is null.
			if (!gameObject.activeInHierarchy) mesh.text = display ?? source;
			CaptureRendered();
		}
		internal void CaptureRendered() { if (mesh != null) rendered = mesh.text; }
		private void LateUpdate() { RefreshChangedText(); }
		internal void RefreshChangedText()
		{
			// Only standalone labels poll; text differing from rendered means something other than
			// this label changed it.
			if (!Standalone || mesh == null || mesh.text == rendered) return;
			mesh.text = Translate(mesh.text);
			CaptureRendered();
		}
		internal void Restore(bool restoreText)
		{
			if (mesh == null) return;
			mesh.font = originalFont;
			mesh.fontSize = originalSize;
			mesh.fontStyle = originalStyle;
			mesh.characterSize = BaseScale;
			ScaleFactor = 1;
			if (textRenderer != null) textRenderer.sharedMaterial = originalMaterial;
			// With a GUIText the source goes through SetText; the mesh is written directly when
			// there is no GUIText or the object is inactive.
			if (restoreText && source != null) { GUIText gui = GetComponent<GUIText>(); if (gui != null) gui.SetText(source); if (gui == null || !gameObject.activeInHierarchy) mesh.text = source; }
		}
		private void OnDestroy()
		{
			Font.textureRebuilt -= OnTextureRebuilt;
			if (Plugin.Instance != null) Plugin.Instance.Labels.Remove(this);
			if (localMaterial != null) UnityEngine.Object.Destroy(localMaterial);
		}
	}

	internal static class MenuTextMeshes
	{
		internal static LocalizedMenuLabel Bind(GameObject obj, bool refresh)
		{
			Plugin plugin = Plugin.Instance;
			// Menu item objects are bound by MenuInitialisePatch instead.
			if (plugin == null || obj.GetComponent<MenuTextMenuItem>() != null) return null;
			LocalizedMenuLabel existing = obj.GetComponent<LocalizedMenuLabel>();
			List<string> parts = new List<string>();
			// Builds the root-first path, for example "Canvas/Menu/Title".
			for (Transform transform = obj.transform; transform != null; transform = transform.parent) parts.Insert(0, transform.name);
			bool isMenu = MenuTextPolicy.MatchesPath(plugin.Language.TextMeshPaths, String.Join("/", parts.ToArray()));
			// Unlisted objects get a font-only label only when a combined font is available.
			if (!isMenu && !plugin.Fonts.HasCombinedFont) return existing;
			// A full label is kept as is; a font-only label is upgraded only when the path is now
			// listed.
			if (existing != null && (!existing.FontOnly || !isMenu)) return existing;
			TextMesh text = obj.GetComponent<TextMesh>();
			if (text == null) return null;
			LocalizedMenuLabel label = LocalizedMenuLabel.GetOrCreate(obj, !isMenu);
			label.Standalone = true;
			label.ResetSource(text.text);
			if (refresh) label.Refresh();
			return label;
		}
		internal static void Scan(GameObject root)
		{
			// Includes inactive children.
			foreach (TextMesh text in root.GetComponentsInChildren<TextMesh>(true)) Bind(text.gameObject, true);
		}
		internal static void ScanLoadedScenes()
		{
			// Visits root objects of loaded scenes only.
			for (int sceneIndex = 0; sceneIndex < UnityEngine.SceneManagement.SceneManager.sceneCount; sceneIndex++) { UnityEngine.SceneManagement.Scene scene = UnityEngine.SceneManagement.SceneManager.GetSceneAt(sceneIndex); if (scene.isLoaded) foreach (GameObject obj in scene.GetRootGameObjects()) Scan(obj); }
		}
	}

	[HarmonyPatch(typeof(MenuStateMachine), "SetState", new Type[]{ typeof(int) })]
	internal static class MenuStateTextPatch { private static void Postfix(MenuStateMachine __instance) { MenuTextMeshes.Scan(__instance.gameObject); } }

	[HarmonyPatch(typeof(GUIText), "OnEnable")]
	internal static class MenuStaticTextEnablePatch { private static void Postfix(GUIText __instance) { MenuTextMeshes.Bind(__instance.gameObject, true); } }

	[HarmonyPatch(typeof(MenuOptions), "SetItemTextReplayTutorial")]
	internal static class ReplayTutorialDisplayPatch
	{
		/// <summary>
		/// Replaces the game's method unless the options menu is missing, writing one of three
		/// English strings into item 4 so the translation tables can match them.
		/// </summary>
		private static bool Prefix(MenuTextMenu ___m_menuOptions)
		{
			if (___m_menuOptions == null) return true;
			bool requested = Singleton<SystemUnlocks>.Get.GetStartTutorialHACK();
			___m_menuOptions.SetItemString(4, MenuTextPolicy.ReplayTutorialText(requested, SystemTutorial.GetShouldStartTutorial()));
			return false;
		}
	}

	internal static class MenuTextPolicy
	{
		internal static string ReplayTutorialText(bool requested, bool allowed) { return requested ? (allowed ? "Replay Tutorial: ON" : "Replay Tutorial: ON (unavailable)") : "Replay Tutorial: OFF"; }
		internal static bool MatchesPath(IEnumerable<string> paths, string hierarchy)
		{
			hierarchy = hierarchy.Replace("(Clone)", "");
			hierarchy = Regex.Replace(hierarchy, "(?<=MenuJoinPlayer)[1-4](?=/)", "*");
			// An entry matches the whole path or a suffix after a '/', so "Name" matches any path
			// ending in "/Name".
			foreach (string path in paths) if (hierarchy == path || hierarchy.EndsWith("/" + path, StringComparison.Ordinal)) return true;
			return false;
		}
	}

	[HarmonyPatch(typeof(TextWrapper), "WrapText")]
	internal static class MenuChineseWrapPatch
	{
		private static bool Prefix(string input, float width, TextMesh ___textMesh, ref string __result)
		{
			// Falls back to the game's wrapper unless Chinese rules are active and the input
			// contains Chinese text.
			if (Plugin.Instance == null || !Plugin.Instance.Language.UsesChineseTextRules || ___textMesh == null || !ChineseTextWrapper.ContainsChinese(input)) return true;
			LocalizedMenuLabel owner = ___textMesh.GetComponent<LocalizedMenuLabel>();
			// Applies only to fully translated labels inside library, deity select, store or
			// prompt hierarchies.
			if (owner == null || owner.FontOnly || owner.Skip || (___textMesh.GetComponentInParent<MenuLibrary>() == null && ___textMesh.GetComponentInParent<MenuDeitySelectPlayer>() == null && ___textMesh.GetComponentInParent<GUIStore>() == null && ___textMesh.GetComponentInParent<MenuPrompt>() == null)) return true;
			TextMesh mesh = ___textMesh; Font font = mesh.font; if (font == null) return true;
			int size = mesh.fontSize > 0 ? mesh.fontSize : font.fontSize;
			// Dynamic fonts need the glyphs requested before GetCharacterInfo can return their
			// advances.
			if (font.dynamic) font.RequestCharactersInTexture(input, size, mesh.fontStyle);
			// Size 32, characterSize 0.5 and lossy x scale 2 give a scale of 0.1, so a glyph
			// without info is counted as 3.2 wide.
			float scale = mesh.characterSize * 0.1f * Mathf.Abs(mesh.transform.lossyScale.x);
			__result = ChineseTextWrapper.Wrap(input, width, ch => { CharacterInfo character; return font.GetCharacterInfo(ch, out character, size, mesh.fontStyle) ? character.advance * scale : size * scale; }, null);
			return false;
		}
	}
}
