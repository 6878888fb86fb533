/*
 * Checks translation of menu prompts: fixed titles and bodies, and the player drop-in and drop-out
 * prompts, whose rules rebuild fields from the player slots. The prompt shows titles upper-cased
 * with spaces turned into underscores, so expected titles carry underscores even when translated.
 */
using UnityEngine;
using Xunit;

namespace CrawlLocalization.Tests
{
	public class PromptTests
	{
		private const string Pack = "@progression.prompt-title:Quit game?\tSalir del juego?\nRestart level?\tReiniciar nivel?\nAre you sure?\tSeguro?\n" +
			"@progression.join-title:{0}:{1}\tJUGADOR {0} {1} ENTRA\n@progression.join-body:{0}:{1}:{2}:{3}:{4}\t{1}, jugador {0}, nivel {2}, adora a {3} ({4})\n" +
			"@progression.leave-title:{0}:{1}\tJUGADOR {0} {1} SALE\n@progression.leave-body:{0}:{1}\t{1} (jugador {0}) sera un bot\nMortis\tMortisa\nGod of death\tDios de la muerte\n";

		/// <summary>
		/// Fills player slots 0 and 1; only Bob has a deity, so only he can match the full drop-in
		/// body.
		/// </summary>
		private static MenuPrompt Prompt(out SystemMenu menu)
		{
			menu = new GameObject("SystemMenu").AddComponent<SystemMenu>();
			menu.m_prompt = new GameObject("MenuPrompt").AddComponent<MenuPrompt>();
			menu.m_prompt.m_textTitle = Game.Gui("Title", menu.m_prompt.gameObject);
			menu.m_prompt.m_textText = Game.Gui("Text", menu.m_prompt.gameObject);
			SystemPlayers.s_players[0] = new Player { Name = "Ann", Level = 1, GameData = new PlayerGameData() };
			SystemPlayers.s_players[1] = new Player { Name = "Bob", Level = 3, GameData = new PlayerGameData { m_deity = new Deity { m_name = "Mortis", m_text = "God of death" } } };
			return menu.m_prompt;
		}

		private static string Shown(GUIText text) { return text.GetComponent<TextMesh>().text; }

		[Fact]
		public void PromptTitlesAndPlayerDropInAreTranslated()
		{
			using (Game game = new Game("t-prompt", "progression-translations.tsv", Pack).Load())
			{
				SystemMenu menu;
				MenuPrompt prompt = Prompt(out menu);
				menu.ShowPrompt("Quit game?", "Are you sure?");
				Assert.Equal("Salir_del_juego?", Shown(prompt.m_textTitle));
				Assert.Equal("Seguro?", Shown(prompt.m_textText));
				menu.ShowPrompt("Restart level?", "Are you sure?");
				Assert.Equal("Reiniciar_nivel?", Shown(prompt.m_textTitle));
				menu.ShowPrompt("Load game?", "Are you sure?");
				Assert.Equal("LOAD_GAME?", Shown(prompt.m_textTitle));
				// The title gives player 2 and BOB, and the body fields come from slot 1, with the
				// deity name and text each translated through their own rows.
				menu.ShowPrompt("_P2_'BOB'_DROPPED_IN_", "Joined as Player 2 with alias: 'Bob'\n\nHero level: 3\nWorships: Mortis\n(God of death)");
				Assert.Equal("JUGADOR_2_BOB_ENTRA", Shown(prompt.m_textTitle));
				Assert.Equal("Bob, jugador 2, nivel 3, adora a Mortisa (Dios de la muerte)", Shown(prompt.m_textText));
			}
		}

		[Fact]
		public void DropOutMatchesItsPlayerOnlyAndEnglishIsUntouched()
		{
			using (Game game = new Game("t-leave", "progression-translations.tsv", Pack).Load())
			{
				SystemMenu menu;
				MenuPrompt prompt = Prompt(out menu);
				menu.ShowPrompt("_P1_'ANN'_DROPPED_OUT_", "Player 1 (Ann) will be replaced with a bot.");
				Assert.Equal("JUGADOR_1_ANN_SALE", Shown(prompt.m_textTitle));
				Assert.Equal("Ann (jugador 1) sera un bot", Shown(prompt.m_textText));
				// Slot 2 holds Bob, not Ann, so the drop-out rule does not match and the raw title
				// stays.
				menu.ShowPrompt("_P2_'ANN'_DROPPED_OUT_", "Player 2 (Ann) will be replaced with a bot.");
				Assert.Equal("_P2_'ANN'_DROPPED_OUT_", Shown(prompt.m_textTitle));
				// Ann has no deity, so the drop-in rule does not apply to her.
				menu.ShowPrompt("_P1_'ANN'_DROPPED_IN_", "Joined as Player 1 with alias: 'Ann'\n\nHero level: 1\nWorships: \n()");
				Assert.Equal("_P1_'ANN'_DROPPED_IN_", Shown(prompt.m_textTitle));
				// English packs give null, which leaves the prompt as the game wrote it.
				Assert.Null(new PromptSource("Quit game?", "", null).Translate(LanguagePack.Load(Game.Folder, "en", _ => {})));
			}
		}
	}
}
