/*
 * Checks one main-menu item under a bundle-mapped font. It expects the translation to be shown,
 * the font and character size to follow the mapping, the translation to stay when the game
 * rewrites the text, and translation to depend on the item's message.
 */
using UnityEngine;
using Xunit;

namespace CrawlLocalization.Tests
{
	public class MenuTests
	{
		[Fact]
		public void MenuItemShowsTranslationInCoveringFontScaledAndRefreshed()
		{
			using (Game game = new Game("t-menu", "translations.tsv", "Play\tJügen\nOptions\tOpciones\n", "x.bundle", "", "fonts.tsv", "CrawlLarge\tbundle\tLanguages/t-menu/x.bundle\tassets/x.ttf\t1.5\n").Load())
			{
				TextMesh item = Game.Item("Play");
				Assert.Equal("Jügen", item.text);
				Assert.Equal("assets/x.ttf", item.font.name);
				Assert.Equal(1.5f, item.characterSize);
				// Expected 3 is the game's scale 2 times the mapping factor 1.5.
				item.GetComponent<GUIText>().SetFontScale(2);
				Assert.Equal(3f, item.characterSize);
				item.gameObject.AddComponent<MenuItemTextButton>().m_text = "Play";
				item.GetComponent<MenuItemTextButton>().Initialise();
				Assert.Equal("Jügen", item.text);
				// The English text is put back by hand, and starting the flash is expected to
				// restore the translation.
				item.text = "Play";
				item.gameObject.AddComponent<MenuFlashEffect>().StartFlash();
				Assert.Equal("Jügen", item.text);
				// The same text is expected to stay English under the name and character select
				// messages and to be translated under the options message.
				Assert.Equal("Options", Game.Item("Options", "MsgNameSelect").text);
				Assert.Equal("Options", Game.Item("Options", "MsgCharSelect").text);
				Assert.Equal("Opciones", Game.Item("Options", "MsgOptions").text);
			}
		}
	}
}
