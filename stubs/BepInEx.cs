// Stand-in for BepInEx, the mod loader: a plug-in gets its logger, which prints to the console, and its
// config file, BepInEx/config/<GUID>.cfg under the working directory.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
	[AttributeUsage(AttributeTargets.Class)]
	public class BepInPlugin : Attribute
	{
		public BepInPlugin(string GUID, string Name, string Version)
		{
			this.GUID = GUID;
			this.Name = Name;
		}

		public string GUID { get; }
		public string Name { get; }
	}

	public class BaseUnityPlugin : MonoBehaviour
	{
		protected BaseUnityPlugin()
		{
			var info = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
			Logger = new ManualLogSource(info.Name);
			Config = new ConfigFile(Path.Combine("BepInEx", "config", info.GUID + ".cfg"));
		}

		protected ManualLogSource Logger { get; }
		public ConfigFile Config { get; }
	}
}

namespace BepInEx.Configuration
{
	public class ConfigEntry<T>
	{
		public T Value { get; set; }
	}

	// Settings read from the file; one that is bound and missing is added at its default and the file written.
	public class ConfigFile
	{
		class Setting
		{
			public string Section, Key, Value, Notes;
		}

		readonly string path;
		readonly List<Setting> settings = new();

		public ConfigFile(string path)
		{
			this.path = path;
			if (!File.Exists(path)) return;
			var section = "";
			foreach (var line in File.ReadAllLines(path).Select(l => l.Trim()))
			{
				if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
				else if (!line.StartsWith("#") && line.IndexOf('=') is var eq and > 0)
					settings.Add(new Setting { Section = section, Key = line.Substring(0, eq).Trim(), Value = line.Substring(eq + 1).Trim() });
			}
		}

		public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
		{
			var setting = settings.FirstOrDefault(s => s.Section == section && s.Key == key);
			var missing = setting == null;
			if (missing) settings.Add(setting = new Setting { Section = section, Key = key, Value = Text(defaultValue) });
			setting.Notes = $"## {description}\n# Setting type: {typeof(T).Name}\n# Default value: {Text(defaultValue)}";
			if (missing) Save();
			return new ConfigEntry<T> { Value = (T)Convert.ChangeType(setting.Value, typeof(T), CultureInfo.InvariantCulture) };
		}

		static string Text(object value) => value is bool b ? (b ? "true" : "false") : Convert.ToString(value, CultureInfo.InvariantCulture);

		void Save()
		{
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllLines(path, settings.GroupBy(s => s.Section).SelectMany(g =>
				g.SelectMany(s => new[] { s.Notes, $"{s.Key} = {s.Value}", "" }).Where(l => l != null).Prepend("").Prepend($"[{g.Key}]")));
		}
	}
}

namespace BepInEx.Logging
{
	public class ManualLogSource
	{
		readonly string source;

		public ManualLogSource(string sourceName) => source = sourceName;

		public void LogInfo(object data) => Console.WriteLine($"[Info : {source}] {data}");
		public void LogError(object data) => Console.WriteLine($"[Error: {source}] {data}");
	}
}
