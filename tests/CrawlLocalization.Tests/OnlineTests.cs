/*
 * Checks translation of Crawl Online's texts, whose keys all begin with @online:. The tests cover
 * the menu and its close prompt, status messages and roster lines split into literal parts, the
 * IMGUI overlay's font and style reuse, and the font of TextMeshes the scene mirror fills, which
 * is restored when the plugin goes.
 */
using System.Collections.Generic;
using System.Linq;
using CrawlOnline;
using CrawlOnline.Client;
using CrawlOnline.UI;
using UnityEngine;
using Xunit;

namespace CrawlLocalization.Tests
{
	public class OnlineTests
	{
		[Fact]
		public void OnlineMenuTextsArePromptedAndShownTranslated()
		{
			// The @online:title: key covers the prompt title.
			using (Game game = new Game("t-online", "crawlonline-translations.tsv", "@online:Play Online\tJugar en linea\n@online:Host game\tCrear partida\n@online:Voice chat\tChat de voz\n@online:On\tSi\n" +
				"@online:Error: \tFallo: \n@online:Host failed: \tEl host fallo: \n@online:title:Close lobby?\tCerrar sala?\n@online:All players will be disconnected.\tSe desconectara a todos.\n" +
				"@online:Lobby\tSala\n@online: controllers\t mandos\n").Load())
			{
				OnlineMenu menu = new GameObject("OnlineMenu").AddComponent<OnlineMenu>();
				menu.Title = Game.Text("Title", "", menu.gameObject);
				menu.Body = Game.Text("Body", "", menu.gameObject);
				menu.ShowPlayOnline();
				Assert.Equal("Jugar en linea", menu.Title.text);
				// Each literal ShowPlayOnline joins is translated on its own, while the joining
				// newline and ": " are kept.
				Assert.Equal("Crear partida\nChat de voz: Si", menu.Body.text);
				menu.ShowError("Host failed: timeout");
				// Both the "Error: " ShowError adds and the "Host failed: " prefix of the message
				// are translated, and the rest, "timeout", stays.
				Assert.Equal("Fallo: El host fallo: timeout", menu.Body.text);
				menu.ShowLobby(new List<string> { "Bob  12 ms  (2 controllers)" });
				// Only " controllers" is translated; the name, ping and count stay.
				Assert.Equal("Sala\nBob  12 ms  (2 mandos)", menu.Body.text);
				SystemMenu prompts;
				menu.Menu = prompts = new GameObject("SystemMenu").AddComponent<SystemMenu>();
				prompts.m_prompt = new GameObject("MenuPrompt").AddComponent<MenuPrompt>();
				prompts.m_prompt.m_textTitle = Game.Gui("Title", prompts.m_prompt.gameObject);
				prompts.m_prompt.m_textText = Game.Gui("Text", prompts.m_prompt.gameObject);
				menu.ConfirmCloseLobby();
				// The expected title keeps the underscore ShowPrompt puts in place of a space, but
				// not ShowPrompt's upper case.
				Assert.Equal("Cerrar_sala?", prompts.m_prompt.m_textTitle.GetComponent<TextMesh>().text);
				Assert.Equal("Se desconectara a todos.", prompts.m_prompt.m_textText.GetComponent<TextMesh>().text);
			}
		}

		[Fact]
		public void MessagesAndRosterLinesSplitIntoLiteralParts()
		{
			// Each key maps to its own literal in brackets, so a rendered result shows which parts
			// were matched and which were copied as they are.
			string[] literals = { "Host failed: ", "UDP host failed: ", "Connect failed: ", "lobby creation failed: ", "could not enter lobby (", "Rejected: ", "Host closed the session: ",
				"Hosting (Steam, ", "Friends only", " lobby)", "Hosting (UDP port ", "Joining ", "Crawl Online version mismatch: host has ", ", you have ", ". Use the same version.", "Lost link", " controller" };
			// Load is not called: only the pack is written, and the tests read it straight through
			// LanguagePack.Load with a log callback that does nothing.
			using (Game game = new Game("t-message", "crawlonline-translations.tsv", string.Concat(literals.Select(literal => "@online:" + literal + "\t[" + literal + "]\n"))))
			{
				LanguagePack pack = LanguagePack.Load(Game.Folder, "t-message", _ => {});
				System.Func<string, string> render = source => OnlineText.Find(source).Render(pack);
				// The first five literals are prefixes; each followed by "x" must give the
				// bracketed prefix and then "x".
				foreach (string prefix in literals.Take(5)) Assert.Equal("[" + prefix + "]x", render(OnlineText.Message(prefix + "x")));
				// Prefixes that follow one another are each matched in turn before the remaining
				// "x".
				Assert.Equal("[Rejected: ][Host closed the session: ][Connect failed: ]x", render(OnlineText.Message("Rejected: Host closed the session: Connect failed: x")));
				Assert.Equal("[Hosting (Steam, ][Friends only][ lobby)]", render(OnlineText.Message("Hosting (Steam, Friends only lobby)")));
				// The port number and the closing parenthesis have no key and stay as they are.
				Assert.Equal("[Hosting (UDP port ]7777)", render(OnlineText.Message("Hosting (UDP port 7777)")));
				Assert.Equal("[Joining ]Bob...", render(OnlineText.Message("Joining Bob...")));
				Assert.Equal("[Crawl Online version mismatch: host has ]1.2[, you have ]1.1[. Use the same version.]", render(OnlineText.Message("Crawl Online version mismatch: host has 1.2, you have 1.1. Use the same version.")));
				Assert.Equal("[Lost link]", render(OnlineText.Message("Lost link")));
				Assert.Equal("Ann  5 ms  (1[ controller])", render(OnlineText.Roster("Ann  5 ms  (1 controller)")));
				// A roster line with no matched part is expected to come back as the same string
				// instance.
				Assert.Same("Ann", OnlineText.Roster("Ann"));
			}
		}

		[Fact]
		public void OverlayGivesTranslatedControlsACoveringFontAndReusesItsStyle()
		{
			using (Game game = new Game("zh-Overlay", "crawlonline-translations.tsv", "@online:Not connected\t未连接\n", "x.bundle", "", "fonts.tsv", "CrawlOnlineOverlay\tbundle\tLanguages/zh-Overlay/x.bundle\tassets/ui.ttf\t1\n").Load())
			{
				// These statics outlive a test, so they are reset. With no status and no hosting,
				// DrawWindow takes DrawIdle.
				Online.Status = null;
				Online.Hosting = false;
				Overlay overlay = new GameObject("Overlay").AddComponent<Overlay>();
				// GUI.Shown records each drawn text with its style, in order. Each Draw records
				// four entries (window title, status, idle label, button), so index 6 is the idle
				// label from the second Draw.
				GUI.Shown.Clear();
				overlay.Draw();
				overlay.Draw();
				Assert.Equal(new[] { "Crawl Online", "Status: Offline", "未连接", "Host" }, GUI.Shown.Take(4).Select(shown => shown.Key));
				GUIStyle style = GUI.Shown[2].Value;
				Assert.Equal("assets/ui.ttf", style.font.name);
				Assert.Equal(12, style.fontSize);
				// The style built for the translated label on the first Draw is expected to be
				// reused on the second, not rebuilt.
				Assert.Same(style, GUI.Shown[6].Value);
				// "Host" has no key, so its button is expected to keep the skin's own style.
				Assert.Same(GUI.skin.button, GUI.Shown[3].Value);
			}
		}

		[Fact]
		public void MirroredTextGetsFontFallbackRestoredBeforeEachUpdate()
		{
			// The pack has a font mapping but no translations, so the font is expected to change
			// because of the text's characters alone.
			using (Game game = new Game("zh-Mirror", "x.bundle", "", "fonts.tsv", "CrawlLarge\tbundle\tLanguages/zh-Mirror/x.bundle\tassets/x.ttf\t1\n").Load())
			{
				TextMesh mesh = Game.Text("Puppet", "");
				SceneMirror.Entity entity = new SceneMirror.Entity { Puppet = new SceneMirror.RendererPuppet { TM = mesh } };
				new SceneMirror().ApplyRenderer(entity, "勇者");
				Assert.Equal("勇者", mesh.text);
				Assert.Equal("assets/x.ttf", mesh.font.name);
				// After Latin text, the font is not checked. Destroying the plugin is expected to
				// put CrawlLarge back on the mirrored text.
				new SceneMirror().ApplyRenderer(entity, "Hero");
				Object.Destroy(game.Plugin.gameObject);
				Assert.Equal("CrawlLarge", mesh.font.name);
			}
		}
	}
}
