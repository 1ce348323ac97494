/*
 * Tests for the booster drone plug-in. Each one boots the game through Program.StartGame in a
 * fresh temporary folder, sometimes after writing cfg entries first. It then inspects
 * BoosterDrone.instance and the prefabs, director cards, language strings and console output that
 * loading produced. Helpers load the stock broken gunner drone to show the plug-in leaves it
 * unchanged. They also build a stage's card selection to check placement and open a broken drone's
 * summon to act as a purchase.
 */
using System;
using System.IO;
using System.Linq;
using BepInEx.Configuration;
using MoreDrones;
using MoreDrones.Drones;
using R2API;
using RoR2;
using RoR2.CharacterAI;
using RoR2.Projectile;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Xunit;
using static RoR2BepInExPack.GameAssetPathsBetter;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class DroneTests {
	/// <summary>
	/// Relative to the current directory, so each folder made by Start holds its own cfg file.
	/// </summary>
	private const string ConfigPath = "BepInEx/config/" + Main.PluginGUID + ".cfg";
	/// <summary>
	/// xUnit builds a new class instance per test, so each test starts with an empty log shared by
	/// all of its Start calls.
	/// </summary>
	private readonly StringWriter log = new StringWriter();

	// Starts the game and the plug-in as the host example does, in a new folder with these cfg entries.
	private BoosterDrone Start(string entries = null) {
		// A new folder each call keeps a cfg written by an earlier start from being read back.
		Directory.SetCurrentDirectory(Directory.CreateTempSubdirectory().FullName);
		if (entries != null) {
			Directory.CreateDirectory("BepInEx/config");
			// Entries are newline-separated key lines placed under the booster drone's section
			// header.
			File.WriteAllText(ConfigPath, "[Drones :: Booster Drone]\n" + entries);
		}
		// Redirected before loading so anything written to the console during startup ends up in
		// log.
		Console.SetOut(log);
		Program.StartGame();
		return BoosterDrone.instance;
	}

	private static GameObject Stock => Addressables.LoadAssetAsync<InteractableSpawnCard>(RoR2_Base_Drones.iscBrokenDrone1_asset).WaitForCompletion().prefab;

	private static GameObject StockBody => Stock.GetComponent<SummonMasterBehavior>().masterPrefab.GetComponent<CharacterMaster>().bodyPrefab;

	/// <summary>
	/// True when any card in any of the named categories of the built stage selection uses the
	/// drone's spawn card.
	/// </summary>
	private static bool Placed(DroneBase drone, string stage, params string[] categories) {
		return Program.BuildStage(stage, categories).categories.SelectMany(category => category.cards).Any(card => card.spawnCard == drone.iSpawnCard);
	}

	private static CharacterBody Buy(DroneBase drone, Vector3 position) {
		// Instantiates the broken drone and opens its summon as a purchase would, returning the
		// summoned body.
		return Object.Instantiate(drone.iSpawnCard.prefab, position, Quaternion.identity).GetComponent<SummonMasterBehavior>().OpenSummon().GetBody();
	}

	[Fact]
	public void LoadRegistersTheDroneWiredToItsParts() {
		var drone = Start();
		Assert.Same(drone.droneBody, drone.droneMaster.GetComponent<CharacterMaster>().bodyPrefab);
		Assert.Same(drone.droneMaster, drone.brokenObject.GetComponent<SummonMasterBehavior>().masterPrefab);
		Assert.Same(drone.brokenObject, drone.droneDef.droneBrokenSpawnCard.prefab);
		// Expects a second registration of the same def and body to be refused, since load already
		// added them.
		Assert.False(ContentAddition.AddDroneDef(drone.droneDef));
		Assert.False(ContentAddition.AddBody(drone.droneBody));
		Assert.Equal(2.5f, drone.droneDef.desiredSortPosition);
		Assert.Contains("within <style=cIsUtility>20m</style>", Language.GetString(drone.droneDef.descriptionToken));
		Assert.Equal(20, drone.iSpawnCard.directorCreditCost);
		Assert.Equal(40, drone.brokenObject.GetComponent<PurchaseInteraction>().cost);
		var model = drone.droneBody.GetComponent<ModelLocator>().modelTransform;
		Assert.Equal("mdlBoosterDrone", model.name);
		Assert.Same(drone.droneBody.GetComponent<HealthComponent>(), model.GetComponent<HurtBox>().healthComponent);
		Assert.Equal(150, drone.droneBody.GetComponent<CharacterBody>().baseMaxHealth);
		// An empty log means loading wrote no warnings to the console.
		Assert.Empty(log.ToString());
	}

	[Fact]
	public void ConfigIsWrittenWithDefaultsAndReadAtTheNextStart() {
		Start();
		// Edits the default line in place, so the next StartGame, in the same folder, must read 35
		// from the file.
		File.WriteAllText(ConfigPath, File.ReadAllText(ConfigPath).Replace("Ward Radius = 20", "Ward Radius = 35"));
		Program.StartGame();
		Assert.Equal(35, BoosterDrone.instance.wardPrefab.GetComponent<BuffWard>().radius);
		Assert.Contains("35m", Language.GetString("MOREDRONES_BOOSTER_SKILL_DESCRIPTION"));

		// Disabling leaves the instance in place but builds none of its parts.
		var disabled = Start("Enabled = false");
		Assert.Null(disabled.droneBody);
		Assert.Null(disabled.droneDef);
	}

	[Fact]
	public void CardIsAddedToTheDronesCategoryOnTheDroneStages() {
		var drone = Start();
		var dccs = Program.BuildStage("golemplains", "Chests", "Drones");
		// The test takes categories[1] to be Drones and categories[0] to be Chests, following the
		// order of the names passed.
		var card = Assert.Single(dccs.categories[1].cards, card => card.spawnCard == drone.iSpawnCard);
		Assert.Equal(4, card.selectionWeight);
		Assert.Empty(dccs.categories[0].cards);
	}

	[Fact]
	public void NoCardOffTheDroneStagesOrWithoutAWeight() {
		var drone = Start();
		// No card off the drone stages, and none in another category even on a drone stage.
		Assert.False(Placed(drone, "moon2", "Drones"));
		Assert.False(Placed(drone, "golemplains", "Chests"));
		var custom = new CustomStageDrone();
		custom.Initialize(new ConfigFile("BepInEx/custom.cfg"));
		// The subclass's Custom stage set is expected to cover arena but not champrush.
		Assert.True(Placed(custom, "arena", "Drones"));
		Assert.False(Placed(custom, "champrush", "Drones"));
		// A zero spawn weight keeps the card out even on a drone stage.
		Assert.False(Placed(Start("Spawn Weight = 0"), "golemplains", "Drones"));
	}

	[Fact]
	public void PurchaseSummonsTheBoosterWithItsWard() {
		var drone = Start();
		var body = Buy(drone, Vector3.zero);
		Assert.Equal("MOREDRONES_BOOSTER_NAME", body.baseNameToken);
		var ward = Assert.Single(body.GetComponentsInChildren<BuffWard>());
		Assert.Equal(20, ward.radius);
		Assert.Equal("bdWarCryBuff", ward.buffDef.name);
		Assert.Equal(TeamIndex.Player, ward.GetComponent<TeamFilter>().teamIndex);
		// The ward is permanent and buffs its own team rather than the opposing one.
		Assert.False(ward.expires || ward.invertTeamFilter);
		Assert.Null(ward.GetComponent<SlowDownProjectiles>());
		Assert.Null(ward.GetComponent<DestroyOnTimer>());
		// The body prefab holds no ward, even an inactive one, so only a summoned body gets it.
		Assert.Empty(drone.droneBody.GetComponentsInChildren<BuffWard>(true));
		// Each AI driver must aim at the current enemy and must not use the primary slot.
		Assert.All(drone.droneMaster.GetComponents<AISkillDriver>(), driver => Assert.Equal((AISkillDriver.AimType.AtCurrentEnemy, false), (driver.aimType, driver.skillSlot == SkillSlot.Primary)));
	}

	[Fact]
	public void DeathLeavesABrokenDroneWhereItFellOnlyWhenItCanBeRepurchased() {
		// Both settings run in one test, each after its own fresh Start.
		foreach (var repurchasable in new[] { true, false }) {
			var drone = Start("Can Be Repurchased = " + repurchasable);
			var body = Buy(drone, new Vector3(3, 0, 4));
			// Snapshot before death so Except isolates only what the death spawned.
			var before = Object.FindObjectsOfType<PurchaseInteraction>();
			body.GetComponent<CharacterDeathBehavior>().OnDeath();
			var left = Object.FindObjectsOfType<PurchaseInteraction>().Except(before).ToArray();
			Assert.Equal(repurchasable ? 1 : 0, left.Length);
			// Any leftover must be a clone of the broken prefab at the death spot, (3, 0, 4).
			Assert.All(left, broken => Assert.Equal((drone.brokenObject.name + "(Clone)", new Vector3(3, 0, 4)), (broken.name, broken.transform.position)));
		}
	}

	[Fact]
	public void InspectShowsTheBoosterAfterTheGameLoads() {
		var drone = Start();
		var info = drone.brokenObject.GetComponent<GenericInspectInfoProvider>().InspectInfo.Info;
		Assert.Equal((drone.droneDef.nameToken, drone.droneDef.descriptionToken), (info.TitleToken, info.DescriptionToken));
		Assert.NotNull(info.Visual);
		Assert.Same(drone.droneDef.iconSprite, info.Visual);
		Assert.Equal(ColorCatalog.GetColor(drone.droneDef.color), info.TitleColor);
	}

	[Fact]
	public void ReplacePrimarySkillLeavesTheSourceFamilyAlone() {
		// Start only loads the game. The subclass then initializes separately with its own cfg
		// file.
		Start();
		var drone = new CustomStageDrone();
		drone.Initialize(new ConfigFile("BepInEx/custom.cfg"));
		Assert.Same(drone.skill, Assert.Single(drone.droneBody.GetComponent<SkillLocator>().primary.skillFamily.variants).skillDef);
		// The stock body still has Drone1Gun as its only primary, so replacement built a new
		// family instead of editing the shared one.
		Assert.Equal("Drone1Gun", Assert.Single(StockBody.GetComponent<SkillLocator>().primary.skillFamily.variants).skillDef.name);
	}

	[Fact]
	public void StockBrokenDroneMasterAndBodyAreLeftAsTheyWere() {
		Start();
		// Stock name token, cost, inspect title and VFX must survive the plug-in copying this
		// prefab.
		Assert.Equal(("DRONE_GUNNER_INTERACTABLE_NAME", 40), (Stock.GetComponent<PurchaseInteraction>().displayNameToken, Stock.GetComponent<PurchaseInteraction>().cost));
		Assert.Equal("DRONE_GUNNER_BODY_NAME", Stock.GetComponent<GenericInspectInfoProvider>().InspectInfo.Info.TitleToken);
		Assert.NotNull(Stock.transform.Find("Model Base/mdlDrone1Broken/BrokenDroneVFX"));
		var master = Stock.GetComponent<SummonMasterBehavior>().masterPrefab;
		Assert.Equal("Drone1Master", master.name);
		// Unlike the booster's drivers, the stock first driver still fires the primary at its move
		// target.
		var driver = master.GetComponents<AISkillDriver>()[0];
		Assert.Equal((SkillSlot.Primary, AISkillDriver.AimType.AtMoveTarget), (driver.skillSlot, driver.aimType));
		var body = master.GetComponent<CharacterMaster>().bodyPrefab;
		Assert.Equal(("Drone1Body", "DRONE_GUNNER_BODY_NAME"), (body.name, body.GetComponent<CharacterBody>().baseNameToken));
		Assert.NotNull(body.transform.Find("Model Base"));
		Assert.Equal("Drone1Command", body.GetComponent<DroneCommandReceiver>().commandSkill.skillFamily.variants[0].skillDef.name);
	}

	[Fact]
	public void BrokenDroneHighlightsAndSparksItsLargestPartByWorldVolume() {
		var broken = Start().brokenObject;
		var highlighted = broken.GetComponent<Highlight>().targetRenderer;
		Assert.Equal("Rotor", highlighted.name);
		var sparks = Assert.Single(broken.GetComponentsInChildren<ParticleSystem>(true));
		// Sparks emit from the same renderer the highlight picks.
		Assert.Same(highlighted, sparks.shape.meshRenderer);
		// Every collider, inactive ones included, must point back to the root, so interacting with
		// any part targets the broken drone.
		Assert.All(broken.GetComponentsInChildren<Collider>(true), collider => Assert.Same(broken, collider.GetComponent<EntityLocator>().entity));
		var damagePoint = broken.transform.Find("ModelBase/mdlBoosterDroneBroken/Damage Point");
		Assert.Equal((Vector3.zero, Vector3.one), (damagePoint.localPosition, damagePoint.localScale));
		// The copy's model root is named ModelBase, and the stock Model Base path must be absent.
		Assert.Null(broken.transform.Find("Model Base"));
	}

	[Fact]
	public void PickupDisplayBoundsEncloseTheModelInItsOwnSpace() {
		var display = Start().droneDef.displayPrefab;
		var bounds = display.GetComponent<SkinnedMeshRenderer>().localBounds;
		Assert.Equal((new Vector3(-0.5f, -0.25f, -0.5f), new Vector3(0.5f, 1.5f, 0.5f)), (bounds.min, bounds.max));
		// The pickup display carries no colliders at all.
		Assert.Empty(display.GetComponentsInChildren<Collider>(true));
	}

	[Fact]
	public void CommandSkillIsTakenFromTheEquipmentDroneUnlessItIsThePrimary() {
		var drone = Start();
		Assert.Equal("EquipmentDroneCommand", drone.droneBody.GetComponent<DroneCommandReceiver>().commandSkill.skillFamily.variants[0].skillDef.name);

		new GameObject("RoR2Application").AddComponent<RoR2Application>();
		// Points the stock command slot at its primary, then reruns plug-in load by adding Main.
		// The stock body stays changed for the rest of the process.
		StockBody.GetComponent<DroneCommandReceiver>().commandSkill = StockBody.GetComponent<SkillLocator>().primary;
		new GameObject("BepInEx").AddComponent<Main>();
		Assert.Contains("The drone command shares the primary skill slot.", log.ToString());
		// With the equipment drone's command unusable here, the booster's command variant is
		// expected to come from the stock primary, Drone1Gun.
		Assert.Equal("Drone1Gun", BoosterDrone.instance.droneBody.GetComponent<DroneCommandReceiver>().commandSkill.skillFamily.variants[0].skillDef.name);
	}

	// A drone subclass placed on custom stages, with a primary skill of its own.
	private class CustomStageDrone : BoosterDrone {
		/// <summary>
		/// A fresh SkillDef per instance, compared by reference after Setup.
		/// </summary>
		public readonly SkillDef skill = ScriptableObject.CreateInstance<SkillDef>();

		public override DirectorAPI.Stage[] Stages => new[] { DirectorAPI.Stage.Custom };

		protected override void Setup(CharacterBody body, SkillLocator locator, AISkillDriver[] skillDrivers) {
			// Base setup runs first, so the replacement below overrides whatever primary the base
			// installed.
			base.Setup(body, locator, skillDrivers);
			ReplacePrimarySkill(locator, skill);
		}
	}
}
