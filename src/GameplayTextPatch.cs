/*
 * Harmony postfixes that pass gameplay TextMesh text to LocalizedMenuLabel after the game sets it.
 * They cover the action indicator text, every mesh under several props, GUIGame and GUIPlayer
 * after Start, the reward tally's gold and REWARD labels, and the kill-streak text. Each does
 * nothing while Plugin.Instance is null.
 */
using System;
using System.Collections.Generic;

namespace CrawlLocalization
{
    [HarmonyLib.HarmonyPatch(typeof(GUIActionIndicator), "SetText")]
    internal static class GameplayActionPatch
    {
        /// <summary>
        /// A label is created only when the language translates the text; a mesh that already has a
        /// label is refreshed with any text. Skip is cleared before each refresh, and the method's
        /// text argument is used rather than the mesh text.
        /// </summary>
        static void Postfix(string text, UnityEngine.TextMesh ___m_textMesh)
        {
            if (___m_textMesh == null || Plugin.Instance == null)
            {
                return;
            }
            var label = ___m_textMesh.GetComponent<LocalizedMenuLabel>();
            if (label == null)
            {
                string translated;
                if (!Plugin.Instance.Language.TryTranslate(text, out translated))
                {
                    return;
                }
                label = LocalizedMenuLabel.GetOrCreate(___m_textMesh.gameObject);
            }
            label.Skip = false;
            label.RefreshDirect(text, null);
        }
    }

    [HarmonyLib.HarmonyPatch]
    internal static class GameplayStaticTextPatch
    {
        /// <summary>
        /// Patches Start on each of the five listed types with the same Postfix.
        /// </summary>
        static System.Collections.Generic.IEnumerable<System.Reflection.MethodBase> TargetMethods()
        {
            var types = new[] {
                typeof(PropPortal), typeof(PropSign), typeof(PropStoreTeleporter),
                typeof(PropActionable), typeof(GUIGame)
            };
            foreach (var type in types)
            {
                yield return HarmonyLib.AccessTools.Method(type, "Start");
            }
        }

        /// <summary>
        /// __instance is typed as MonoBehaviour so one postfix serves every target; the scan covers
        /// the instance's whole GameObject.
        /// </summary>
        static void Postfix(UnityEngine.MonoBehaviour __instance)
        {
            if (Plugin.Instance != null)
            {
                MenuTextMeshes.Scan(__instance.gameObject);
            }
        }
    }

    [HarmonyLib.HarmonyPatch(typeof(GUIPlayer), "Start")]
    internal static class GameplayRewardPatch
    {
        static void Postfix(GUIPlayer __instance, MenuFlashEffect ___m_favourTallyContainer)
        {
            if (Plugin.Instance == null)
            {
                return;
            }
            if (___m_favourTallyContainer != null)
            {
                // Inactive children are included. Only meshes whose text is "gold" or "REWARD",
                // ignoring case, get a fixed lookup key; the whole player object is scanned
                // afterwards.
                foreach (var mesh in ___m_favourTallyContainer.GetComponentsInChildren<UnityEngine.TextMesh>(true))
                {
                    string key = null;
                    if (string.Equals(mesh.text, "gold", StringComparison.OrdinalIgnoreCase))
                    {
                        key = "@gameplay.reward-unit:gold";
                    }
                    else if (string.Equals(mesh.text, "REWARD", StringComparison.OrdinalIgnoreCase))
                    {
                        key = "REWARD";
                    }
                    if (key != null)
                    {
                        LocalizedMenuLabel.GetOrCreate(mesh.gameObject).RefreshDirect(key, null);
                    }
                }
            }
            MenuTextMeshes.Scan(__instance.gameObject);
        }
    }

    [HarmonyLib.HarmonyPatch(typeof(GUIGame), "ShowKillStreak")]
    internal static class GameplayStreakPatch
    {
        static void Postfix(UnityEngine.GameObject ___m_killStreak)
        {
            if (Plugin.Instance == null || ___m_killStreak == null)
            {
                return;
            }
            // Refreshed with the text ShowKillStreak has just placed on the mesh.
            var mesh = ___m_killStreak.GetComponent<UnityEngine.TextMesh>();
            if (mesh != null)
            {
                LocalizedMenuLabel.GetOrCreate(mesh.gameObject)
                    .RefreshDirect(mesh.text, null);
            }
        }
    }
}
