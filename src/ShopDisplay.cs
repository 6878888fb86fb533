/*
 * Writes shop text to a TextMesh or GUIText and attaches a localized label that re-renders that
 * exact string from its captured recipe whenever the language pack supplies text. SetText assigns
 * the text before binding and refreshing, while SetGuiText binds first and then hands the text to
 * the GUIText.
 */
using System.Text.RegularExpressions;
using HarmonyLib;
using UnityEngine;

namespace CrawlLocalization {
  internal static class ShopDisplay {
    private static LocalizedMenuLabel Bind(TextMesh mesh, string source) {
      if (mesh == null || Plugin.Instance == null) return null;
      var recipe = ShopText.Capture(source);
      var label = mesh.GetComponent<LocalizedMenuLabel>();
      var lettered = false;
      if (source != null) {
        foreach (var character in source) {
          if (char.IsLetter(character)) { lettered = true; break; }
        }
      }
      // A string without letters gets no new label, but a mesh that already has one is still
      // rebound, so its provider follows the new source instead of the previous one.
      if (label == null && !lettered) return null;
      if (label == null) label = LocalizedMenuLabel.GetOrCreate(mesh.gameObject, false);
      label.FontOnly = false;
      label.TextProvider = pack => recipe.Translate(pack);
      label.ResetSource(source);
      return label;
    }
    internal static void SetText(TextMesh mesh, string source) {
      mesh.text = source;
      var label = Bind(mesh, source);
      if (label != null) label.Refresh();
    }
    internal static void SetGuiText(GUIText gui, string source) {
      Bind(gui.GetComponent<TextMesh>(), source);
      gui.SetText(source);
    }
  }
}
