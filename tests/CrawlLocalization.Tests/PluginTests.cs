/*
 * Drives the plugin through its lifetime inside a simulated game: loading applies Harmony patches
 * and translates labels already in the scene, later scenes are rescanned, the reload key rereads
 * config and pack, and destroying the plugin removes every patch and restores labels and fonts.
 * Frame.Run simulates one frame, optionally with a key held, so key handling is only checked
 * through it.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace CrawlLocalization.Tests
{
	public class PluginTests
	{
		[Fact]
		public void LoadBindsConfigAppliesPatchesAndScansScenes()
		{
			using (Game game = new Game("t-load", "translations.tsv", "Play\tJugar\nQuit\tSalir\n", "textmesh-paths.txt", "MainMenu/Title\n"))
			{
				// This label exists before Load, so only the initial scene scan can translate it.
				TextMesh before = Game.Text("Title", "Play", new GameObject("MainMenu"));
				game.Load();
				Assert.Contains("[Info   :Crawl Localization] Language=t-load; menu translations=2; font mappings=0", game.Log.ToString());
				// The count covers all methods patched in the game's assembly, so adding or
				// removing a patch changes it.
				Assert.Equal(33, Harmony.GetAllPatchedMethods().Count(method => method.DeclaringType.Assembly == typeof(GUIText).Assembly));
				Assert.Equal("Jugar", before.text);
				TextMesh later = Game.Text("Title", "Quit", new GameObject("MainMenu"));
				// The label created after loading is picked up when a new scene loads.
				SceneManager.LoadScene("Level");
				Assert.Equal("Salir", later.text);
				Object.Destroy(game.Plugin.gameObject);
				File.Delete(Game.Config);
				// With the config file deleted, loading again writes defaults of zh-Hans and F8.
				game.Load();
				Assert.Contains("Language = zh-Hans", File.ReadAllText(Game.Config));
				Assert.Contains("ReloadKey = F8", File.ReadAllText(Game.Config));
			}
		}

		[Fact]
		public void ReloadKeyReadsConfigAndPackAgainAndRefreshesLabels()
		{
			using (Game game = new Game("t-reload", "translations.tsv", "Play\tJugar\n"))
			{
				TextMesh title = Game.Text("Title", "Quit", new GameObject("MainMenu"));
				game.Load();
				TextMesh item = Game.Item("Play");
				Assert.Equal("Jugar", item.text);
				File.WriteAllText(Path.Combine(game.Pack, "translations.tsv"), "Play\tJouer\nQuit\tQuitter\n");
				File.WriteAllText(Path.Combine(game.Pack, "textmesh-paths.txt"), "MainMenu/Title\n");
				// A frame without the key leaves the old translation even though the files changed
				// on disk.
				Frame.Run();
				Assert.Equal("Jugar", item.text);
				Frame.Run(KeyCode.F8);
				Assert.Equal("Jouer", item.text);
				Assert.Equal("Quitter", title.text);
				// The next reload applies English and binds the key to None.
				Game.Configure("en", "None");
				Frame.Run(KeyCode.F8);
				Assert.Equal("Play", item.text);
				Game.Configure("t-reload", "F8");
				// F8 no longer triggers a reload after the key was set to None, so the new config
				// is not read and the item stays English.
				Frame.Run(KeyCode.F8);
				Assert.Equal("Play", item.text);
			}
		}

		[Fact]
		public void UnloadRemovesPatchesAndRestoresLabels()
		{
			using (Game game = new Game("t-unload", "translations.tsv", "Play\tJügen\n", "x.bundle", "", "fonts.tsv", "CrawlLarge\tbundle\tLanguages/t-unload/x.bundle\tassets/x.ttf\t1.5\n"))
			{
				game.Load();
				TextMesh item = Game.Item("Play");
				Assert.Equal("Jügen", item.text);
				Assert.Equal("assets/x.ttf", item.font.name);
				// Width 4 makes the game wrap Play again onto two lines once untranslated.
				GUIText wrapped = Game.Gui("MenuItem", null, 4);
				wrapped.gameObject.AddComponent<MenuTextMenuItem>();
				wrapped.SetText("Play again");
				// A bundle font gives the item its own material, which must be put back on unload.
				Assert.NotSame(item.font.material, item.GetComponent<Renderer>().sharedMaterial);
				Object.Destroy(game.Plugin.gameObject);
				Assert.DoesNotContain(Harmony.GetAllPatchedMethods(), method => Harmony.GetPatchInfo(method).Owners.Contains(Plugin.Id));
				Assert.Equal("Play", item.text);
				Assert.Equal("Play\nagain", wrapped.GetComponent<TextMesh>().text);
				Assert.Equal("CrawlLarge", item.font.name);
				// Font size 0 and character size 1 are the values expected after the mapped font
				// is undone.
				Assert.Equal(0, item.fontSize);
				Assert.Equal(1, item.characterSize);
				Assert.Same(item.font.material, item.GetComponent<Renderer>().sharedMaterial);
				Assert.Null(item.GetComponent<LocalizedMenuLabel>());
				// After unload, newly initialised items are no longer translated.
				item.GetComponent<MenuTextMenuItem>().Initialise(new MenuTextMenuItemData { m_text = "Play" });
				Assert.Equal("Play", item.text);
			}
		}
	}
}
