// Stand-in for BepInEx (namespaces BepInEx, BepInEx.Configuration, BepInEx.Logging): the plug-in base class,
// its config file (BepInEx/config/<plug-in GUID>.cfg under the current folder) and a logger to the console.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx {
	[AttributeUsage(AttributeTargets.Class)]
	public class BepInPlugin : Attribute {
		/// <summary>
		/// The version argument is ignored in this stub, while BepInEx parses it into the
		/// attribute's Version property.
		/// </summary>
		public BepInPlugin(string GUID, string Name, string Version) {
			this.GUID = GUID;
			this.Name = Name;
		}

		public string GUID { get; }
		public string Name { get; }
	}

	public abstract class BaseUnityPlugin : MonoBehaviour {
		protected BaseUnityPlugin() {
			var plugin = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
			Config = new ConfigFile(Path.Combine("BepInEx", "config", plugin.GUID + ".cfg"));
			Logger = new ManualLogSource(plugin.Name);
		}

		protected ConfigFile Config { get; }
		protected ManualLogSource Logger { get; }
	}
}

namespace BepInEx.Configuration {
	// "[section]" lines, each followed by its entries: "## description", then "key = value".
	public class ConfigFile {
		private readonly string path;
		private readonly Dictionary<string, Dictionary<string, string>> sections = new Dictionary<string, Dictionary<string, string>>();
		private readonly Dictionary<string, string> descriptions = new Dictionary<string, string>();

		public ConfigFile(string configPath) {
			path = configPath;
			string section = "", description = "";
			foreach (var line in File.Exists(path) ? File.ReadAllLines(path) : new string[0]) {
				if (line.StartsWith("[")) {
					section = line.Trim('[', ']');
				} else if (line.StartsWith("## ")) {
					description = line.Substring(3);
				} else if (line.Contains("=")) {
					var parts = line.Split(new[] { '=' }, 2);
					Section(section)[parts[0].Trim()] = parts[1].Trim();
					descriptions[section + "\n" + parts[0].Trim()] = description;
				}
			}
		}

		// Reads the value from the file, or writes the default there with its description.
		public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) {
			var entries = Section(section);
			descriptions[section + "\n" + key] = description;
			if (!entries.TryGetValue(key, out var text)) {
				entries[key] = text = Convert.ToString(defaultValue, CultureInfo.InvariantCulture);
				Directory.CreateDirectory(Path.GetDirectoryName(path));
				File.WriteAllLines(path, sections.SelectMany(pair => new[] { "[" + pair.Key + "]", "" }
					.Concat(pair.Value.SelectMany(entry => new[] { "## " + descriptions[pair.Key + "\n" + entry.Key], entry.Key + " = " + entry.Value, "" }))));
			}
			return new ConfigEntry<T>((T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture));
		}

		private Dictionary<string, string> Section(string name) {
			if (!sections.TryGetValue(name, out var entries)) {
				sections[name] = entries = new Dictionary<string, string>();
			}
			return entries;
		}
	}

	public class ConfigEntry<T> {
		internal ConfigEntry(T value) {
			Value = value;
		}

		/// <summary>
		/// Value is read-only in this stub, while BepInEx's ConfigEntry also lets it be set.
		/// </summary>
		public T Value { get; }
	}
}

namespace BepInEx.Logging {
	public class ManualLogSource {
		private readonly string sourceName;

		public ManualLogSource(string sourceName) {
			this.sourceName = sourceName;
		}

		public void LogWarning(object data) => Console.WriteLine("[Warning:" + sourceName + "] " + data);

		/// <summary>
		/// Messages go straight to the console here, while BepInEx passes them to its log
		/// listeners.
		/// </summary>
		public void LogError(object data) => Console.WriteLine("[Error:" + sourceName + "] " + data);
	}
}
