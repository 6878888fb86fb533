/*
 * Routes hero stat panel names through LocalizedMenuLabel after GUIHeroStats updates them: weapon
 * names, the spell name and artifact icon names. HeroStatsDisplay.Refresh is the single entry
 * point, passing a lookup and an optional fallback to RefreshDirect. The artifact patch pairs a
 * Prefix and a Postfix through Harmony's __state to see whether the artifact count changed.
 */
namespace CrawlLocalization
{
    internal static class HeroStatsDisplay
    {
        internal static void Refresh(UnityEngine.TextMesh mesh, string lookup, string fallback)
        {
            if (mesh == null || Plugin.Instance == null)
            {
                return;
            }
            LocalizedMenuLabel.GetOrCreate(mesh.gameObject).RefreshDirect(lookup, fallback);
        }
    }

    [HarmonyLib.HarmonyPatch(typeof(GUIHeroStats), "UpdateText")]
    internal static class HeroStatsNamesPatch
    {
        static void Postfix(
            PlayerGameData ___m_player,
            UnityEngine.TextMesh ___m_weaponNoSplit,
            UnityEngine.TextMesh ___m_weaponSplit1,
            UnityEngine.TextMesh ___m_weaponSplit2,
            UnityEngine.TextMesh ___m_spell)
        {
            if (Plugin.Instance == null
                || ___m_player == null
                || ___m_player.GetWeaponData() == null)
            {
                return;
            }

            // When the single-line weapon mesh is active, its text is the lookup. Otherwise the
            // first split part is looked up under an "@shop.prefix:" key and the second by its own
            // text.
            if (___m_weaponNoSplit != null && ___m_weaponNoSplit.gameObject.activeSelf)
            {
                HeroStatsDisplay.Refresh(___m_weaponNoSplit, ___m_weaponNoSplit.text, null);
            }
            else
            {
                if (___m_weaponSplit1 != null)
                {
                    HeroStatsDisplay.Refresh(
                        ___m_weaponSplit1,
                        "@shop.prefix:" + ___m_weaponSplit1.text,
                        null);
                }
                if (___m_weaponSplit2 != null)
                {
                    HeroStatsDisplay.Refresh(
                        ___m_weaponSplit2,
                        ___m_weaponSplit2.text,
                        null);
                }
            }

            if (___m_spell != null)
            {
                HeroStatsDisplay.Refresh(___m_spell, ___m_spell.text, null);
            }
        }
    }

    [HarmonyLib.HarmonyPatch(typeof(GUIHeroStats), "UpdateArtifactIcons")]
    internal static class HeroStatsArtifactsPatch
    {
        /// <summary>
        /// Saves the artifact count before the original method runs.
        /// </summary>
        static void Prefix(int ___m_numArtifacts, out int __state)
        {
            __state = ___m_numArtifacts;
        }

        /// <summary>
        /// Skips when onlyIfCountChanged is set and the count is the same before and after the
        /// call.
        /// </summary>
        static void Postfix(
            bool onlyIfCountChanged,
            int __state,
            int ___m_numArtifacts,
            PlayerGameData ___m_player,
            System.Collections.Generic.List<GUIArtifactIcon> ___m_artifactIcons)
        {
            if (Plugin.Instance == null
                || ___m_player == null
                || ___m_artifactIcons == null
                || (onlyIfCountChanged && __state == ___m_numArtifacts))
            {
                return;
            }
            int index = 0;
            // The nth artifact powerup is paired with the nth icon; other powerup types are
            // skipped. Iteration stops at the artifact count or the number of icons, and a null
            // icon still uses up its index.
            foreach (var powerup in ___m_player.GetPowerups())
            {
                if (powerup.GetPurchasableType() != ePurchasableType.ARTIFACT)
                {
                    continue;
                }
                if (index >= ___m_numArtifacts)
                {
                    break;
                }
                if (index >= ___m_artifactIcons.Count)
                {
                    break;
                }
                var icon = ___m_artifactIcons[index++];
                if (icon == null)
                {
                    continue;
                }
                // The HUD name is preferred when non-empty, with the full display name passed as
                // fallback.
                string displayName = string.IsNullOrEmpty(powerup.m_displayNameHud)
                    ? powerup.m_displayName
                    : powerup.m_displayNameHud;
                HeroStatsDisplay.Refresh(icon.m_text, displayName, powerup.m_displayName);
            }
        }
    }
}
