// The host example: does what BepInEx and the game would do with the plug-in, on the stand-ins in stubs/.
using System;
using System.Linq;
using MoreDrones;
using MoreDrones.Drones;
using RoR2;
using UnityEngine;
using Object = UnityEngine.Object;

public static class Program {
	public static void Main(string[] stages) {
		StartGame();
		var drone = BoosterDrone.instance;
		if (!drone.enabled) {
			Console.WriteLine("The Booster Drone is disabled in the config: nothing was registered.");
			return;
		}

		foreach (var stage in stages) {
			var cards = BuildStage(stage, "Chests", "Drones").categories.Single(category => category.name == "Drones").cards;
			Console.WriteLine(stage + ": Drones category holds [" + string.Join(", ", cards.Select(card => card.spawnCard.name + " (weight " + card.selectionWeight + ")")) + "]");
		}

		var broken = Object.Instantiate(drone.droneDef.droneBrokenSpawnCard.prefab, new Vector3(10, 0, 5), Quaternion.identity);
		var purchase = broken.GetComponent<PurchaseInteraction>();
		Console.WriteLine("Placed " + Language.GetString(purchase.displayNameToken) + " (" + broken.name + "), price " + purchase.cost);
		var body = broken.GetComponent<SummonMasterBehavior>().OpenSummon().GetBody();
		Console.WriteLine("Bought " + Language.GetString(body.baseNameToken) + " (" + body.name + ") at " + body.transform.position);
		foreach (var ward in body.GetComponentsInChildren<BuffWard>()) {
			Console.WriteLine("  its ward: radius " + ward.radius + ", buff " + ward.buffDef.name + ", team " + ward.GetComponent<TeamFilter>().teamIndex);
		}

		body.GetComponent<CharacterDeathBehavior>().OnDeath();
		var left = Object.FindObjectsOfType<PurchaseInteraction>();
		Console.WriteLine("Destroyed: " + (left.Length == 0 ? "nothing was left behind" : string.Join(", ", left.Select(part => Language.GetString(part.displayNameToken) + " left at " + part.transform.position))));
	}

	// The game starts, BepInEx creates the plug-in on a GameObject (so that Awake runs), then the game finishes loading.
	public static void StartGame() {
		new GameObject("RoR2Application").AddComponent<RoR2Application>();
		new GameObject("BepInEx").AddComponent<Main>();
		RoR2Application.onLoad?.Invoke();
	}

	// The director builds a stage's interactables: one DCCS with these categories, handed to R2API's InteractableActions.
	public static DirectorCardCategorySelection BuildStage(string stage, params string[] categories) {
		var dccs = ScriptableObject.CreateInstance<DirectorCardCategorySelection>();
		dccs.categories = categories.Select(name => new DirectorCardCategorySelection.Category { name = name, cards = new DirectorCard[0] }).ToArray();
		var pool = ScriptableObject.CreateInstance<DccsPool>();
		pool.poolCategories = new[] { new DccsPool.Category { alwaysIncluded = new[] { new DccsPool.PoolEntry { dccs = dccs } } } };
		ClassicStageInfo.RebuildCards(pool, stage);
		return dccs;
	}
}
