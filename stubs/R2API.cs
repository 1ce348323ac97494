// Stand-in for R2API (namespaces R2API and R2API.Utils): a small working replacement written from
// MoreDrones' calls. Prefabs, tokens and content are kept in this process; nothing is sent to clients.
using System;
using System.Collections.Generic;
using System.Linq;
using RoR2;
using RoR2.Skills;
using UnityEngine;

namespace R2API {
	public static class PrefabAPI {
		private static GameObject holder;

		// Clones a prefab out of the scene: under an inactive holder, Awake and Start never reach it.
		public static GameObject InstantiateClone(GameObject original, string name, bool registerNetwork = true) {
			if (!holder) {
				holder = new GameObject("PrefabAPI");
				holder.SetActive(false);
			}
			var clone = UnityEngine.Object.Instantiate(original, holder.transform);
			clone.name = name;
			return clone;
		}
	}

	public static class LanguageAPI {
		public static void Add(string key, string value) => Language.tokens[key] = value;
	}

	public static class ContentAddition {
		private static readonly HashSet<object> added = new HashSet<object>();

		public static bool AddBody(GameObject bodyPrefab) => added.Add(bodyPrefab);

		public static bool AddMaster(GameObject masterPrefab) => added.Add(masterPrefab);

		public static bool AddSkillDef(SkillDef skillDef) => added.Add(skillDef);

		public static bool AddSkillFamily(SkillFamily skillFamily) => added.Add(skillFamily);

		public static bool AddDroneDef(DroneDef droneDef) => added.Add(droneDef);

		public static void AddEntityState(Type entityStateType, out bool wasAdded) => wasAdded = added.Add(entityStateType);
	}

	public static class DirectorAPI {
		[Flags]
		public enum Stage {
			Custom = 1, TitanicPlains = 1 << 1, DistantRoost = 1 << 2, SiphonedForest = 1 << 3, WetlandAspect = 1 << 4,
			AbandonedAqueduct = 1 << 5, AphelianSanctuary = 1 << 6, RallypointDelta = 1 << 7, ScorchedAcres = 1 << 8,
			SulfurPools = 1 << 9, AbyssalDepths = 1 << 10, SirensCall = 1 << 11, SunderedGrove = 1 << 12, SkyMeadow = 1 << 13,
			Commencement = 1 << 14
		}

		public enum MonsterCategory { Invalid }

		public enum InteractableCategory { Invalid, Drones }

		// The scene name of each Stage flag, by bit.
		private static readonly string[] InternalNames = { null, "golemplains", "blackbeach", "snowyforest", "foggyswamp", "goolake", "ancientloft", "frozenwall", "wispgraveyard", "sulfurpools", "dampcavesimple", "shipgraveyard", "rootjungle", "skymeadow", "moon2" };

		public static event Action<DccsPool, StageInfo> InteractableActions;

		static DirectorAPI() {
			ClassicStageInfo.onRebuildCards += (pool, sceneName) => InteractableActions?.Invoke(pool, new StageInfo(sceneName));
		}

		public struct StageInfo {
			public Stage stage;
			public string CustomStageName;

			internal StageInfo(string sceneName) {
				var bit = Array.IndexOf(InternalNames, sceneName);
				stage = (Stage)(1 << Math.Max(bit, 0));
				CustomStageName = bit > 0 ? "" : sceneName;
			}

			public bool CheckStage(Stage stage) => (this.stage & stage) != 0;

			public string ToInternalStageName() => stage == Stage.Custom ? CustomStageName : InternalNames[Convert.ToString((int)stage, 2).Length - 1];
		}

		public class DirectorCardHolder {
			public DirectorCard Card;
			public MonsterCategory MonsterCategory;
			public InteractableCategory InteractableCategory;

			public string GetCategoryName() => InteractableCategory.ToString();
		}

		public static class Helpers {
			public static void ForEachPoolEntryInDccsPool(DccsPool pool, Action<DccsPool.PoolEntry> action) {
				foreach (var entry in pool.poolCategories.SelectMany(category => category.alwaysIncluded)) {
					action(entry);
				}
			}
		}

		// Appends the card to the category of its name, adding that category when it is missing.
		public static void AddCard(DirectorCardCategorySelection dccs, DirectorCardHolder cardHolder) {
			var name = cardHolder.GetCategoryName();
			if (!dccs.categories.Any(category => category.name == name)) {
				dccs.categories = dccs.categories.Append(new DirectorCardCategorySelection.Category { name = name, cards = new DirectorCard[0] }).ToArray();
			}
			var index = Array.FindIndex(dccs.categories, category => category.name == name);
			dccs.categories[index].cards = dccs.categories[index].cards.Append(cardHolder.Card).ToArray();
		}
	}
}

namespace R2API.Utils {
	public enum CompatibilityLevel { NoNeedForSync, EveryoneMustHaveMod }

	public enum VersionStrictness { DifferentModVersionsAreOk, EveryoneNeedSameModVersion }

	// Marks whether every player of a session needs the plug-in; this stand-in has no clients to check.
	[AttributeUsage(AttributeTargets.Class)]
	public class NetworkCompatibility : Attribute {
		public NetworkCompatibility(CompatibilityLevel compatibility, VersionStrictness versionStrictness) { }
	}
}
