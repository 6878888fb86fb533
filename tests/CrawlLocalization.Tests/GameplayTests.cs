/*
 * Checks the translation of in-game texts: the evolution menu, win screen, boss name, hero stats,
 * action indicator, sign, favour tally, kill streak and level title. Every test uses one pack,
 * t-gameplay. Its table has plain keys, keys with a {0} placeholder and keys with an @scope:
 * prefix, and textmesh-paths.txt lists the parent/child object paths to translate. Each test
 * builds the game objects, calls the game's own methods or runs a frame, then compares the text
 * shown.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace CrawlLocalization.Tests
{
	public class GameplayTests
	{
		/// <summary>
		/// The two scoped keys cover the split weapon prefix and the reward unit under the favour
		/// tally. Each path in textmesh-paths.txt names a parent object and a child, matching the
		/// objects the tests build: Evolve/Title, Evolve/Description, Win/WinText and Sign/Text.
		/// </summary>
		private static Game Load()
		{
			return new Game("t-gameplay", "gameplay-translations.tsv", "Evolve\tEvolucionar\nGain strength.\tGana fuerza.\nBoss slain!\tJefe vencido!\nTHE HERO WINS\tGANA EL HEROE\n" +
				"Grim Reaper\tSegador\nAttempt {0}\tIntento {0}\n@shop.prefix:Flaming\tLlameante\nSword\tEspada\nFireball\tBola de fuego\nLucky Coin\tMoneda\nOld Map\tMapa viejo\n" +
				"Open\tAbrir\nRead me\tLeeme\nREWARD\tPREMIO\n@gameplay.reward-unit:gold\toro\n{0} KILL STREAK\tRACHA DE {0}\nThe Dungeon\tLa mazmorra\nFLOOR {0}\tPISO {0}\n",
				"textmesh-paths.txt", "Evolve/Title\nEvolve/Description\nWin/WinText\nSign/Text\n").Load();
		}

		[Fact]
		public void EvolutionMenuTextsAreBoundAndDescriptionTranslated()
		{
			using (Load())
			{
				MenuEvolvePlayer evolve = new GameObject("Evolve").AddComponent<MenuEvolvePlayer>();
				// Only Initialise is called afterwards, so the title is expected to be translated
				// when the menu opens, with no text set by the game.
				TextMesh title = Game.Text("Title", "Evolve", evolve.gameObject);
				evolve.m_textMenuDescription = Game.Text("Description", "", evolve.gameObject);
				evolve.Initialise();
				Assert.Equal("Evolucionar", title.text);
				// The description is set after Initialise, so the translation is expected to
				// follow the game's later update of the text.
				evolve.m_description = "Gain strength.";
				evolve.UpdateMenuDescriptionText();
				Assert.Equal("Gana fuerza.", evolve.m_textMenuDescription.text);
			}
		}

		[Fact]
		public void ResultsScreenTranslatesBossKillerAndWinText()
		{
			using (Load())
			{
				MenuWin win = new GameObject("Win").AddComponent<MenuWin>();
				win.m_heroWon = true;
				win.m_winText = Game.Text("WinText", "", win.gameObject);
				// The key is "Boss slain!" with no surrounding whitespace, yet this text is
				// expected to be found and shown without its leading space and trailing newline.
				win.m_bossKillerText = Game.Text("Killer", " Boss slain!\n", win.gameObject);
				// Runs MenuWin.Start, which sets the win text and the boss killer text's
				// visibility.
				Frame.Run();
				Assert.Equal("Jefe vencido!", win.m_bossKillerText.text);
				Assert.Equal("GANA EL HEROE", win.m_winText.text);
			}
		}

		[Fact]
		public void BossEntranceTextIsTranslatedAndFollowed()
		{
			using (Load())
			{
				// Both objects carry MenuTextMenuItem and the same text. Only the one named like
				// the spawned boss name effect is expected to be translated.
				TextMesh boss = Game.Text("EffectBossName(Clone)", "Grim Reaper");
				boss.gameObject.AddComponent<MenuTextMenuItem>();
				TextMesh other = Game.Text("MenuItem", "Grim Reaper");
				other.gameObject.AddComponent<MenuTextMenuItem>();
				Frame.Run();
				Assert.Equal("Segador", boss.text);
				Assert.Equal("Grim Reaper", other.text);
				// The game changes the text later, and the next frame is expected to translate it
				// through the "Attempt {0}" key with 3 filled in.
				boss.text = "Attempt 3";
				Frame.Run();
				Assert.Equal("Intento 3", boss.text);
			}
		}

		[Fact]
		public void HeroStatsShowWeaponSpellAndArtifactNames()
		{
			using (Load())
			{
				GUIHeroStats stats = new GameObject("HeroStats").AddComponent<GUIHeroStats>();
				// With a prefix set, UpdateText fills the two split meshes, so prefix and name are
				// translated separately.
				stats.m_player = new PlayerGameData { m_weapon = new WeaponData { m_prefix = "Flaming", m_name = "Sword" }, m_spell = "Fireball" };
				stats.m_weaponNoSplit = Game.Text("Weapon", "", stats.gameObject);
				stats.m_weaponSplit1 = Game.Text("Prefix", "", stats.gameObject);
				stats.m_weaponSplit2 = Game.Text("Name", "", stats.gameObject);
				stats.m_spell = Game.Text("Spell", "", stats.gameObject);
				stats.UpdateText();
				Assert.Equal("Llameante", stats.m_weaponSplit1.text);
				Assert.Equal("Espada", stats.m_weaponSplit2.text);
				Assert.Equal("Bola de fuego", stats.m_spell.text);
				// With no prefix, GetDisplayName returns just the name, and it goes to the unsplit
				// mesh.
				stats.m_player.m_weapon.m_prefix = null;
				stats.UpdateText();
				Assert.Equal("Espada", stats.m_weaponNoSplit.text);
				// The sword keeps the default type, WEAPON, so only the coin counts as an
				// artifact. The coin's icon is set to its HUD name "Coin", which has no key, so
				// the expected "Moneda" is the translation of its display name "Lucky Coin".
				foreach (string name in new[] { "A", "B" }) stats.m_artifactIcons.Add(new GameObject(name).AddComponent<GUIArtifactIcon>());
				foreach (GUIArtifactIcon icon in stats.m_artifactIcons) icon.m_text = Game.Text("Text", "", icon.gameObject);
				List<PropPurchasable> powerups = stats.m_player.m_powerups;
				powerups.Add(new GameObject("Sword").AddComponent<PropPurchasable>());
				powerups[0].m_displayName = "Sword";
				powerups.Add(new GameObject("Coin").AddComponent<PropPurchasable>());
				powerups[1].m_type = ePurchasableType.ARTIFACT;
				powerups[1].m_displayName = "Lucky Coin";
				powerups[1].m_displayNameHud = "Coin";
				stats.UpdateArtifactIcons(true);
				Assert.Equal("Moneda", stats.m_artifactIcons[0].m_text.text);
				// The count is still 1, so UpdateArtifactIcons(true) returns early and the text
				// set here is expected to stay.
				stats.m_artifactIcons[0].m_text.text = "Coin";
				stats.UpdateArtifactIcons(true);
				Assert.Equal("Coin", stats.m_artifactIcons[0].m_text.text);
				// The count rises to 2, so both icons are rewritten. The map has no HUD name, so
				// its display name is shown and translated.
				powerups.Add(new GameObject("Map").AddComponent<PropPurchasable>());
				powerups[2].m_type = ePurchasableType.ARTIFACT;
				powerups[2].m_displayName = "Old Map";
				stats.UpdateArtifactIcons(true);
				Assert.Equal("Moneda", stats.m_artifactIcons[0].m_text.text);
				Assert.Equal("Mapa viejo", stats.m_artifactIcons[1].m_text.text);
			}
		}

		[Fact]
		public void GameplayTextsAreTranslatedWhereThePackHasThem()
		{
			using (Load())
			{
				GUIActionIndicator action = new GameObject("Action").AddComponent<GUIActionIndicator>();
				action.m_textMesh = Game.Text("Text", "", action.gameObject);
				// "Talk" has no key, so no LocalizedMenuLabel is expected to be added. Showing it
				// again after "Open" must also show the English text rather than the earlier
				// translation.
				action.SetText("Talk");
				Assert.Null(action.m_textMesh.GetComponent<LocalizedMenuLabel>());
				action.SetText("Open");
				Assert.Equal("Abrir", action.m_textMesh.text);
				action.SetText("Talk");
				Assert.Equal("Talk", action.m_textMesh.text);
				// Matches the Sign/Text path, with PropSign on the parent as on a real sign.
				TextMesh sign = Game.Text("Text", "Read me", new GameObject("Sign"));
				sign.transform.parent.gameObject.AddComponent<PropSign>();
				GUIPlayer player = new GameObject("Player").AddComponent<GUIPlayer>();
				player.m_favourTallyContainer = new GameObject("Tally").AddComponent<MenuFlashEffect>();
				// Both texts sit under the favour tally. "gold" is expected to use the reward-unit
				// scoped key.
				TextMesh reward = Game.Text("Label", "REWARD", player.m_favourTallyContainer.gameObject), unit = Game.Text("Unit", "gold", player.m_favourTallyContainer.gameObject);
				GUIGame hud = new GameObject("Game").AddComponent<GUIGame>();
				hud.m_killStreak = Game.Text("KillStreak", "", hud.gameObject).gameObject;
				Frame.Run();
				// Called after the frame, so the translation is expected to happen when the text
				// is set. "3 KILL STREAK" matches "{0} KILL STREAK" and gives "RACHA DE 3".
				hud.ShowKillStreak(3);
				Assert.Equal("Leeme", sign.text);
				Assert.Equal("PREMIO", reward.text);
				Assert.Equal("oro", unit.text);
				Assert.Equal("RACHA DE 3", hud.m_killStreak.GetComponent<TextMesh>().text);
			}
		}

		[Fact]
		public void ChapterTitleTranslatesLevelAndFloor()
		{
			using (Load())
			{
				LevelTitle title = new GameObject("LevelTitle").AddComponent<LevelTitle>();
				title.m_textLevel = Game.Text("Level", "", title.gameObject);
				title.m_textFloor = Game.Text("Floor", "", title.gameObject);
				title.m_levelName = "The Dungeon";
				title.m_floor = 2;
				// Runs LevelTitle.Start. "FLOOR 2" matches "FLOOR {0}" and is expected as "PISO
				// 2".
				Frame.Run();
				Assert.Equal("La mazmorra", title.m_textLevel.text);
				Assert.Equal("PISO 2", title.m_textFloor.text);
			}
		}
	}
}
