/*
 * Covers text placed in scenes and wrapped text. Labels named in textmesh-paths.txt are translated
 * when a menu state changes, when their object is enabled and again when their text later changes;
 * paths match after the (Clone) suffix is dropped and with a join-player wildcard. The Chinese
 * helper adds a wide bundle font, and Chinese text then wraps by glyph advance with punctuation,
 * bracket, line-break and rich-text tag rules, while other text wraps by words.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace CrawlLocalization.Tests
{
	public class SceneTextTests
	{
		private const string Paths = "textmesh-paths.txt";

		[Fact]
		public void StaticSceneTextIsTranslatedOnStateChangeAndEnableAndFollowed()
		{
			using (Game game = new Game("t-scene", "translations.tsv", "Options\tOpciones\nQuit\tSalir\nJoin\tUnirse\n", Paths, "Main/Title\nMenuJoinPlayer*/Join\n").Load())
			{
				// The (Clone) suffix on Main lets it match the Main/Title path.
				GameObject menus = new GameObject("Menus"), main = new GameObject("Main(Clone)");
				main.transform.parent = menus.transform;
				main.SetActive(false);
				TextMesh title = Game.Text("Title", "Options", main);
				menus.AddComponent<MenuStateMachine>().m_states = new[] { main };
				menus.GetComponent<MenuStateMachine>().SetState(0);
				Assert.Equal("Opciones", title.text);
				title.text = "Quit";
				// Text set after the first translation is translated again on the next frame.
				Frame.Run();
				Assert.Equal("Salir", title.text);
				GameObject player = new GameObject("MenuJoinPlayer3");
				player.SetActive(false);
				GUIText join = Game.Gui("Join", player);
				join.GetComponent<TextMesh>().text = "Join";
				// Enabling the parent translates a label below a numbered join player.
				player.SetActive(true);
				Assert.Equal("Unirse", join.GetComponent<TextMesh>().text);
			}
		}

		[Fact]
		public void PathsMatchWithoutCloneAndWithAnyJoinPlayer()
		{
			HashSet<string> paths = new HashSet<string> { "Main/Title", "MenuJoinPlayer*/Join" };
			// Matching runs on whole trailing segments, so a longer prefix is fine but
			// SubMain/Title and a deeper child are not.
			Assert.True(MenuTextPolicy.MatchesPath(paths, "Menus(Clone)/Main(Clone)/Title"));
			Assert.True(MenuTextPolicy.MatchesPath(paths, "Main/Title"));
			Assert.True(MenuTextPolicy.MatchesPath(paths, "Lobby/MenuJoinPlayer4/Join"));
			// The wildcard accepts player 4 but not 5.
			Assert.False(MenuTextPolicy.MatchesPath(paths, "Lobby/MenuJoinPlayer5/Join"));
			Assert.False(MenuTextPolicy.MatchesPath(paths, "Menus/SubMain/Title"));
			Assert.False(MenuTextPolicy.MatchesPath(paths, "Main/Title/Shadow"));
		}

		[Fact]
		public void ReplayTutorialItemShowsItsThreeStatesTranslated()
		{
			using (Game game = new Game("t-replay", "translations.tsv", "Replay Tutorial: ON (unavailable)\tRepetir tutorial: SI (no disponible)\n").Load())
			{
				MenuOptions options = new GameObject("Options").AddComponent<MenuOptions>();
				options.m_menuOptions = options.gameObject.AddComponent<MenuTextMenu>();
				// SetItemTextReplayTutorial writes to the fifth item, index 4.
				for (int index = 0; index < 5; index++) options.m_menuOptions.m_items.Add(Game.Item("Item").GetComponent<MenuTextMenuItem>());
				TextMesh item = options.m_menuOptions.m_items[4].GetComponent<TextMesh>();
				SystemUnlocks.Get.m_startTutorial = true;
				SystemTutorial.s_tutorialAvailable = false;
				options.SetItemTextReplayTutorial();
				Assert.Equal("Repetir tutorial: SI (no disponible)", item.text);
				SystemTutorial.s_tutorialAvailable = true;
				options.SetItemTextReplayTutorial();
				// Only the unavailable ON state has a pack row, so the other two states stay in
				// English.
				Assert.Equal("Replay Tutorial: ON", item.text);
				SystemUnlocks.Get.m_startTutorial = false;
				options.SetItemTextReplayTutorial();
				Assert.Equal("Replay Tutorial: OFF", item.text);
			}
		}

		/// <summary>
		/// NUL-separated pairs of file name and content for Game: an empty bundle and a fonts row
		/// whose id is filled in by string.Format, with scale 10.
		/// </summary>
		private const string Wide = "x.bundle\0\0fonts.tsv\0CrawlLarge\tbundle\tLanguages/{0}/x.bundle\tassets/x.ttf\t10\n";

		private static Game Chinese(string id, string translations, string paths = "")
		{
			// Paths content defaults to empty, so scene matching is off unless a test passes
			// paths.
			List<string> files = new List<string> { "translations.tsv", translations, Paths, paths };
			files.AddRange(string.Format(Wide, id).Split('\0'));
			return new Game(id, files.ToArray()).Load();
		}

		[Fact]
		public void ChineseMenuTextWrapsByGlyphAdvanceAndOtherTextByWords()
		{
			using (Game game = Chinese("zh-Wrap", "Read the book.\t读这本书。\n", "Library/Text\n"))
			{
				GameObject library = new GameObject("Library");
				library.AddComponent<MenuLibrary>();
				GUIText text = Game.Gui("Text", library, 50);
				text.SetText("Read the book.");
				// Width 50 fits three glyphs here, and the full stop stays with 书 instead of
				// starting a line.
				Assert.Equal("读这本\n书。", text.GetComponent<TextMesh>().text);
				text.GetComponent<TextWrapper>().m_width = 8;
				// At width 8 the same label wraps English at the space.
				text.SetText("Read more books");
				Assert.Equal("Read more\nbooks", text.GetComponent<TextMesh>().text);
			}
		}

		[Fact]
		public void WrapKeepsPunctuationBracketsBreaksAndMeasuresTags()
		{
			System.Func<char, float> one = c => 1;
			// With every glyph one unit wide and width 3, 。 cannot open a line, so 三 moves down
			// with it.
			Assert.Equal("一二\n三。四", ChineseTextWrapper.Wrap("一二三。四", 3, one));
			// An opening bracket moves down with its contents rather than ending a line.
			Assert.Equal("一二\n（三）", ChineseTextWrapper.Wrap("一二（三）", 3, one));
			// \r\n counts as one break and comes out as \n.
			Assert.Equal("一\n二三四\n五", ChineseTextWrapper.Wrap("一\r\n二三四五", 3, one));
			TextMesh mesh = Game.Text("Tag", "", null);
			mesh.font = Font.CreateDynamicFontFromOSFont("Any", 32);
			mesh.fontSize = 10;
			mesh.characterSize = 10;
			TutorialTextMetrics metrics = new TutorialTextMetrics(mesh);
			// Characters are measured by the mesh's font metrics and the size and quad tags by
			// TagWidth; other tags add no width, and breaks may fall inside a size span.
			Assert.Equal("<b>一</b><size=20>二\n三</size><i>四</i>\n<quad size=15>五", ChineseTextWrapper.Wrap("<b>一</b><size=20>二三</size><i>四</i><quad size=15>五", 30, metrics.Advance, metrics.TagWidth));
			Object.Destroy(mesh.gameObject);
		}

		[Fact]
		public void TutorialBoxTextsAreTranslatedAndWrapped()
		{
			using (Game game = Chinese("zh-Tut", "Jump over the pit.\t跳过坑。\nGot it\t明白\n"))
			{
				GuiTutorialMessageBox box = new GameObject("Tutorial").AddComponent<GuiTutorialMessageBox>();
				box.m_textMessage = Game.Gui("Message", box.gameObject, 40);
				box.m_textButton = Game.Gui("Button", box.gameObject);
				box.SetContent("Jump over the pit.");
				box.ShowButton("Got it");
				// The message wraps at width 40 and the button text is only translated.
				Assert.Equal("跳过\n坑。", box.m_textMessage.GetComponent<TextMesh>().text);
				Assert.Equal("明白", box.m_textButton.GetComponent<TextMesh>().text);
			}
		}
	}
}
