/*
 * Plug-in entry point: Awake first gives Log the plug-in's logger, then loads the "moredrones"
 * bundle from the assembly's folder into the shared static field, then initializes a BoosterDrone
 * with the plug-in's config.
 */
using System.IO;
using BepInEx;
using MoreDrones.Drones;
using R2API.Utils;
using UnityEngine;

namespace MoreDrones {
	[BepInPlugin(PluginGUID, PluginName, PluginVersion)]
	[NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.EveryoneNeedSameModVersion)]
	public class Main : BaseUnityPlugin {
		public const string PluginGUID = "com.MoreDrones.MoreDrones";
		public const string PluginName = "MoreDrones";
		public const string PluginVersion = "1.0.0";

		public static AssetBundle bundle;

		private void Awake() {
			Log.Init(Logger);
			bundle = AssetBundle.LoadFromFile(Path.Combine(Path.GetDirectoryName(typeof(Main).Assembly.Location), "moredrones"));
			new BoosterDrone().Initialize(Config);
		}
	}
}
