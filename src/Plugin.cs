/*
 * BepInEx entry point that loads the language pack named in config, applies every Harmony patch in
 * the assembly plus the optional online ones, and keeps LocalizedMenuLabel components on game text
 * in step. Startup and each scene load scan for menu text meshes. A hotkey reloads config and
 * language and refreshes every registered label, and destroy unpatches, restores and removes
 * labels, and disposes fonts. The remaining patches capture context the text alone lacks:
 * ShowPrompt's title and body are stacked so MenuPrompt.Initialise can match them, and player
 * drop-in or drop-out prompts are rebuilt from live player data into translation keys.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace CrawlLocalization {
  [BepInPlugin(Id, "Crawl Localization", BuildVersion.Plugin)]
  [BepInDependency("crawl.online", BepInDependency.DependencyFlags.SoftDependency)]
  public sealed class Plugin : BaseUnityPlugin {
    public const string Id = "crawl.localization";
    internal static Plugin Instance;
    internal readonly HashSet<LocalizedMenuLabel> Labels = new HashSet<LocalizedMenuLabel>();
    internal LanguagePack Language;
    private readonly HashSet<string> warnings = new HashSet<string>();
    internal FontService Fonts;
    private ConfigEntry<string> language;
    private ConfigEntry<KeyCode> reloadKey;
    private Harmony harmony;
    private string folder;

    private void Awake() {
      // Set before patching, because the patches here return early while Instance is null;
      // clearing it on destroy turns them all into no-ops.
      Instance = this;
      folder = Path.GetDirectoryName(Info.Location);
      language = Config.Bind("General", "Language", "zh-Hans",
        "Language folder under Languages, e.g. zh-Hans, es or ru. " +
        "Use en for original text. zh-TW selects zh-Hant. Missing entries or packs " +
        "keep original game text.");
      reloadKey = Config.Bind("General", "ReloadKey", KeyCode.F8,
        "Reload configuration and language tables. Restart to replace font files.");
      Fonts = new FontService(Warn, message => Logger.LogInfo(message), folder);
      // Loaded before PatchAll so that patches reading Instance.Language, such as the tutorial
      // wrap prefix, never find it null.
      LoadLanguage();
      harmony = new Harmony(Id);
      harmony.PatchAll(typeof(Plugin).Assembly);
      // The online installers get this same Harmony instance, so UnpatchSelf on destroy also
      // removes anything they patch through it.
      OnlineIntegration.Install(harmony, Warn);
      OnlineMirrorFonts.Install(harmony, Warn);
      SceneManager.sceneLoaded += OnSceneLoaded;
    }

    private void Start() {
      // The scene already open when Awake subscribes raises no sceneLoaded, so Start scans it
      // here.
      MenuTextMeshes.ScanLoadedScenes();
    }

    private void OnSceneLoaded(Scene scene, LoadSceneMode mode) {
      MenuTextMeshes.ScanLoadedScenes();
    }

    private void Update() {
      // KeyCode.None turns the hotkey off.
      if (reloadKey.Value == KeyCode.None || !Input.GetKeyDown(reloadKey.Value)) return;
      try {
        Config.Reload();
        LoadLanguage();
        MenuTextMeshes.ScanLoadedScenes();
        // Iterates a copy, so labels that register or unregister during Refresh cannot break the
        // enumeration of Labels.
        foreach (var label in new List<LocalizedMenuLabel>(Labels)) {
          // Destroyed Unity components compare equal to null and are skipped.
          if (label != null) label.Refresh();
        }
      } catch (Exception exception) {
        Warn("Reload failed: " + exception.Message);
      }
    }

    private void LoadLanguage() {
      Language = LanguagePack.Load(folder, language.Value, Warn);
      Logger.LogInfo("Language=" + Language.Id + "; menu translations=" + Language.Count +
                     "; font mappings=" + Language.Fonts.Count);
    }

    internal void Warn(string message) {
      // HashSet.Add returns false for a repeat, so each distinct message is logged once per
      // session, including repeated reload failures.
      if (warnings.Add(message)) Logger.LogWarning(message);
    }

    private void OnDestroy() {
      SceneManager.sceneLoaded -= OnSceneLoaded;
      if (harmony != null) harmony.UnpatchSelf();
      // Each label is restored to its source text before its component is destroyed.
      foreach (var label in new List<LocalizedMenuLabel>(Labels)) {
        if (label != null) {
          label.Restore(true);
          UnityEngine.Object.Destroy(label);
        }
      }
      LocalizedMenuLabel.ExternalProvider = null;
      OnlineOverlay.Clear();
      if (Fonts != null) Fonts.Dispose();
      // Cleared last, so the cleanup above still runs with the plugin registered.
      Instance = null;
    }
  }

  [HarmonyPatch(typeof(SystemMenu), "ShowPrompt")]
  internal static class PromptSourcePatch {
    /// <summary>
    /// Top of a per-thread stack of prompts being shown, with nested ShowPrompt calls chained
    /// through Previous.
    /// </summary>
    [ThreadStatic] internal static PromptSource Current;

    /// <summary>
    /// Pushes a new source, and __state hands it to the finalizer.
    /// </summary>
    private static void Prefix(string title, string text, out PromptSource __state) {
      __state = new PromptSource(title, text, Current);
      Current = __state;
    }

    /// <summary>
    /// The finalizer runs even when ShowPrompt throws, so the stack is always popped. Returning
    /// __exception rethrows it unchanged, and null lets the call complete normally.
    /// </summary>
    private static Exception Finalizer(Exception __exception, PromptSource __state) {
      if (__state != null) Current = __state.Previous;
      return __exception;
    }
  }

  internal sealed class PromptSource {
    internal readonly string Title;
    internal readonly string Body;
    internal readonly string DisplayTitle;
    internal readonly PromptSource Previous;
    internal readonly Func<LanguagePack, string> External;
    internal bool Consumed;

    internal PromptSource(string title, string body, PromptSource previous) {
      Title = title;
      Body = body;
      Previous = previous;
      // "Game over" becomes "GAME_OVER", the form PausePromptPatch compares with the title
      // MenuPrompt.Initialise receives.
      DisplayTitle = title == null ? null : title.ToUpper().Replace(' ', '_');
      External = LocalizedMenuLabel.ExternalProvider == null ? null :
        LocalizedMenuLabel.ExternalProvider(title);
    }

    internal string Translate(LanguagePack pack) {
      if (pack.Id == "en") return null;
      string value;
      if (External != null && pack.TryTranslate("@online:title:" + Title, out value)) return Format(value);
      if (External == null && pack.TryTranslate("@progression.prompt-title:" + Title, out value)) return Format(value);
      value = External == null ? null : External(pack);
      if (value == null && !pack.TryTranslate(Title, out value)) return null;
      if (value == Title) return null;
      return Format(value);
    }

    internal static string Format(string value) {
      // For example, "Hello world" becomes "Hello_world", and null stays null.
      return value == null ? null : value.Replace(' ', '_');
    }
  }

  [HarmonyPatch(typeof(MenuPrompt), "Initialise")]
  internal static class PausePromptPatch {
    private static void Prefix(string title, string text, GUIText ___m_textTitle, GUIText ___m_textText) {
      if (Plugin.Instance == null) return;
      var source = PromptSourcePatch.Current;
      // A pending source is used once, and only when its display title and body equal what
      // MenuPrompt received. Otherwise no source is bound.
      if (source != null && !source.Consumed && source.DisplayTitle == title && source.Body == text) source.Consumed = true;
      else source = null;
      var originalTitle = source == null ? title : source.Title;
      PausePlayerText snapshot = null;
      var joined = false;
      // Drop titles look like "_P2_'BOB'_DROPPED_IN_" for player 2, Bob, joining.
      if (title != null && title.StartsWith("_P", StringComparison.Ordinal) &&
          (title.EndsWith("_DROPPED_IN_", StringComparison.Ordinal) ||
           title.EndsWith("_DROPPED_OUT_", StringComparison.Ordinal))) {
        joined = title.EndsWith("_DROPPED_IN_", StringComparison.Ordinal);
        // Rebuilds each player's expected title and body and keeps the first exact match. Joins
        // skip players with no deity, since the join body names one.
        for (var index = 0; index < SystemPlayers.GetMaxPlayers(); index++) {
          var player = SystemPlayers.GetPlayer(index);
          if (player == null) continue;
          Deity deity = joined && player.GameData != null ? player.GameData.GetDeity() : null;
          if (joined && deity == null) continue;
          var candidate = new PausePlayerText(index + 1, player.Name, player.Level.ToString(),
            deity == null ? "" : deity.GetName(), deity == null ? "" : deity.GetText());
          if (candidate.Matches(originalTitle, text, joined)) {
            snapshot = candidate;
            break;
          }
        }
      }
      // A matched player snapshot replaces the source's translation, so its keys carry the live
      // number and name.
      Func<LanguagePack, string> provider = source == null ? null :
        new Func<LanguagePack, string>(source.Translate);
      if (snapshot != null) {
        provider = pack => PromptSource.Format(snapshot.Title(pack, joined));
      }
      Bind(___m_textTitle, title, provider);
      // The body gets a provider only for matched player prompts; otherwise it binds with none.
      Bind(___m_textText, text, snapshot == null ? null :
        (Func<LanguagePack, string>)(pack => snapshot.Body(pack, joined)));
    }

    private static void Bind(GUIText gui, string source, Func<LanguagePack, string> provider) {
      if (gui == null) return;
      var label = LocalizedMenuLabel.GetOrCreate(gui.gameObject, false);
      if (label == null) return;
      // The provider is set before ResetSource, so it is already in place when the new source text
      // is applied.
      label.TextProvider = provider;
      label.ResetSource(source);
    }
  }

  [HarmonyPatch(typeof(MenuEvolvePlayer), "Initialise")]
  internal static class EvolutionBindPatch {
    private static void Postfix(MenuEvolvePlayer __instance) {
      if (Plugin.Instance != null) MenuTextMeshes.Scan(__instance.gameObject);
    }
  }

  [HarmonyPatch(typeof(MenuEvolvePlayer), "UpdateMenuDescriptionText")]
  internal static class EvolutionDescriptionPatch {
    private static void Postfix(TextMesh ___m_textMenuDescription) {
      if (Plugin.Instance == null || ___m_textMenuDescription == null) return;
      var label = MenuTextMeshes.Bind(___m_textMenuDescription.gameObject, true);
      if (label != null) label.RefreshChangedText();
    }
  }

  [HarmonyPatch(typeof(MenuWin), "Start")]
  internal static class ResultsTextPatch {
    private static void Postfix(MenuWin __instance, bool ___m_heroWon, TextMesh ___m_winText, TextMesh ___m_bossKillerText) {
      if (Plugin.Instance == null) return;
      if (___m_heroWon && ___m_bossKillerText != null) {
        // The boss-killer line is refreshed from its trimmed current text, and only when the hero
        // won.
        LocalizedMenuLabel.GetOrCreate(___m_bossKillerText.gameObject, false)
          .RefreshDirect(___m_bossKillerText.text.Trim(), null);
      }
      MenuTextMeshes.Scan(__instance.gameObject);
      if (___m_winText != null) {
        var label = MenuTextMeshes.Bind(___m_winText.gameObject, true);
        if (label != null) label.RefreshChangedText();
      }
    }
  }

  [HarmonyPatch(typeof(MenuTextMenuItem), "Start")]
  internal static class BossEntranceTextPatch {
    private static void Postfix(MenuTextMenuItem __instance) {
      if (Plugin.Instance == null) return;
      // Instantiated prefabs carry a "(Clone)" suffix, which is stripped before the names are
      // compared.
      var name = __instance.gameObject.name.Replace("(Clone)", "");
      if (name != "EffectBossName" && name != "EffectBossAttemptText") return;
      if (__instance.GetComponent<TextMesh>() == null) return;
      var label = LocalizedMenuLabel.GetOrCreate(__instance.gameObject, false);
      // Standalone is set before the refresh so that the refresh already sees it.
      label.Standalone = true;
      label.RefreshChangedText();
    }
  }

  internal sealed class PausePlayerText {
    internal readonly string Number;
    internal readonly string Name;
    internal readonly string Level;
    internal readonly string DeityName;
    internal readonly string DeityText;
    internal PausePlayerText(int number, string name, string level,
                             string deityName, string deityText) {
      // Invariant culture keeps the number's digits matching the game's text, e.g. "2".
      Number = number.ToString(System.Globalization.CultureInfo.InvariantCulture);
      Name = name;
      Level = level;
      DeityName = deityName;
      DeityText = deityText;
    }
    internal string OriginalTitle(bool joined) {
      // Player 2 named Bob leaving gives "_P2_'BOB'_DROPPED_OUT_".
      return "_P" + Number + "_'" + Name.ToUpper() + "'_DROPPED_" + (joined ? "IN_" : "OUT_");
    }
    internal string OriginalBody(bool joined) {
      // For example, leaving gives "Player 2 (Bob) will be replaced with a bot."
      return !joined ? "Player " + Number + " (" + Name + ") will be replaced with a bot." :
        "Joined as Player " + Number + " with alias: '" + Name + "'\n\nHero level: " + Level +
        "\nWorships: " + DeityName + "\n(" + DeityText + ")";
    }
    internal bool Matches(string title, string body, bool joined) {
      return title == OriginalTitle(joined) && body == OriginalBody(joined);
    }
    internal string Title(LanguagePack pack, bool joined) {
      // The key string is looked up as is, and the translation it returns is then formatted with
      // the number and the uppercased name.
      return Format(pack,
        joined ? "@progression.join-title:{0}:{1}" : "@progression.leave-title:{0}:{1}",
        Number, Name.ToUpper());
    }
    internal string Body(LanguagePack pack, bool joined) {
      if (!joined) return Format(pack, "@progression.leave-body:{0}:{1}", Number, Name);
      // The deity name and text are translated when the pack has them and kept as is otherwise,
      // before they fill {3} and {4}.
      return Format(pack, "@progression.join-body:{0}:{1}:{2}:{3}:{4}",
        Number, Name, Level, Term(pack, DeityName), Term(pack, DeityText));
    }
    private static string Term(LanguagePack pack, string source) {
      string value;
      return pack.TryTranslate(source, out value) ? value : source;
    }
    private static string Format(LanguagePack pack, string key, params object[] args) {
      string value;
      // A missing key, or a translation whose placeholders don't fit the arguments, yields null.
      if (!pack.TryTranslate(key, out value)) return null;
      try { return string.Format(System.Globalization.CultureInfo.InvariantCulture, value, args); }
      catch (FormatException) { return null; }
    }
  }
}
