// Stand-in for the Crawl Online mod: its menu, IMGUI overlay and scene mirror put plain text of their own
// on TextMeshes and IMGUI controls, built from their inputs. No networking.
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace CrawlOnline
{
	public static class Online
	{
		public static string LastError, Status;
		public static bool Hosting;
	}
}

namespace CrawlOnline.Net
{
	public class LobbyEntry
	{
		public string Name, State;
	}

	public class LobbyBrowser
	{
		public string Error;
	}

	public static class SteamLobby
	{
		public static string TypeName(int type) { return type == 0 ? "Public" : type == 1 ? "Friends only" : "Private"; }
	}
}

namespace CrawlOnline.UI
{
	using CrawlOnline.Net;

	public class OnlineMenu : MonoBehaviour
	{
		public TextMesh Title, Body;
		public LobbyBrowser Browser = new LobbyBrowser();
		public SystemMenu Menu;
		public string ItemText(string name, bool on) { return string.Concat(name, ": ", on ? "On" : "Off"); }
		public void ShowPlayOnline()
		{
			Title.text = "Play Online";
			Body.text = string.Concat("Host game", "\n", ItemText("Voice chat", true));
		}
		public void ShowHostType(int type)
		{
			Title.text = "Host type";
			Body.text = string.Concat("Lobby: ", SteamLobby.TypeName(type));
		}
		public void ShowServerList()
		{
			Title.text = "Server list";
			Body.text = Browser.Error ?? "Searching...";
		}
		public void ShowServerListResults(List<LobbyEntry> entries)
		{
			StringBuilder text = new StringBuilder();
			foreach (LobbyEntry entry in entries) { text.Append(LobbyText(entry)); text.Append('\n'); }
			Body.text = text.ToString();
		}
		public string LobbyText(LobbyEntry entry) { return string.Concat(entry.Name, " (", entry.State, ")"); }
		public void JoinEntry(LobbyEntry entry)
		{
			Online.Status = string.Concat("Joining ", entry.Name, "...");
			UpdatePanel();
		}
		public void ShowLobby(List<string> roster)
		{
			StringBuilder text = new StringBuilder();
			text.Append("Lobby");
			foreach (string line in roster) { text.Append('\n'); text.Append(line); }
			Body.text = text.ToString();
		}
		public void ConfirmCloseLobby() { Menu.ShowPrompt("Close lobby?", "All players will be disconnected."); }
		public void ShowError(string message) { Body.text = string.Concat("Error: ", message); }
		public void UpdatePanel() { Body.text = Online.LastError ?? Online.Status; }
	}

	public class Overlay : MonoBehaviour
	{
		public bool Open;
		public string StatusLine() { return string.Concat("Status: ", Online.Status ?? "Offline"); }
		public void Draw() { GUILayout.Window(7, new Rect(10, 10, 300, 200), DrawWindow, "Crawl Online"); }
		public void DrawWindow(int id)
		{
			GUILayout.Label(StatusLine());
			if (Online.Hosting) DrawHost();
			else if (Online.Status != null) DrawClient();
			else DrawIdle();
		}
		public void DrawIdle()
		{
			GUILayout.Label("Not connected", GUI.skin.label);
			GUILayout.Button("Host");
		}
		public void DrawHost()
		{
			Open = GUILayout.Toggle(Open, "Open lobby");
			GUI.Label(new Rect(10, 180, 300, 20), "Hosting", GUI.skin.label);
		}
		public void DrawClient() { Open = GUILayout.Toggle(Open, "Ready", GUI.skin.toggle); }
	}
}

namespace CrawlOnline.Client
{
	public class SceneMirror
	{
		public class RendererPuppet
		{
			public TextMesh TM;
		}

		public class Entity
		{
			public object Puppet;
		}

		public void ApplyRenderer(Entity entity, string text)
		{
			RendererPuppet puppet = entity.Puppet as RendererPuppet;
			if (puppet != null) puppet.TM.text = text;
		}
	}
}
