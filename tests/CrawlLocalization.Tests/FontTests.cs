/*
 * Checks how the plugin picks and sizes a font for translated menu text. It covers the shipped
 * zh-Hans pack falling back to an installed system font, system and bundle rows in fonts.tsv with
 * their factors, a combined bundle in the Fonts folder, a translation no font can show, and point
 * filtering of the glyph atlas. Each test writes its own pack or uses the shipped one, loads the
 * plugin through Game, builds a menu item with Game.Item, and reads back text, font name, sizes
 * and log lines.
 */
using System.IO;
using UnityEngine;
using Xunit;

namespace CrawlLocalization.Tests
{
	public class FontTests
	{
		/// <summary>
		/// Name of the translation table in every pack these tests write; the shipped pack is read
		/// as it is.
		/// </summary>
		private const string Pack = "translations.tsv";

		[Fact]
		public void ShippedPackShowsChineseInFallbackFont()
		{
			// No files are passed, so nothing is written and Dispose leaves the shipped pack in
			// place. The test expects the failed load of one system font to be logged, and an
			// installed font to take over at size 32 and character size 0.5.
			using (Game game = new Game("zh-Hans").Load())
			{
				TextMesh item = Game.Item("Play");
				Assert.Equal("开始游戏", item.text);
				Assert.Equal("WenQuanYi Micro Hei", item.font.name);
				Assert.Equal(32, item.fontSize);
				Assert.Equal(0.5f, item.characterSize);
				Assert.Contains("Font load failed [system||Microsoft YaHei]: System font is not installed: Microsoft YaHei", game.Log.ToString());
			}
		}

		[Fact]
		public void SystemMappingIsScaledByHeightAndRuleFactor()
		{
			// A fonts.tsv row has tab-separated columns: game font, kind, path (empty for a system
			// font), font name and factor. Here the factor is 3, and the expected character size
			// is 1.5.
			using (Game game = new Game("t-system", Pack, "Play\t开始\n", "fonts.tsv", "CrawlLarge\tsystem\t\tWenQuanYi Micro Hei\t3\n").Load())
			{
				TextMesh item = Game.Item("Play");
				Assert.Equal("开始", item.text);
				Assert.Equal("WenQuanYi Micro Hei", item.font.name);
				Assert.Equal(1.5f, item.characterSize);
			}
		}

		[Fact]
		public void BundleMappingSamplesHanTextLarger()
		{
			// The bundle file is written empty. Han text is expected at size 160 with character
			// size 0.15, and Latin text at size 16 with character size 1.5. Both products are 24
			// (160 × 0.15 and 16 × 1.5), so both scripts come out at the same shown height while
			// the Han glyphs are sampled ten times larger.
			using (Game game = new Game("zh-Test", Pack, "Play\t开始\nQuit\tQuit!\n", "x.bundle", "", "fonts.tsv", "CrawlLarge\tbundle\tLanguages/zh-Test/x.bundle\tassets/x.ttf\t1.5\n").Load())
			{
				TextMesh item = Game.Item("Play");
				Assert.Equal(160, item.fontSize);
				// Compared to five decimals because 0.15 has no exact float value.
				Assert.Equal(0.15f, item.characterSize, 5);
				TextMesh latin = Game.Item("Quit");
				Assert.Equal("Quit!", latin.text);
				Assert.Equal(16, latin.fontSize);
				Assert.Equal(1.5f, latin.characterSize);
			}
		}

		[Fact]
		public void CombinedBundleServesCrawlFontsAndUntranslatedText()
		{
			// The combined bundle sits in the Fonts folder beside the plugin assembly, outside the
			// pack folder, so Dispose does not remove it and the finally block must.
			string bundle = Path.Combine(Game.Folder, "Fonts", "crawl-combined.bundle");
			Directory.CreateDirectory(Path.GetDirectoryName(bundle));
			File.WriteAllText(bundle, "");
			try
			{
				// This pack has no fonts.tsv, so the font is expected to come from the combined
				// bundle, under the name of the CrawlLarge asset inside it.
				using (Game game = new Game("zh-Test", Pack, "Play\t开始\n").Load())
				{
					TextMesh item = Game.Item("Play");
					Assert.Equal("assets/fonts/crawllarge.ttf", item.font.name);
					Assert.Equal(160, item.fontSize);
					// Three HUD texts: Han in CrawlLarge, Latin in CrawlLarge, and Han in Arial.
					// After the Level scene loads, only the first is expected to switch font; the
					// Latin text and the Arial text keep their own fonts.
					TextMesh name = Game.Text("Name", "勇者", new GameObject("Hud"));
					TextMesh plain = Game.Text("Name", "Hero", new GameObject("Hud"));
					TextMesh other = Game.Text("Name", "勇者", new GameObject("Hud"), "Arial");
					UnityEngine.SceneManagement.SceneManager.LoadScene("Level");
					Assert.Equal("勇者", name.text);
					Assert.Equal("assets/fonts/crawllarge.ttf", name.font.name);
					Assert.Equal("CrawlLarge", plain.font.name);
					Assert.Equal("Arial", other.font.name);
				}
			}
			finally { File.Delete(bundle); }
		}

		[Fact]
		public void WithoutCoveringFontTheOriginalStaysWithWarnings()
		{
			// The mapped private TTF fails and the fallback named in language.ini is not
			// installed. The test expects each failure to be logged, and the English text and
			// original font to stay, since showing the translation in a font without its glyphs is
			// refused.
			using (Game game = new Game("t-nofont", Pack, "Play\t开始\n", "fonts.tsv", "CrawlLarge\tttf\tx.ttf\tX Sans\t1\n", "language.ini", "FallbackFonts=No Such Font\n").Load())
			{
				TextMesh item = Game.Item("Play");
				Assert.Equal("Play", item.text);
				Assert.Equal("CrawlLarge", item.font.name);
				string log = game.Log.ToString();
				Assert.Contains("Font load failed [ttf|" + Path.Combine(Game.Folder, "x.ttf") + "|X Sans]: Private TTF loading requires Windows. Use a compatible bundle on other platforms.", log);
				Assert.Contains("Mapped font unavailable or missing glyphs: X Sans; trying original/system fonts.", log);
				Assert.Contains("System font is not installed: No Such Font", log);
				Assert.Contains("[Warning:Crawl Localization] No font covers translation: 开始; retaining original menu text.", log);
			}
		}

		[Fact]
		public void AtlasIsPointFilteredAfterTextureRebuilt()
		{
			// Asking the font for more characters can rebuild its atlas. After that, the
			// renderer's material is expected to hold the font's current texture, and that texture
			// is expected to use point filtering.
			using (Game game = new Game("zh-Hans").Load())
			{
				TextMesh item = Game.Item("Play");
				Material material = item.GetComponent<Renderer>().sharedMaterial;
				item.font.RequestCharactersInTexture("退出", 32, FontStyle.Normal);
				Assert.Same(item.font.material.mainTexture, material.mainTexture);
				Assert.Equal(FilterMode.Point, material.mainTexture.filterMode);
			}
		}
	}
}
