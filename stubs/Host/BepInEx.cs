// Stand-in for BepInEx (BepInEx, BepInEx.Configuration, BepInEx.Logging): the plugin's info, a console
// logger and a real cfg file under BepInEx/config in the working folder. Plugins are loaded by the host
// with AddComponent<T>() on a GameObject.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class BepInPlugin : Attribute
	{
		public readonly string GUID, Name, Version;
		public BepInPlugin(string GUID, string Name, string Version) { this.GUID = GUID; this.Name = Name; this.Version = Version; }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class BepInDependency : Attribute
	{
		public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }
		/// <summary>
		/// Both arguments are dropped here, so dependencies neither order nor gate plugin loading,
		/// unlike BepInEx, whose chainloader keeps and uses them.
		/// </summary>
		public BepInDependency(string DependencyGUID, DependencyFlags Flags) {}
	}

	public sealed class PluginInfo { public string Location; }

	public abstract class BaseUnityPlugin : MonoBehaviour
	{
		public PluginInfo Info { get; private set; }
		protected ManualLogSource Logger { get; private set; }
		public ConfigFile Config { get; private set; }
		protected BaseUnityPlugin()
		{
			BepInPlugin metadata = GetType().GetCustomAttribute<BepInPlugin>();
			Info = new PluginInfo { Location = GetType().Assembly.Location };
			Logger = new ManualLogSource(metadata.Name);
			Config = new ConfigFile(Path.Combine(Path.Combine(Path.GetFullPath("BepInEx"), "config"), metadata.GUID + ".cfg"));
		}
	}
}

namespace BepInEx.Logging
{
	public sealed class ManualLogSource
	{
		private readonly string source;
		public ManualLogSource(string source) { this.source = source; }
		public void LogInfo(object data) { Log("Info", data); }
		public void LogWarning(object data) { Log("Warning", data); }
		private void Log(string level, object data) { Console.WriteLine("[" + level.PadRight(7) + ":" + source + "] " + data); }
	}
}

namespace BepInEx.Configuration
{
	public abstract class ConfigEntryBase
	{
		internal string Section, Key, Description;
		internal abstract string Serialized { get; set; }
	}

	public sealed class ConfigEntry<T> : ConfigEntryBase
	{
		/// <summary>
		/// A plain field here: assigning it neither raises SettingChanged nor saves the file,
		/// unlike BepInEx's Value property, which does both by default.
		/// </summary>
		public T Value;
		internal override string Serialized
		{
			get { return Convert.ToString(Value, CultureInfo.InvariantCulture); }
			set { Value = (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(value.Trim()); }
		}
	}

	public sealed class ConfigFile
	{
		private readonly string path;
		private readonly List<ConfigEntryBase> entries = new List<ConfigEntryBase>();
		public ConfigFile(string path) { this.path = path; }
		/// <summary>
		/// Binding the same section and key twice adds a second entry here, whereas BepInEx returns
		/// the entry already bound.
		/// </summary>
		public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
		{
			ConfigEntry<T> entry = new ConfigEntry<T> { Section = section, Key = key, Description = description, Value = defaultValue };
			entries.Add(entry);
			if (!Read(entry)) Save();
			return entry;
		}
		public void Reload() { foreach (ConfigEntryBase entry in entries) Read(entry); }
		private bool Read(ConfigEntryBase entry)
		{
			if (!File.Exists(path)) return false;
			string section = null;
			foreach (string raw in File.ReadAllLines(path))
			{
				string line = raw.Trim();
				if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
				int split = line.IndexOf('=');
				if (line.StartsWith("#") || split <= 0 || section != entry.Section || line.Substring(0, split).Trim() != entry.Key) continue;
				try { entry.Serialized = line.Substring(split + 1); } catch (Exception) {}
				return true;
			}
			return false;
		}
		private void Save()
		{
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			using (StreamWriter writer = new StreamWriter(path))
			{
				string section = null;
				foreach (ConfigEntryBase entry in entries)
				{
					if (entry.Section != section) writer.WriteLine("[" + (section = entry.Section) + "]");
					writer.WriteLine();
					writer.WriteLine("## " + entry.Description);
					writer.WriteLine(entry.Key + " = " + entry.Serialized);
				}
			}
		}
	}
}

namespace HarmonyLib
{
	// HarmonyX's UnpatchSelf, which Lib.Harmony lacks.
	public static class HarmonyUnpatchSelf
	{
		public static void UnpatchSelf(this Harmony harmony) { harmony.UnpatchAll(harmony.Id); }
	}
}
