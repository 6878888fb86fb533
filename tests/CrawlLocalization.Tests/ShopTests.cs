/*
 * Checks shop text translation, where ShopText.Capture splits a game string into tagged parts and
 * each part must have a row. GUIStore titles, descriptions, prices and stats are built from
 * WeaponData and PropPurchasable and are expected fully translated; a name with any part missing
 * translates to null, and English gives null too.
 */
using UnityEngine;
using Xunit;

namespace CrawlLocalization.Tests
{
	public class ShopTests
	{
		/// <summary>
		/// Tags mark the part kind: prefix, stat, magic, price line, status and magic-name.
		/// </summary>
		private const string Pack = "@shop.prefix:Flaming\tLlameante\nSword\tEspada\nA sharp blade.\tUna hoja afilada.\n@shop.stat:Magic\tMagia\n@shop.magic:Fire\tFuego\n" +
			"@shop.il:{0} gold\t{0} oro\n@shop.stat:Damage\tDano\n@shop.status:Cursed\tMaldito\nAmulet\tAmuleto\n@shop.magic-name:Ice\tHielo\n";

		private static GUIStore Store()
		{
			GUIStore store = new GameObject("Store").AddComponent<GUIStore>();
			store.m_textTitle = Game.Text("Title", "", store.gameObject);
			store.m_textDescription = Game.Text("Description", "", store.gameObject);
			store.m_textPrice = Game.Gui("Price", store.gameObject);
			return store;
		}

		[Fact]
		public void StoreShowsShopTextsTranslatedPartByPart()
		{
			using (Game game = new Game("t-shop", "shop-translations.tsv", Pack).Load())
			{
				GUIStore store = Store();
				WeaponData sword = new WeaponData { m_prefix = "Flaming", m_name = "Sword", m_description = "A sharp blade", m_magic = "Fire", m_damage = 12 };
				PropPurchasable prop = new GameObject("Prop").AddComponent<PropPurchasable>();
				prop.m_store = store;
				prop.m_weapon = sword;
				prop.m_price = 25;
				prop.ShowInfoBox();
				Assert.Equal("Llameante Espada", store.m_textTitle.text);
				// The magic line is built as a stat label plus a magic value, each translated on
				// its own.
				Assert.Equal("Una hoja afilada.\nMagia: Fuego", store.m_textDescription.text);
				Assert.Equal("25 oro", store.m_textPrice.GetComponent<TextMesh>().text);
				GUIStoreStatsDisplay stats = store.gameObject.AddComponent<GUIStoreStatsDisplay>();
				stats.m_textStats = Game.Text("Stats", "", store.gameObject);
				stats.Show(sword);
				// The stats text repeats the translated name and adds the damage stat.
				Assert.Equal("Llameante Espada\nDano: 12", stats.m_textStats.text);
				prop.m_weapon = null;
				prop.m_status = "Cursed";
				prop.m_displayName = "Amulet";
				prop.ShowInfoBox();
				Assert.Equal("Amuleto", store.m_textTitle.text);
				// With no weapon, status and display name are combined into the description.
				Assert.Equal("Maldito Amuleto", store.m_textDescription.text);
			}
		}

		[Fact]
		public void RecipesNeedEveryLetteredPart()
		{
			WeaponData sword = new WeaponData { m_prefix = "Rusty", m_name = "Sword", m_description = "A sharp blade.", m_magic = "Ice" };
			using (Game game = new Game("t-recipe", "shop-translations.tsv", Pack + "Ice Sword\tEspada de hielo\n").Load())
			{
				LanguagePack pack = game.Plugin.Language;
				// Rusty has no prefix row, so the whole name gives null rather than a
				// half-translated name.
				Assert.Null(ShopText.Capture(sword.GetDisplayName()).Translate(pack));
				Assert.Equal("Una hoja afilada.\nMagia: Hielo", ShopText.Capture(sword.GetDescription()).Translate(pack));
				sword.m_prefix = "Ice";
				// A row for the full phrase Ice Sword is used for that prefix and name pair.
				Assert.Equal("Espada de hielo", ShopText.Capture(sword.GetDisplayName()).Translate(pack));
				sword.m_name = "Axe";
				Assert.Null(ShopText.Capture(sword.GetDisplayName()).Translate(pack));
				// The first part is translated as a magic name, and the separator and number pass
				// through.
				Assert.Equal("Hielo 7 - 8", ShopText.Capture(ShopText.ConcatThree("Ice", " 7 - ", "8")).Translate(pack));
				// No row exists for {0} coins, so the formatted text is not translated.
				Assert.Null(ShopText.Capture(ShopText.FormatOne("{0} coins", 3)).Translate(pack));
				Assert.Null(ShopText.Capture("Sword").Translate(LanguagePack.Load(Game.Folder, "en", _ => {})));
			}
		}
	}
}
