using System.Collections.Generic;
using System.IO;
using Xunit;

namespace CrawlLocalization.Tests
{
	public class PackTests
	{
		/// <summary>
		/// Loads the pack by its folder name alone, so the id passed to Load is the last segment of
		/// game.Pack.
		/// </summary>
		private static LanguagePack Load(Game game, List<string> warnings) { return LanguagePack.Load(Game.Folder, Path.GetFileName(game.Pack), warnings.Add); }

		[Fact]
		public void PluginLoadsEveryPackFile()
		{
			using (Game game = new Game("t-pack",
				"translations.tsv", "# comment\nPlay\tJugar\tmain menu\nLine\\\\n\tUno\\nDos\\tTres\\\\\n\nSkip\t@TODO\n",
				"shop-translations.tsv", "{0} gold\t{0} oro\n",
				"tutorial-translations.tsv", "Jump\tSalta\n",
				"x.bundle", "",
				"fonts.tsv", "CrawlLarge\tbundle\tLanguages/t-pack/x.bundle\tassets/x.ttf\t1.5\nCrawlSmall\tsystem\t\tDejaVu Sans\t1\n",
				"language.ini", "Name=Prueba\nFallbackFonts=Noto Sans;DejaVu Sans\n",
				"textmesh-paths.txt", "MainMenu/Title\n").Load())
			{
				LanguagePack pack = game.Plugin.Language;
				string value;
				Assert.True(pack.TryTranslate("Play", out value) && value == "Jugar");
				Assert.True(pack.TryTranslate("Line\\n", out value) && value == "Uno\nDos\tTres\\");
				// The {0} rule from the shop file matches any digits, so 25 is carried into the
				// translation.
				Assert.True(pack.TryTranslate("25 gold", out value) && value == "25 oro");
				// The lookup ignores case, so JUMP finds the Jump row.
				Assert.True(pack.TryTranslate("JUMP", out value) && value == "Salta");
				Assert.False(pack.TryTranslate("Skip", out value));
				Assert.Equal(4, pack.Count);
				Assert.Equal(new[] { "Noto Sans", "DejaVu Sans" }, pack.FallbackFonts);
				Assert.Equal("system", pack.Fonts["CrawlSmall"].Kind);
				// The bundle path in fonts.tsv is relative to the game folder and resolves to a
				// file inside this pack.
				Assert.Equal(Path.Combine(game.Pack, "x.bundle"), pack.Fonts["CrawlLarge"].File);
				Assert.Contains("MainMenu/Title", pack.TextMeshPaths);
				Assert.DoesNotContain("Warning", game.Log.ToString());
			}
		}

		[Fact]
		public void BadLinesAreWarnedWithFileAndLineWhileTheRestLoads()
		{
			using (Game game = new Game("t-bad",
				"translations.tsv", "Play\tJugar\nPLAY\tOtra\nno tab\nBack\\x\tAtrás\nEnd\\\tFin\n{0} gold\t{1} oro\nQuit\tSalir\n",
				"fonts.tsv", "CrawlLarge\tpng\tx\tx\t1\nCrawlSmall\tsystem\t\tDejaVu Sans\t11\nCrawlTiny\tttf\t../../x.ttf\tX\t1\n",
				"language.ini", "Name=X\nColour=red\n"))
			{
				List<string> warnings = new List<string>();
				LanguagePack pack = Load(game, warnings);
				string file = Path.Combine(game.Pack, "translations.tsv"), fonts = Path.Combine(game.Pack, "fonts.tsv");
				// Each rejected row gives exactly one warning in file order: PLAY repeats Play
				// case-insensitively, font scale 11 is above the 0..10 range, and ../../ leaves
				// the plugin folder.
				Assert.Equal(new[] {
					file + ":2: Duplicate source: PLAY",
					file + ":3: Expected source<TAB>translation[<TAB>comment].",
					file + ":4: Unsupported escape sequence.",
					file + ":5: Trailing backslash; escape literal backslashes.",
					file + ":6: Numeric translation must preserve all source placeholders without adding new ones.",
					fonts + ":1: Font kind must be ttf, bundle or system.",
					fonts + ":2: Expected original<TAB>kind<TAB>file<TAB>family/asset<TAB>scale (0..10).",
					fonts + ":3: File must stay inside the plugin folder.",
					Path.Combine(game.Pack, "language.ini") + ":2: Unknown setting: Colour" }, warnings);
				// Only Play and Quit survive, and no font row is valid.
				Assert.Equal(2, pack.Count);
				Assert.Empty(pack.Fonts);
			}
		}

		[Fact]
		public void NumericRulesMatchDigitsAndRepeatedPlaceholders()
		{
			using (Game game = new Game("t-numeric", "translations.tsv", "{0} of {1}\t{1} de {0}\n{0}x{0}\t{0} al cuadrado\n@shop.il:{0} gold\t{0} oro\n"))
			{
				LanguagePack pack = Load(game, new List<string>());
				string value;
				// Placeholders can be reordered: 3 fills {0} and 12 fills {1}.
				Assert.True(pack.TryTranslate("3 of 12", out value) && value == "12 de 3");
				Assert.True(pack.TryTranslate("7x7", out value) && value == "7 al cuadrado");
				// A repeated {0} must hold the same number both times, so 7x8 fails.
				Assert.False(pack.TryTranslate("7x8", out value));
				// Placeholders match digits only, so a letter does not fill {0}.
				Assert.False(pack.TryTranslate("a of 1", out value));
				// The tagged @shop.il rule is not used for plain lookups, although its literal key
				// still translates.
				Assert.False(pack.TryTranslate("3 gold", out value));
				Assert.True(pack.TryTranslate("@shop.il:{0} gold", out value) && value == "{0} oro");
			}
		}

		[Fact]
		public void IdsAreNormalisedAndEnglishKeepsTheOriginal()
		{
			Assert.Equal("zh-Hans", LanguagePack.NormalizeId(" zh-cn "));
			Assert.Equal("zh-Hant", LanguagePack.NormalizeId("ZH-TW"));
			// An id holding a path separator falls back to English.
			Assert.Equal("en", LanguagePack.NormalizeId("../zh-Hans"));
			Assert.Equal("en", LanguagePack.NormalizeId(null));
			// Underscore ids keep their case and are not mapped.
			Assert.Equal("pt_BR", LanguagePack.NormalizeId("pt_BR"));
			List<string> warnings = new List<string>();
			// English normalises to en and loads no rows and no warnings, so original text is
			// kept.
			LanguagePack english = LanguagePack.Load(Game.Folder, "EN", warnings.Add);
			Assert.Equal("en", english.Id);
			Assert.Equal(0, english.Count);
			Assert.Empty(warnings);
			// A game configured with an escaping id runs as English and leaves menu items
			// untouched.
			using (Game game = new Game("../../escape").Load())
			{
				Assert.Equal("en", game.Plugin.Language.Id);
				Assert.Equal("Play", Game.Item("Play").text);
			}
		}
	}
}
