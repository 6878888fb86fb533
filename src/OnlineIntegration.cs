/*
 * Localizes the user interface of a separately loaded online add-on by rewriting the IL of its
 * menu and overlay methods with Harmony. The transpiler redirects StringBuilder, string.Concat,
 * object.ToString, TextMesh.text and GUI/GUILayout calls to static wrappers. It also inserts a
 * call after each instruction that loads a string of interest, so that string is tagged.
 * OnlineText records, per string instance, an OnlineRecipe tree saying which pieces are fixed
 * phrases and which are data. At draw time OnlineOverlay and SetText look the recipe up and render
 * it for the current language pack, picking a fallback font. OnlineMirrorFonts wraps ApplyRenderer
 * to restore and recapture labels on mirrored text meshes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Reflection.Emit;
using System.Text;
using System.Text.RegularExpressions;
using HarmonyLib;
using UnityEngine;

namespace CrawlLocalization
{
    /// <summary>
    /// Turns a template with single-digit placeholders into an anchored regex, so a runtime string
    /// carrying numbers can be mapped to a translated template. For example, source "Wave {0} of
    /// {1}" with target "Vague {0} sur {1}" turns "Wave 3 of 10" into "Vague 3 sur 10".
    /// </summary>
    internal sealed class NumericTranslation
    {
        /// <summary>
        /// Matches only one digit between braces, so "{10}" is not a token and is treated as
        /// literal text.
        /// </summary>
        private static readonly Regex Tokens = new Regex(@"\{([0-9])\}");
        internal readonly string Source;
        private readonly string target;
        private readonly Regex pattern;
        private NumericTranslation(string source, string target, string pattern)
        {
            Source = source;
            this.target = target;
            // Case-insensitive matching means "WAVE 3 OF 10" also matches; the output still uses
            // the target text exactly as written.
            this.pattern = new Regex(pattern, RegexOptions.IgnoreCase |
                RegexOptions.CultureInvariant);
        }

        /// <summary>
        /// Returns null when the source has no placeholders. Throws FormatException when the
        /// target's set of placeholder digits differs from the source's.
        /// </summary>
        internal static NumericTranslation Create(string source, string target)
        {
            var matches = Tokens.Matches(source);
            if (matches.Count == 0) return null;
            var names = new HashSet<string>();
            var rule = new StringBuilder("\\A");
            int position = 0;
            foreach (Match match in matches)
            {
                // The literal stretch before each token is escaped, so regex metacharacters in the
                // source text match literally.
                rule.Append(Regex.Escape(source.Substring(position, match.Index - position)));
                string number = match.Groups[1].Value;
                // The first occurrence of a digit becomes the named group n<digit>, matching one
                // or more ASCII digits. Later occurrences become backreferences, so "{0}x{0}"
                // matches "5x5" but not "5x6".
                if (names.Add(number))
                    rule.Append("(?<n").Append(number).Append(">[0-9]+)");
                else
                    rule.Append(@"\k<n").Append(number).Append(">");
                position = match.Index + match.Length;
            }
            // The \A and \z anchors force the whole input to match, not just a substring.
            rule.Append(Regex.Escape(source.Substring(position))).Append(@"\z");
            var targets = new HashSet<string>();
            foreach (Match match in Tokens.Matches(target))
                targets.Add(match.Groups[1].Value);
            // A set comparison ignores order and repeat counts, so the target may reorder or
            // repeat placeholders as long as it uses exactly the same digits.
            if (!names.SetEquals(targets)) throw new FormatException(
                "Numeric translation must preserve all source placeholders without adding new ones.");
            return new NumericTranslation(source, target, rule.ToString());
        }

        internal bool TryTranslate(string source, out string translated)
        {
            Match match = pattern.Match(source);
            translated = null;
            if (match.Success)
                translated = Tokens.Replace(target, token => match.Groups["n" + token.Groups[1].Value].Value);
            return match.Success;
        }
    }

    internal static class OnlineIntegration
    {
        /// <summary>
        /// OnlineMenu methods whose IL is rewritten by Transpiler; each one is looked up and
        /// patched on its own.
        /// </summary>
        internal static readonly string[] MenuMethods =
        {
            "ItemText", "ShowPlayOnline", "ShowHostType", "ShowServerList",
            "ShowServerListResults", "JoinEntry", "ShowLobby", "ConfirmCloseLobby",
            "ShowError", "LobbyText", "UpdatePanel"
        };
        internal static readonly string[] OverlayMethods =
        {
            "Draw", "StatusLine", "DrawWindow", "DrawIdle", "DrawHost", "DrawClient"
        };

        /// <summary>
        /// Does nothing when the menu type is absent; the overlay type is optional. A failure to
        /// find or patch one method only produces a warning and leaves the others patched.
        /// </summary>
        internal static void Install(Harmony harmony, Action<string> warn)
        {
            var menu = AccessTools.TypeByName("CrawlOnline.UI.OnlineMenu");
            if (menu == null) return;
            // The label provider is registered before any patching, so labels can consult recipes
            // as soon as patched code runs.
            LocalizedMenuLabel.ExternalProvider = Provider;
            var overlay = AccessTools.TypeByName("CrawlOnline.UI.Overlay");
            foreach (Type owner in new[] { menu, overlay })
            {
                if (owner == null) continue;
                foreach (string name in owner == menu ? MenuMethods : OverlayMethods)
                {
                    var method = AccessTools.Method(owner, name);
                    if (method == null)
                    {
                        warn("CrawlOnline UI method unavailable: " + owner.Name + "." + name);
                        continue;
                    }
                    try
                    {
                        harmony.Patch(method, transpiler: new HarmonyMethod(
                            typeof(OnlineIntegration), "Transpiler"));
                    }
                    catch (Exception ex)
                    {
                        warn("CrawlOnline localization unavailable for " + name + ": " + ex.Message);
                    }
                }
            }
            // ShowError gets this prefix as well as its transpiler. The prefix rewrites the
            // message argument through OnlineText.Message before the method body sees it.
            var error = AccessTools.Method(menu, "ShowError");
            if (error != null)
            {
                try { harmony.Patch(error, prefix: new HarmonyMethod(
                    typeof(OnlineIntegration), "ErrorPrefix")); }
                catch (Exception ex) { warn("CrawlOnline error-message localization unavailable: " + ex.Message); }
            }
        }

        /// <summary>
        /// Returns null for strings without a recipe. For tracked strings it returns a renderer
        /// that yields null for English, which keeps the original text, and otherwise renders the
        /// recipe with the given pack.
        /// </summary>
        internal static Func<LanguagePack, string> Provider(string source)
        {
            OnlineRecipe recipe = OnlineText.Find(source);
            if (recipe == null) return null;
            return pack => pack.Id == "en" ? null : recipe.Render(pack);
        }

        private static void ErrorPrefix(ref string message)
        {
            message = OnlineText.Message(message);
        }

        /// <summary>
        /// Maps a called method to a static replacement with the same stack effect: an instance
        /// call becomes a static method that takes the receiver first. Null means the call is left
        /// as it is.
        /// </summary>
        private static MethodInfo Wrapper(MethodBase method)
        {
            Type owner = method.DeclaringType;
            string name = null;
            ParameterInfo[] parameters = method.GetParameters();
            if (owner == typeof(StringBuilder))
            {
                // Only the parameterless constructor is redirected. Builders created through other
                // constructors get no trace, so their appends are not recorded.
                if (method is ConstructorInfo && parameters.Length == 0) name = "Create";
                // Only Append(string) and Append(char) are tracked. An append of any other type
                // leaves a gap that later stops Remember from storing a recipe.
                if (method.Name == "Append" && parameters.Length == 1)
                    name = parameters[0].ParameterType == typeof(string) ? "Append"
                        : parameters[0].ParameterType == typeof(char) ? "AppendChar" : null;
                if (method.Name == "ToString" && parameters.Length == 0) name = "Finish";
            }
            if (owner == typeof(object) && method.Name == "ToString" && parameters.Length == 0)
                name = "ObjectString";
            // Redirects Concat with one string[] or object[] argument, two to four string
            // arguments, or three non-string arguments. Other shapes, such as two object
            // arguments, stay unpatched.
            if (owner == typeof(string) && method.Name == "Concat")
            {
                if (parameters.Length == 1)
                    name = parameters[0].ParameterType == typeof(string[]) ? "ConcatStrings"
                        : parameters[0].ParameterType == typeof(object[]) ? "ConcatArray" : null;
                else if (parameters[0].ParameterType == typeof(string))
                    name = parameters.Length == 2 ? "ConcatTwo"
                        : parameters.Length == 3 ? "ConcatThree"
                        : parameters.Length == 4 ? "ConcatFour" : null;
                else if (parameters.Length == 3) name = "ConcatObjects";
            }
            if (name != null) return AccessTools.Method(typeof(OnlineText), name);
            // The text setter becomes SetText(mesh, value), with the receiver passed as the first
            // argument.
            if (owner == typeof(TextMesh) && method.Name == "set_text")
                return AccessTools.Method(typeof(OnlineOverlay), "SetText");
            // Looks up a wrapper by name and exact parameter types on OnlineOverlay, adding a
            // "Gui" prefix for GUI methods. For example, GUILayout.Label(string,
            // GUILayoutOption[]) resolves to OnlineOverlay.Label with the same signature.
            // Overloads without a wrapper get null and stay unchanged.
            if (owner == typeof(GUILayout) || owner == typeof(GUI))
            {
                Type[] parameterTypes = new Type[parameters.Length];
                for (int index = 0; index < parameters.Length; index++)
                    parameterTypes[index] = parameters[index].ParameterType;
                return typeof(OnlineOverlay).GetMethod(
                    (owner == typeof(GUI) ? "Gui" : "") + method.Name,
                    BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, parameterTypes, null);
            }
            return null;
        }

        /// <summary>
        /// After any instruction that leaves a string of interest on the stack, a call to an
        /// OnlineText method is inserted. That method takes a string and returns one, so the stack
        /// depth is unchanged.
        /// </summary>
        internal static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
        {
            foreach (CodeInstruction instruction in instructions)
            {
                CodeInstruction copy = new CodeInstruction(instruction);
                MethodBase source = copy.operand as MethodBase;
                if (source != null && (copy.opcode == OpCodes.Call || copy.opcode == OpCodes.Callvirt
                    || copy.opcode == OpCodes.Newobj))
                {
                    MethodInfo wrapper = Wrapper(source);
                    if (wrapper != null)
                    {
                        // A redirected callvirt or newobj must become a plain call, because every
                        // wrapper is static and Create returns the new builder itself.
                        copy.opcode = OpCodes.Call;
                        copy.operand = wrapper;
                    }
                }
                yield return copy;
                // Tagging decisions are based on the original instruction and its original
                // operand, not on the redirected copy.
                string capture = null;
                // Every string constant in a patched method is tagged as a translatable literal.
                if (instruction.opcode == OpCodes.Ldstr) capture = "Literal";
                FieldInfo field = instruction.operand as FieldInfo;
                if (field != null && field.FieldType == typeof(string))
                {
                    if (instruction.opcode == OpCodes.Ldfld || instruction.opcode == OpCodes.Ldsfld)
                    {
                        string owner = field.DeclaringType.FullName;
                        // Error and status fields are passed to Message, which splits known
                        // prefixes from variable details.
                        if ((owner == "CrawlOnline.Online" && (field.Name == "LastError" || field.Name == "Status"))
                            || (owner == "CrawlOnline.Net.LobbyBrowser" && field.Name == "Error"))
                            capture = "Message";
                        if (owner == "CrawlOnline.Net.LobbyEntry" && field.Name == "State") capture = "Literal";
                    }
                }
                // The value returned by this call is tagged as a single literal.
                if (source != null && source.DeclaringType.FullName == "CrawlOnline.Net.SteamLobby"
                    && source.Name == "TypeName") capture = "Literal";
                if (source != null && source.DeclaringType.FullName == "CrawlOnline.Net.LobbyBrowser"
                    && source.Name == "get_Error") capture = "Message";
                // Strings taken from a List<string> enumerator are parsed as roster lines by
                // Roster.
                if (source != null && source.DeclaringType == typeof(List<string>.Enumerator)
                    && source.Name == "get_Current") capture = "Roster";
                if (capture != null)
                    yield return new CodeInstruction(OpCodes.Call, AccessTools.Method(typeof(OnlineText), capture));
            }
        }

    }

    internal static class OnlineMirrorFonts
    {
        /// <summary>
        /// Set once by Install. The patch is applied only when both fields were found, so Mesh can
        /// use them without null checks.
        /// </summary>
        private static FieldInfo puppetField, meshField;
        internal static void Install(Harmony harmony, Action<string> warn)
        {
            Type mirror = AccessTools.TypeByName("CrawlOnline.Client.SceneMirror");
            if (mirror == null) return;
            Type entity = mirror.GetNestedType("Entity", BindingFlags.Public | BindingFlags.NonPublic);
            Type puppet = mirror.GetNestedType("RendererPuppet", BindingFlags.Public | BindingFlags.NonPublic);
            MethodInfo apply = AccessTools.Method(mirror, "ApplyRenderer");
            puppetField = entity == null ? null : AccessTools.Field(entity, "Puppet");
            meshField = puppet == null ? null : AccessTools.Field(puppet, "TM");
            if (apply == null || puppetField == null || meshField == null)
            {
                warn("CrawlOnline mirror font fallback unavailable: unsupported renderer structure.");
                return;
            }
            try { harmony.Patch(apply, prefix: new HarmonyMethod(typeof(OnlineMirrorFonts), "Before"),
                postfix: new HarmonyMethod(typeof(OnlineMirrorFonts), "After")); }
            catch (Exception ex) { warn("CrawlOnline mirror font fallback unavailable: " + ex.Message); }
        }
        /// <summary>
        /// Returns null when the plugin instance is missing or the puppet is not a RendererPuppet,
        /// in which case the hooks do nothing.
        /// </summary>
        private static TextMesh Mesh(object entity)
        {
            if (entity == null || Plugin.Instance == null) return null;
            object puppet = puppetField.GetValue(entity);
            return puppet != null && meshField.DeclaringType.IsInstanceOfType(puppet)
                ? meshField.GetValue(puppet) as TextMesh : null;
        }
        /// <summary>
        /// __0 binds the first argument of ApplyRenderer by position. Before the renderer is
        /// applied, any existing label on the mesh is restored with false.
        /// </summary>
        private static void Before(object __0)
        {
            try
            {
                TextMesh mesh = Mesh(__0);
                if (mesh == null) return;
                LocalizedMenuLabel label = mesh.GetComponent<LocalizedMenuLabel>();
                if (label != null) label.Restore(false);
            }
            catch (Exception ex) { if (Plugin.Instance != null) Plugin.Instance.Warn(
                "Mirror font restore failed: " + ex.Message); }
        }
        /// <summary>
        /// After the renderer has run, a label is fetched or created with true and records the
        /// mirror's new source text. Exceptions become warnings so the mirror update itself is not
        /// interrupted.
        /// </summary>
        private static void After(object __0)
        {
            try
            {
                TextMesh mesh = Mesh(__0);
                if (mesh != null) LocalizedMenuLabel.GetOrCreate(mesh.gameObject, true)
                    .CaptureMirrorSource();
            }
            catch (Exception ex) { if (Plugin.Instance != null) Plugin.Instance.Warn(
                "Mirror font fallback failed: " + ex.Message); }
        }
    }

    internal static class OnlineOverlay
    {
        /// <summary>
        /// Caches a copied style per original style and chosen font, so the same copy is reused on
        /// later frames.
        /// </summary>
        private sealed class StyleEntry { internal GUIStyle Original, Display; internal Font Font; }
        private static readonly List<StyleEntry> styles = new List<StyleEntry>();
        internal static void Clear() { styles.Clear(); }
        /// <summary>
        /// Returns the text to draw and may replace the style with a copy that uses a fallback
        /// font. The recipe is rendered only for non-English packs.
        /// </summary>
        private static string Prepare(string source, ref GUIStyle style)
        {
            Plugin plugin = Plugin.Instance;
            OnlineRecipe recipe = OnlineText.Find(source);
            if (plugin == null) return source;
            string display = recipe == null || plugin.Language.Id == "en"
                ? source : recipe.Render(plugin.Language);
            // When nothing is translated and no combined font exists, the original text and style
            // are used as they are.
            if (display == source && !plugin.Fonts.HasCombinedFont) return source;
            Font requested = style.font ?? GUI.skin.font;
            // A font size of 0 means the skin default, which is taken here as 12.
            int size = style.fontSize > 0 ? style.fontSize : 12;
            Font chosen;
            // Falls back to the original when no font can be chosen, or when both the text and the
            // font would stay the same.
            if (!plugin.Fonts.TryChooseGui(plugin.Language, requested, size, style.fontStyle,
                    display, out chosen) || (display == source && chosen == requested))
                return source;
            // The lookup is a linear scan comparing the style object and the chosen font.
            foreach (StyleEntry entry in styles)
                if (entry.Original == style && entry.Font == chosen)
                {
                    style = entry.Display;
                    return display;
                }
            // Works on a copy so the shared skin style keeps its own font; the explicit size
            // replaces a size of 0.
            GUIStyle copy = new GUIStyle(style);
            copy.font = chosen;
            copy.fontSize = size;
            styles.Add(new StyleEntry { Original = style, Display = copy, Font = chosen });
            style = copy;
            return display;
        }
        /// <summary>
        /// The signatures mirror GUILayout's, because Wrapper matches exact parameter types.
        /// Overloads without a style use the skin's default style, as GUILayout does.
        /// </summary>
        internal static void Label(string text, params GUILayoutOption[] options)
        {
            GUIStyle style = GUI.skin.label;
            text = Prepare(text, ref style);
            GUILayout.Label(text, style, options);
        }
        internal static void Label(string text, GUIStyle style, params GUILayoutOption[] options)
        {
            text = Prepare(text, ref style);
            GUILayout.Label(text, style, options);
        }
        internal static bool Button(string text, params GUILayoutOption[] options)
        {
            GUIStyle style = GUI.skin.button;
            text = Prepare(text, ref style);
            return GUILayout.Button(text, style, options);
        }
        internal static bool Toggle(bool value, string text, params GUILayoutOption[] options)
        {
            GUIStyle style = GUI.skin.toggle;
            text = Prepare(text, ref style);
            return GUILayout.Toggle(value, text, style, options);
        }
        internal static bool Toggle(bool value, string text, GUIStyle style, params GUILayoutOption[] options)
        {
            text = Prepare(text, ref style);
            return GUILayout.Toggle(value, text, style, options);
        }
        internal static void GuiLabel(Rect position, string text, GUIStyle style)
        {
            text = Prepare(text, ref style);
            GUI.Label(position, text, style);
        }
        internal static Rect Window(int id, Rect rect, GUI.WindowFunction function, string text, params GUILayoutOption[] options)
        {
            GUIStyle style = GUI.skin.window;
            text = Prepare(text, ref style);
            return GUILayout.Window(id, rect, function, text, style, options);
        }

        /// <summary>
        /// The raw text is assigned first, so the mesh still shows it when no plugin is loaded.
        /// </summary>
        internal static void SetText(TextMesh mesh, string source)
        {
            if (mesh == null) return;
            mesh.text = source;
            if (Plugin.Instance == null) return;
            LocalizedMenuLabel label = LocalizedMenuLabel.GetOrCreate(mesh.gameObject, false);
            // Dynamic controls get a world-space font fallback, but generic
            // unknown text is not converted into broken bilingual display.
            label.FontOnly = OnlineText.Find(source) == null;
            label.ResetSource(source);
            label.Refresh();
        }
    }

    internal sealed class OnlineRecipe
    {
        internal readonly string Source;
        private readonly bool literal;
        private readonly OnlineRecipe[] parts;
        internal OnlineRecipe(string source, bool literal, OnlineRecipe[] parts)
        {
            // Source is built as a new instance from the characters, separate from the string
            // object it was made from.
            Source = new string((source ?? "").ToCharArray());
            this.literal = literal;
            this.parts = parts;
        }
        internal string Render(LanguagePack pack)
        {
            // English always returns the captured text, without walking the tree.
            if (pack.Id == "en") return Source;
            if (parts != null)
            {
                var sb = new StringBuilder();
                foreach (OnlineRecipe part in parts) sb.Append(part.Render(pack));
                return sb.ToString();
            }
            string exact;
            // A literal with no translation in the pack falls back to its English text.
            return literal && pack.TryTranslate("@online:" + Source, out exact) ? exact : Source;
        }
    }

    internal static class OnlineText
    {
        private sealed class Trace { internal readonly List<OnlineRecipe> Parts = new List<OnlineRecipe>(); }
        /// <summary>
        /// Strings map to recipes and builders to traces. Literal registers a fresh copy rather
        /// than the constant itself, so the tag is attached to a new instance.
        /// </summary>
        private static readonly WeakIdentityMap<OnlineRecipe> strings = new WeakIdentityMap<OnlineRecipe>();
        private static readonly WeakIdentityMap<Trace> builders = new WeakIdentityMap<Trace>();
        internal static OnlineRecipe Find(string source) { return strings.Get(source); }
        /// <summary>
        /// A string without a recipe becomes a plain leaf that renders unchanged.
        /// </summary>
        private static OnlineRecipe Capture(string source)
        {
            return Find(source) ?? new OnlineRecipe(source, false, null);
        }
        /// <summary>
        /// Null and empty values pass through without a tag.
        /// </summary>
        internal static string Literal(string source)
        {
            if (string.IsNullOrEmpty(source)) return source;
            string value = new string(source.ToCharArray());
            strings.Set(value, new OnlineRecipe(source, true, null));
            return value;
        }
        /// <summary>
        /// Stores a recipe only if the pieces join to exactly the result. For example, an untracked
        /// Append(int) leaves the pieces shorter than the string, so no recipe is stored and
        /// rendering can never drop text.
        /// </summary>
        private static void Remember(string source, OnlineRecipe[] parts)
        {
            if (string.IsNullOrEmpty(source)) return;
            var sb = new StringBuilder();
            foreach (OnlineRecipe part in parts) sb.Append(part.Source);
            if (sb.ToString() == source) strings.Set(source, new OnlineRecipe(source, false, parts));
        }
        internal static StringBuilder Create()
        {
            var sb = new StringBuilder();
            builders.Set(sb, new Trace());
            return sb;
        }
        /// <summary>
        /// Returns the builder so chained Append calls in the rewritten IL keep working.
        /// </summary>
        internal static StringBuilder Append(StringBuilder b, string s)
        {
            b.Append(s);
            Trace trace = builders.Get(b);
            if (trace != null) trace.Parts.Add(Capture(s));
            return b;
        }
        internal static StringBuilder AppendChar(StringBuilder b, char c)
        {
            b.Append(c);
            Trace trace = builders.Get(b);
            if (trace != null) trace.Parts.Add(Capture(c.ToString()));
            return b;
        }
        /// <summary>
        /// Converts the builder and, for a traced builder, attaches the recorded pieces to the
        /// resulting string.
        /// </summary>
        internal static string Finish(StringBuilder b)
        {
            string value = b.ToString();
            Trace trace = builders.Get(b);
            if (trace != null) Remember(value, trace.Parts.ToArray());
            return value;
        }
        /// <summary>
        /// Catches object.ToString calls on a StringBuilder statically typed as object. Other
        /// objects use their own ToString.
        /// </summary>
        internal static string ObjectString(object o)
        {
            var builder = o as StringBuilder;
            return builder != null ? Finish(builder) : o.ToString();
        }
        /// <summary>
        /// Always returns source. A recipe is stored only when every argument is null, a string, a
        /// primitive or a decimal; any other object abandons tracking. Values are formatted with
        /// the current culture, as Concat does, so the joined pieces match the result.
        /// </summary>
        private static string Join(string source, object[] args)
        {
            var parts = new OnlineRecipe[args.Length];
            for (int i = 0; i < args.Length; i++)
            {
                object value = args[i];
                if (value != null && !(value is string) && !value.GetType().IsPrimitive && !(value is decimal))
                    return source;
                parts[i] = Capture(value == null ? "" : Convert.ToString(value, CultureInfo.CurrentCulture));
            }
            Remember(source, parts);
            return source;
        }
        /// <summary>
        /// For example, ConcatTwo(Literal("Connect failed: "), "timeout") stores a recipe that
        /// translates only the prefix.
        /// </summary>
        internal static string ConcatTwo(string a, string b) { return Join(a + b, new object[] { a, b }); }
        internal static string ConcatThree(string a, string b, string c) { return Join(a + b + c, new object[] { a, b, c }); }
        internal static string ConcatFour(string a, string b, string c, string d) { return Join(a + b + c + d, new object[] { a, b, c, d }); }
        internal static string ConcatStrings(string[] a) { return Join(string.Concat(a), a); }
        internal static string ConcatObjects(object a, object b, object c) { return Join(string.Concat(a, b, c), new object[] { a, b, c }); }
        internal static string ConcatArray(object[] a) { return Join(string.Concat(a), a); }

        /// <summary>
        /// Splits a roster line so that only the word "controller" or "controllers" is translated.
        /// For example, "Ann  42 ms  (2 controllers)" yields "Ann", "  42 ms  (", "2", the literal
        /// " controllers", and ")".
        /// </summary>
        internal static string Roster(string source)
        {
            if (source == null) return null;
            Match match = Regex.Match(source, @"\A(.*)(  [0-9]+ ms  \()([0-9]+)( controllers?)(\))\z",
                RegexOptions.Singleline);
            if (!match.Success) return source;
            return ConcatStrings(new[]
            {
                match.Groups[1].Value, match.Groups[2].Value, match.Groups[3].Value,
                Literal(match.Groups[4].Value), match.Groups[5].Value
            });
        }

        internal static string Message(string source)
        {
            // Strings that already have a recipe are returned unchanged, so a message is not
            // wrapped twice.
            if (source == null || Find(source) != null) return source;
            foreach (string prefix in new[] {
                "Host failed: ", "UDP host failed: ", "Connect failed: ",
                "lobby creation failed: ", "could not enter lobby (",
                "Rejected: ", "Host closed the session: " })
            {
                if (source.StartsWith(prefix, StringComparison.Ordinal))
                {
                    string rest = source.Substring(prefix.Length);
                    // These two prefixes carry a nested message, which is parsed recursively.
                    // After the other prefixes the rest stays as untranslated data.
                    if (prefix == "Rejected: " || prefix == "Host closed the session: ")
                        rest = Message(rest);
                    return ConcatTwo(Literal(prefix), rest);
                }
            }
            // 16 is the length of "Hosting (Steam, " and 23 adds the 7 characters of " lobby)".
            // For "Hosting (Steam, friends lobby)" the middle "friends" is tagged as its own
            // literal.
            if (source.StartsWith("Hosting (Steam, ", StringComparison.Ordinal)
                && source.EndsWith(" lobby)", StringComparison.Ordinal))
                return ConcatThree(Literal("Hosting (Steam, "),
                    Literal(source.Substring(16, source.Length - 23)), Literal(" lobby)"));
            // 18 is the length of the prefix and 19 adds the closing parenthesis; the port number
            // stays plain.
            if (source.StartsWith("Hosting (UDP port ", StringComparison.Ordinal)
                && source.EndsWith(")", StringComparison.Ordinal))
                return ConcatThree(Literal("Hosting (UDP port "),
                    source.Substring(18, source.Length - 19), ")");
            // 8 is the length of "Joining " and 11 adds "..."; the target name in between is not
            // translated.
            if (source.StartsWith("Joining ", StringComparison.Ordinal)
                && source.EndsWith("...", StringComparison.Ordinal))
                return ConcatThree(Literal("Joining "), source.Substring(8, source.Length - 11), "...");
            const string mismatch = "Crawl Online version mismatch: host has ";
            if (source.StartsWith(mismatch, StringComparison.Ordinal))
            {
                // The search starts after the fixed prefix; 11 is the length of ", you have ".
                int join = source.IndexOf(", you have ", mismatch.Length, StringComparison.Ordinal);
                if (join >= 0)
                {
                    string middle = source.Substring(join + 11);
                    const string afterVersion = ". Use the same version.";
                    // When the usual closing sentence is present, the local version and that
                    // sentence become their own recipe, nested as the last piece.
                    if (middle.EndsWith(afterVersion, StringComparison.Ordinal))
                        middle = ConcatTwo(
                            middle.Substring(0, middle.Length - afterVersion.Length),
                            Literal(afterVersion));
                    // Both version strings stay as data, and only the two fixed phrases are
                    // translated.
                    return ConcatFour(Literal(mismatch), source.Substring(mismatch.Length, join - mismatch.Length),
                        Literal(", you have "), middle);
                }
            }
            // Any other message is translated as a whole when the pack has an exact entry for it.
            return Literal(source);
        }
    }
}
