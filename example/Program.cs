// Loads the plugin as BepInEx does, runs one frame, then shows each argument as a main-menu item.
using System;
using CrawlLocalization;
using UnityEngine;

new GameObject("BepInEx_Manager").AddComponent<Plugin>();
Frame.Run();
foreach (string word in args)
{
	GameObject item = new GameObject("MenuItem");
	TextMesh mesh = item.AddComponent<TextMesh>();
	mesh.font = new Font("CrawlLarge");
	item.AddComponent<MeshRenderer>();
	item.AddComponent<GUIText>();
	item.AddComponent<MenuTextMenuItem>().Initialise(new MenuTextMenuItemData { m_text = word });
	Console.WriteLine(word + " -> " + mesh.text + " [" + mesh.font.name + "]");
}
