/*
 * Test harness that loads the plugin the way a test needs it. The constructor redirects the
 * console into Log, writes the given pack files, and writes the BepInEx config naming the
 * language. Load then adds the Plugin and runs one frame, so a Game must be constructed before
 * Load and disposed after each test. Dispose destroys the scene's root objects, restores the
 * console and deletes a pack it wrote. The static helpers build TextMesh objects, wrapped GUIText
 * labels and menu items as the game sets them up. Parallel runs are turned off because all tests
 * share the console, the config file, the pack folders and static game state.
 */
using System;
using System.IO;
using CrawlLocalization;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CrawlLocalization.Tests
{
	// The plugin loaded as BepInEx loads it, with a language pack of the test's own, and the console captured.
	internal sealed class Game : IDisposable
	{
		/// <summary>
		/// Packs are looked up under Languages inside this folder, next to the plugin assembly.
		/// </summary>
		internal static readonly string Folder = Path.GetDirectoryName(typeof(Plugin).Assembly.Location);
		/// <summary>
		/// Resolved against the working directory once, when the class is first used.
		/// </summary>
		internal static readonly string Config = Path.GetFullPath("BepInEx/config/crawl.localization.cfg");
		internal readonly StringWriter Log = new StringWriter();
		private readonly TextWriter console = Console.Out;
		internal Plugin Plugin;
		internal readonly string Pack;
		/// <summary>
		/// Only a pack this Game wrote is deleted, so the shipped packs survive.
		/// </summary>
		private readonly bool written;

		/// <summary>
		/// files holds alternating names and contents. The loop condition skips a trailing odd
		/// entry, so ("a.tsv", "x", "b") writes only a.tsv.
		/// </summary>
		internal Game(string language, params string[] files)
		{
			// Redirected first so everything the plugin logs during Load lands in Log.
			Console.SetOut(Log);
			Pack = Path.Combine(Folder, "Languages", language);
			written = files.Length > 0;
			if (written) Directory.CreateDirectory(Pack);
			for (int index = 0; index + 1 < files.Length; index += 2) File.WriteAllText(Path.Combine(Pack, files[index]), files[index + 1]);
			Configure(language, "F8");
		}

		internal static void Configure(string language, string key)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(Config));
			// Overwrites the whole file, so the last Game constructed decides the language read by
			// the next Load.
			File.WriteAllText(Config, "[General]\nLanguage = " + language + "\nReloadKey = " + key + "\n");
		}

		internal Game Load()
		{
			// Returns this so a test can write new Game(...).Load() directly in a using statement.
			Plugin = new GameObject("BepInEx_Manager").AddComponent<Plugin>();
			Frame.Run();
			return this;
		}

		/// <summary>
		/// The renderer is given the font's material, as the game's text objects have. CrawlLarge
		/// is the default because the fonts.tsv rows in these tests map that font.
		/// </summary>
		internal static TextMesh Text(string name, string text, GameObject parent = null, string font = "CrawlLarge")
		{
			GameObject obj = new GameObject(name);
			if (parent != null) obj.transform.parent = parent.transform;
			TextMesh mesh = obj.AddComponent<TextMesh>();
			mesh.text = text;
			mesh.font = new Font(font);
			obj.AddComponent<MeshRenderer>().sharedMaterial = mesh.font.material;
			return mesh;
		}

		/// <summary>
		/// The TextWrapper is added only for a positive width, so SetText wraps at that width only
		/// when one was asked for.
		/// </summary>
		internal static GUIText Gui(string name, GameObject parent, float wrap = 0)
		{
			TextMesh mesh = Text(name, null, parent);
			if (wrap > 0) mesh.gameObject.AddComponent<TextWrapper>().m_width = wrap;
			return mesh.gameObject.AddComponent<GUIText>();
		}

		/// <summary>
		/// Builds a menu item the way the game does: Initialise puts the text in through
		/// GUIText.SetText. The message is passed along because whether an item is translated can
		/// depend on it.
		/// </summary>
		internal static TextMesh Item(string text, string message = null)
		{
			TextMesh mesh = Text("MenuItem", null);
			mesh.gameObject.AddComponent<GUIText>();
			mesh.gameObject.AddComponent<MenuTextMenuItem>().Initialise(new MenuTextMenuItemData { m_text = text, m_message = message });
			return mesh;
		}

		public void Dispose()
		{
			// Destroys only the roots of the first scene.
			foreach (GameObject obj in SceneManager.GetSceneAt(0).GetRootGameObjects()) UnityEngine.Object.Destroy(obj);
			Console.SetOut(console);
			if (written) Directory.Delete(Pack, true);
		}
	}
}
