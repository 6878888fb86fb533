// Stand-in for the game Crawl (its own types, global namespace): the types, fields and methods that the
// plugin patches or reads, each doing plainly what the game does to its text. No gameplay.
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class Singleton<T> : MonoBehaviour where T : Singleton<T>, new()
{
	private static T instance;
	public static T Get { get { return instance ?? (instance = new GameObject(typeof(T).Name).AddComponent<T>()); } }
}

public class SystemUnlocks : Singleton<SystemUnlocks>
{
	public bool m_startTutorial;
	public bool GetStartTutorialHACK() { return m_startTutorial; }
}

public static class SystemTutorial
{
	public static bool s_tutorialAvailable;
	public static bool GetShouldStartTutorial() { return s_tutorialAvailable; }
}

public class GUIText : MonoBehaviour
{
	private void OnEnable() {}
	public void SetText(string text)
	{
		TextWrapper wrapper = GetComponent<TextWrapper>();
		GetComponent<TextMesh>().text = wrapper == null ? text : wrapper.WrapText(text, wrapper.m_width);
	}
	public void SetFontScale(float scale) { GetComponent<TextMesh>().characterSize = scale; }
}

// The game's wrap: whole words by glyph advance.
public class TextWrapper : MonoBehaviour
{
	public TextMesh textMesh;
	public float m_width;
	private void Awake() { textMesh = GetComponent<TextMesh>(); }
	private float Advance(string word)
	{
		float width = 0, scale = textMesh.characterSize * 0.1f * Mathf.Abs(transform.lossyScale.x);
		CharacterInfo info;
		foreach (char ch in word) if (textMesh.font.GetCharacterInfo(ch, out info, textMesh.fontSize, textMesh.fontStyle)) width += info.advance * scale;
		return width;
	}
	public string WrapText(string input, float width)
	{
		StringBuilder result = new StringBuilder();
		float line = 0;
		foreach (string word in input.Split(' '))
		{
			float size = Advance(word);
			if (line > 0 && line + Advance(" ") + size > width) { result.Append('\n'); line = 0; }
			else if (line > 0) { result.Append(' '); line += Advance(" "); }
			result.Append(word);
			line += size;
		}
		return result.ToString();
	}
}

public class MenuTextMenuItemData
{
	public string m_text;
	public string m_message;
}

public class MenuTextMenuItem : MonoBehaviour
{
	private void Start() {}
	public void Initialise(MenuTextMenuItemData data) { GetComponent<GUIText>().SetText(data.m_text); }
}

public class MenuItemTextButton : MonoBehaviour
{
	public string m_text;
	public void Initialise() { GetComponent<TextMesh>().text = m_text; }
}

public class MenuFlashEffect : MonoBehaviour
{
	public bool m_flashing;
	public void StartFlash() { m_flashing = true; }
}

public class MenuStateMachine : MonoBehaviour
{
	public GameObject[] m_states;
	public void SetState(int state) { for (int index = 0; index < m_states.Length; index++) m_states[index].SetActive(index == state); }
}

public class MenuTextMenu : MonoBehaviour
{
	public List<MenuTextMenuItem> m_items = new List<MenuTextMenuItem>();
	public void SetItemString(int index, string text) { m_items[index].GetComponent<GUIText>().SetText(text); }
}

public class MenuOptions : MonoBehaviour
{
	public MenuTextMenu m_menuOptions;
	public void SetItemTextReplayTutorial() { m_menuOptions.SetItemString(4, Singleton<SystemUnlocks>.Get.GetStartTutorialHACK() ? "Replay Tutorial: ON" : "Replay Tutorial: OFF"); }
}

public class MenuLibrary : MonoBehaviour {}
public class MenuDeitySelectPlayer : MonoBehaviour {}

public class MenuPrompt : MonoBehaviour
{
	public GUIText m_textTitle, m_textText;
	public void Initialise(string title, string text) { m_textTitle.SetText(title); m_textText.SetText(text); }
}

public class SystemMenu : MonoBehaviour
{
	public MenuPrompt m_prompt;
	public void ShowPrompt(string title, string text)
	{
		m_prompt.gameObject.SetActive(true);
		m_prompt.Initialise(title.ToUpper().Replace(' ', '_'), text);
	}
}

public class Deity
{
	public string m_name, m_text;
	public string GetName() { return m_name; }
	public string GetText() { return m_text; }
}

public enum ePurchasableType { WEAPON, SPELL, ARTIFACT }

public class PlayerGameData
{
	public Deity m_deity;
	public WeaponData m_weapon;
	public string m_spell;
	public List<PropPurchasable> m_powerups = new List<PropPurchasable>();
	public Deity GetDeity() { return m_deity; }
	public WeaponData GetWeaponData() { return m_weapon; }
	public List<PropPurchasable> GetPowerups() { return m_powerups; }
}

public class Player
{
	public string Name;
	public int Level;
	public PlayerGameData GameData;
}

public static class SystemPlayers
{
	public static readonly Player[] s_players = new Player[4];
	public static int GetMaxPlayers() { return s_players.Length; }
	public static Player GetPlayer(int index) { return s_players[index]; }
}

public class GuiTutorialMessageBox : MonoBehaviour
{
	public GUIText m_textMessage, m_textButton;
	public void SetContent(string text) { m_textMessage.SetText(text); }
	public void ShowButton(string text) { m_textButton.SetText(text); }
}

public class MenuEvolvePlayer : MonoBehaviour
{
	public TextMesh m_textMenuDescription;
	public string m_description;
	public void Initialise() { gameObject.SetActive(true); }
	public void UpdateMenuDescriptionText() { m_textMenuDescription.text = m_description; }
}

public class MenuWin : MonoBehaviour
{
	public bool m_heroWon;
	public TextMesh m_winText, m_bossKillerText;
	private void Start()
	{
		m_bossKillerText.gameObject.SetActive(m_heroWon);
		m_winText.text = m_heroWon ? "THE HERO WINS" : "THE MONSTERS WIN";
	}
}

public class GUIArtifactIcon : MonoBehaviour
{
	public TextMesh m_text;
}

public class GUIHeroStats : MonoBehaviour
{
	public PlayerGameData m_player;
	public TextMesh m_weaponNoSplit, m_weaponSplit1, m_weaponSplit2, m_spell;
	public int m_numArtifacts;
	public List<GUIArtifactIcon> m_artifactIcons = new List<GUIArtifactIcon>();
	public void UpdateText()
	{
		WeaponData weapon = m_player.GetWeaponData();
		m_weaponNoSplit.gameObject.SetActive(weapon.m_prefix == null);
		if (weapon.m_prefix == null) m_weaponNoSplit.text = weapon.GetDisplayName();
		else { m_weaponSplit1.text = weapon.m_prefix; m_weaponSplit2.text = weapon.m_name; }
		m_spell.text = m_player.m_spell;
	}
	public void UpdateArtifactIcons(bool onlyIfCountChanged)
	{
		List<PropPurchasable> artifacts = m_player.GetPowerups().FindAll(powerup => powerup.GetPurchasableType() == ePurchasableType.ARTIFACT);
		if (onlyIfCountChanged && artifacts.Count == m_numArtifacts) return;
		m_numArtifacts = artifacts.Count;
		for (int index = 0; index < artifacts.Count && index < m_artifactIcons.Count; index++)
			m_artifactIcons[index].m_text.text = string.IsNullOrEmpty(artifacts[index].m_displayNameHud) ? artifacts[index].m_displayName : artifacts[index].m_displayNameHud;
	}
}

public class GUIActionIndicator : MonoBehaviour
{
	public TextMesh m_textMesh;
	public void SetText(string text) { m_textMesh.text = text; }
}

public class PropActionable : MonoBehaviour { private void Start() {} }
public class PropPortal : MonoBehaviour { private void Start() {} }
public class PropSign : MonoBehaviour { private void Start() {} }
public class PropStoreTeleporter : MonoBehaviour { private void Start() {} }

public class GUIGame : MonoBehaviour
{
	public GameObject m_killStreak;
	private void Start() {}
	public void ShowKillStreak(int kills)
	{
		m_killStreak.SetActive(true);
		m_killStreak.GetComponent<TextMesh>().text = kills + " KILL STREAK";
	}
}

public class GUIPlayer : MonoBehaviour
{
	public MenuFlashEffect m_favourTallyContainer;
	private void Start() {}
}

public class LevelTitle : MonoBehaviour
{
	public TextMesh m_textLevel, m_textFloor;
	public string m_levelName;
	public int m_floor;
	private void Start()
	{
		m_textLevel.text = m_levelName;
		m_textFloor.text = "FLOOR " + m_floor;
	}
}

// The shop builds its texts with StringBuilder, string.Format and string.Concat, and shows them on the store.
public class WeaponData
{
	public string m_name, m_prefix, m_magic, m_description;
	public int m_damage;
	public string GetDisplayName()
	{
		StringBuilder name = new StringBuilder();
		if (m_prefix != null) { name.Append(m_prefix); name.Append(' '); }
		name.Append(m_name);
		return name.ToString();
	}
	public string GetDescription()
	{
		StringBuilder description = new StringBuilder();
		description.Append(m_description);
		if (m_magic != null) description.AppendFormat("\n{0}: {1}", "Magic", m_magic);
		return description.ToString();
	}
}

public class PropPurchasable : MonoBehaviour
{
	public string m_displayName, m_displayNameHud, m_status;
	public ePurchasableType m_type;
	public WeaponData m_weapon;
	public int m_price;
	public GUIStore m_store;
	public ePurchasableType GetPurchasableType() { return m_type; }
	public void ShowInfoBox()
	{
		string title = m_weapon == null ? m_displayName : m_weapon.GetDisplayName();
		string description = m_weapon == null ? string.Concat(m_status, " ", m_displayName) : m_weapon.GetDescription();
		m_store.Show(title, description, string.Format("{0} gold", m_price));
	}
}

public class GUIStore : MonoBehaviour
{
	public TextMesh m_textTitle, m_textDescription;
	public GUIText m_textPrice;
	public void Show(string title, string description, string price)
	{
		m_textTitle.text = title;
		m_textDescription.text = description;
		m_textPrice.SetText(price);
	}
}

public class GUIStoreStatsDisplay : MonoBehaviour
{
	public TextMesh m_textStats;
	public void Show(WeaponData weapon)
	{
		StringBuilder stats = new StringBuilder();
		stats.Append(weapon.GetDisplayName());
		stats.Append('\n');
		stats.AppendFormat("{0}: {1}", "Damage", weapon.m_damage);
		m_textStats.text = stats.ToString();
	}
}
