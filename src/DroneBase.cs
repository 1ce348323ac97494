/*
 * Builds one extra drone for the game at startup by cloning the base broken-drone interactable,
 * its master and its body, then swapping in models and stats from the mod's asset bundle.
 * Initialize drives everything in a fixed order: config, tokens, clones, body and model, drone
 * command, death state, AI aim, broken object, spawn card, the subclass's Setup hook, and finally
 * the DroneDef. Subclasses supply names, costs, stages and tokens through the abstract members.
 * They add behaviour through SetupConfig and Setup. When the spawn weight is positive, a director
 * hook adds the broken drone's card to matching stage pools.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;
using R2API;
using R2API.Utils;
using RoR2;
using RoR2.CharacterAI;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Rendering;
using static R2API.DirectorAPI;

namespace MoreDrones.Drones {
	/// <summary>
	/// One subclass per drone; every prefab and definition property stays null until Initialize
	/// runs past the Enabled check.
	/// </summary>
	public abstract class DroneBase {
		/// <summary>
		/// Comes from the runtime subclass name, so a subclass called HealDrone produces clones
		/// named HealDroneBroken, HealDroneMaster and HealDroneBody.
		/// </summary>
		public string name => GetType().Name;

		public bool enabled { get; private set; } = true;
		public bool canBeRepurchased { get; private set; } = true;
		/// <summary>
		/// Stays 0 when the drone is disabled; a value of zero or below keeps the drone out of
		/// director pools (see the check at the end of Initialize).
		/// </summary>
		public int spawnWeight { get; private set; }

		public GameObject droneBody { get; private set; }
		public GameObject droneMaster { get; private set; }
		public GameObject brokenObject { get; private set; }
		public InteractableSpawnCard iSpawnCard { get; private set; }
		public DroneDef droneDef { get; private set; }

		public abstract string ConfigName { get; }
		public abstract string TokenPrefix { get; }
		public abstract Dictionary<string, string> Tokens { get; }
		public abstract string BundleBodyName { get; }
		public abstract string BundleBrokenName { get; }
		public abstract string BundleBrokenModelPath { get; }
		public abstract int PurchaseCost { get; }
		public abstract int DirectorCost { get; }
		public abstract Stage[] Stages { get; }
		public abstract Type DeathStateType { get; }
		public abstract string TierTemplateKey { get; }

		/// <summary>
		/// Stored before SetupConfig runs, so overrides can bind their own entries in the same
		/// section.
		/// </summary>
		protected ConfigFile config;
		/// <summary>
		/// A ConfigName of "Heal" gives the section "Drones :: Heal".
		/// </summary>
		protected string configCategory => "Drones :: " + ConfigName;
		public virtual int DefaultSpawnWeight => 4;

		/// <summary>
		/// Internal stage names where the card is never added, whatever Stages says.
		/// </summary>
		private static readonly HashSet<string> NoDroneStages = new HashSet<string>
		{
			"champrush"
		};
		/// <summary>
		/// Built once in Initialize and reused on every director callback, so each matching pool
		/// receives the same card instance.
		/// </summary>
		private DirectorCardHolder directorCardHolder;

		public void Initialize(ConfigFile configFile) {
			config = configFile;
			// The value is read once here; changing the config later does not rebuild or remove
			// the drone.
			enabled = config.Bind(configCategory, "Enabled", true, "Allow this drone to appear.").Value;

			if (!enabled) {
				// Returning here leaves all prefabs, the spawn card and droneDef null, and nothing
				// is registered with the game.
				return;
			}

			canBeRepurchased = config.Bind(configCategory, "Can Be Repurchased", true, "Leave a broken drone behind when this drone is destroyed.").Value;
			spawnWeight = config.Bind(configCategory, "Spawn Weight", DefaultSpawnWeight, "How likely the director is to place this broken drone on a stage.").Value;
			// Runs after the base entries are read but before any prefab exists, so overrides can
			// only bind config here.
			SetupConfig();

			foreach (var token in Tokens) {
				LanguageAPI.Add(token.Key, token.Value);
			}

			// This card is used twice: its prefab is cloned just below, and the card itself is
			// copied later to become this drone's spawn card.
			var baseInteractable = Load<InteractableSpawnCard>(RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_Drones.iscBrokenDrone1_asset);
			// Clone chain: broken object, then the master it summons, then the body that master
			// spawns, each taken from a reference on the previous clone.
			brokenObject = PrefabAPI.InstantiateClone(baseInteractable.prefab, name + "Broken");
			var baseBehavior = brokenObject.GetComponent<SummonMasterBehavior>();
			droneMaster = PrefabAPI.InstantiateClone(baseBehavior.masterPrefab, name + "Master");
			// Despite the base prefixes, baseBehavior and baseMaster are components on the clones,
			// so the two assignments below retarget the clones and not the original prefabs.
			var baseMaster = droneMaster.GetComponent<CharacterMaster>();
			droneBody = PrefabAPI.InstantiateClone(baseMaster.bodyPrefab, name + "Body");
			// Without these two assignments the cloned broken drone would still summon the
			// original master, which spawns the original body.
			baseMaster.bodyPrefab = droneBody;
			baseBehavior.masterPrefab = droneMaster;
			ContentAddition.AddMaster(droneMaster);
			ContentAddition.AddBody(droneBody);

			// The bundle body is only a template: its icon and stats are copied, and its model is
			// cloned below, but the prefab itself is never spawned.
			var bundleBody = Main.bundle.LoadAsset<GameObject>(BundleBodyName);
			var templateBody = bundleBody.GetComponent<CharacterBody>();
			var body = droneBody.GetComponent<CharacterBody>();
			body.baseNameToken = TokenPrefix + "_NAME";
			body.subtitleNameToken = "";
			body.portraitIcon = templateBody.portraitIcon;
			CopyStats(templateBody, body);

			var sourceModel = bundleBody.GetComponent<ModelLocator>().modelTransform.gameObject;
			// The pickup display is cloned before InitializeDroneModel adds CharacterModel and
			// hurt boxes, so the display copy never carries them.
			var replacementModel = CreateCleanModel(sourceModel, "mdl" + name);
			var pickupDisplay = CreatePickupDisplay(replacementModel);
			ReplaceModel(droneBody, replacementModel);
			InitializeDroneModel(replacementModel, body);

			var skills = droneBody.GetComponent<SkillLocator>();
			// Must run before Setup, because it can replace the command skill's family that Setup
			// would then see.
			UseEquipmentDroneCommand(skills);
			ContentAddition.AddEntityState(DeathStateType, out _);
			var death = droneBody.GetComponent<CharacterDeathBehavior>();
			if (!death) {
				death = droneBody.AddComponent<CharacterDeathBehavior>();
			}
			// The death behaviour is added if the cloned body lacks one, so every drone ends up
			// using DeathStateType.
			death.deathState = new EntityStates.SerializableEntityStateType(DeathStateType);

			var skillDrivers = droneMaster.GetComponents<AISkillDriver>();
			foreach (var driver in skillDrivers) {
				if (driver) {
					// Every AI driver on the cloned master is switched to aim at its current
					// enemy, whatever aim type the base drone used.
					driver.aimType = AISkillDriver.AimType.AtCurrentEnemy;
				}
			}

			SetupBrokenObject();
			// A copy of the base card keeps its other placement settings; only the name, prefab,
			// cost and orientation are overridden here.
			iSpawnCard = UnityEngine.Object.Instantiate(baseInteractable);
			iSpawnCard.name = "iscBroken" + name;
			iSpawnCard.prefab = brokenObject;
			iSpawnCard.directorCreditCost = DirectorCost;
			iSpawnCard.slightlyRandomizeOrientation = false;
			iSpawnCard.orientToFloor = true;

			// MonsterCategory is Invalid because this is an interactable card; the Drones
			// interactable category also supplies the name matched in OnInteractableActions.
			directorCardHolder = new DirectorCardHolder() {
				Card = new DirectorCard() {
					spawnCard = iSpawnCard,
					selectionWeight = spawnWeight,
					spawnDistance = DirectorCore.MonsterSpawnDistance.Close,
					preventOverhead = false
				},
				MonsterCategory = MonsterCategory.Invalid,
				InteractableCategory = InteractableCategory.Drones
			};

			// Runs after the body, model, death state and drivers are set up but before the
			// DroneDef is built, so an icon set here still reaches the DroneDef.
			Setup(body, skills, skillDrivers);
			// The tier template supplies tier-dependent fields such as color and sort position;
			// the equipment drone's DroneDef only supplies the command token.
			droneDef = CreateDroneDef(Load<DroneDef>(TierTemplateKey), pickupDisplay, Load<DroneDef>(RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_Drones.EquipmentDrone_asset));

			// With a weight of zero the drone is still fully built and registered, but the
			// director never places its broken form.
			if (spawnWeight > 0) {
				DirectorAPI.InteractableActions += OnInteractableActions;
			}
		}

		protected virtual void SetupConfig() {
		}

		protected abstract void Setup(CharacterBody body, SkillLocator locator, AISkillDriver[] skillDrivers);

		/// <summary>
		/// Skips a missing pool or any listed stage, then requires a match against at least one
		/// entry in Stages before touching the pool.
		/// </summary>
		private void OnInteractableActions(DccsPool interactablesDccsPool, StageInfo stage) {
			if (!interactablesDccsPool || NoDroneStages.Contains(stage.ToInternalStageName())) {
				return;
			}

			bool isCorrectStage = Stages.Any(s => stage.CheckStage(s));

			if (!isCorrectStage) {
				return;
			}

			var droneCategoryName = directorCardHolder.GetCategoryName();

			DirectorAPI.Helpers.ForEachPoolEntryInDccsPool(interactablesDccsPool, (poolEntry) => {
				if (poolEntry.dccs) {
					// Case-insensitive substring match, so any category whose name contains the
					// card's category name receives the card, and several entries in one pool can
					// each get it.
					if (poolEntry.dccs.categories.Any(category => category.name.IndexOf(droneCategoryName, StringComparison.InvariantCultureIgnoreCase) >= 0)) {
						DirectorAPI.AddCard(poolEntry.dccs, directorCardHolder);
					}
				}
			});
		}

		/// <summary>
		/// Health, regen, armor and damage copy both base and per-level values; move speed and
		/// acceleration copy only base values. Every other stat keeps the cloned base drone's
		/// value.
		/// </summary>
		private static void CopyStats(CharacterBody from, CharacterBody to) {
			to.baseMaxHealth = from.baseMaxHealth;
			to.levelMaxHealth = from.levelMaxHealth;
			to.baseRegen = from.baseRegen;
			to.levelRegen = from.levelRegen;
			to.baseArmor = from.baseArmor;
			to.levelArmor = from.levelArmor;
			to.baseDamage = from.baseDamage;
			to.levelDamage = from.levelDamage;
			to.baseMoveSpeed = from.baseMoveSpeed;
			to.baseAcceleration = from.baseAcceleration;
		}

		private void SetupBrokenObject() {
			var purchase = brokenObject.GetComponent<PurchaseInteraction>();
			// Both the plain cost and Networkcost are set so the local and networked prices agree.
			purchase.cost = PurchaseCost;
			purchase.Networkcost = PurchaseCost;
			purchase.contextToken = TokenPrefix + "_CONTEXT";
			purchase.displayNameToken = TokenPrefix + "_INTERACTABLE_NAME";
			var nameProvider = brokenObject.GetComponent<GenericDisplayNameProvider>();
			if (nameProvider) {
				nameProvider.displayToken = TokenPrefix + "_NAME";
			}

			var bundledBroken = Main.bundle.LoadAsset<GameObject>(BundleBrokenName);
			var source = bundledBroken.transform.Find(BundleBrokenModelPath).gameObject;
			var model = CreateCleanModel(source, "mdl" + name + "Broken");
			var renderers = model.GetComponentsInChildren<MeshRenderer>(true);
			// The renderer with the largest world-scaled volume becomes the highlight target; the
			// broken model needs at least one MeshRenderer or First throws.
			MeshRenderer highlightRenderer = renderers.OrderByDescending(BoundsVolume).First();
			// Every collider becomes an interactable part, so each one gets an EntityLocator that
			// points at the broken object.
			var interactableParts = model.GetComponentsInChildren<Collider>(true).Select(collider => collider.gameObject).ToArray();
			ReplaceBrokenModel(model, highlightRenderer, interactableParts);

			var damagePoint = FindChildRecursive(model.transform, "Damage Point");
			if (damagePoint) {
				// The damage point is reset to the model's local origin with no rotation and unit
				// scale.
				damagePoint.localPosition = Vector3.zero;
				damagePoint.localRotation = Quaternion.identity;
				damagePoint.localScale = Vector3.one;
			}
		}

		/// <summary>
		/// Multiplies mesh bounds by lossy scale. For example, bounds of 2×1×1 at scale 0.5 give
		/// 1×0.5×0.5 = 0.25. A missing filter or mesh returns 0, so that renderer sorts last.
		/// </summary>
		private static float BoundsVolume(MeshRenderer renderer) {
			var filter = renderer.GetComponent<MeshFilter>();
			if (!filter || !filter.sharedMesh) {
				return 0f;
			}

			var size = Vector3.Scale(filter.sharedMesh.bounds.size, renderer.transform.lossyScale);
			return size.x * size.y * size.z;
		}

		/// <summary>
		/// Strips model, hurt box and entity-lookup components so the clone can be reattached and
		/// re-equipped from scratch. DestroyImmediate is used because Destroy would wait until
		/// frame end, and InitializeDroneModel adds fresh components right after.
		/// </summary>
		private static GameObject CreateCleanModel(GameObject source, string modelName) {
			var clone = PrefabAPI.InstantiateClone(source, modelName, false);
			foreach (var component in clone.GetComponentsInChildren<CharacterModel>(true)) {
				UnityEngine.Object.DestroyImmediate(component);
			}
			foreach (var hurtBox in clone.GetComponentsInChildren<HurtBox>(true)) {
				UnityEngine.Object.DestroyImmediate(hurtBox);
			}
			foreach (var hurtBoxGroup in clone.GetComponentsInChildren<HurtBoxGroup>(true)) {
				UnityEngine.Object.DestroyImmediate(hurtBoxGroup);
			}
			foreach (var locator in clone.GetComponentsInChildren<EntityLocator>(true)) {
				UnityEngine.Object.DestroyImmediate(locator);
			}

			return clone;
		}

		private static void ReplaceModel(GameObject clonedObject, GameObject replacementModel) {
			var locator = clonedObject.GetComponent<ModelLocator>();
			if (!locator) {
				locator = clonedObject.AddComponent<ModelLocator>();
			}

			// Both the "ModelBase" and "Model Base" spellings are removed so no old model remains
			// beside the new one.
			var existingModel = clonedObject.transform.Find("ModelBase");
			if (existingModel) {
				UnityEngine.Object.DestroyImmediate(existingModel.gameObject);
			}
			existingModel = clonedObject.transform.Find("Model Base");
			if (existingModel) {
				UnityEngine.Object.DestroyImmediate(existingModel.gameObject);
			}

			var modelBase = new GameObject("ModelBase");
			// The new model sits at zero offset and rotation under a fresh ModelBase; its local
			// scale is left as cloned.
			modelBase.transform.SetParent(clonedObject.transform, false);
			replacementModel.transform.SetParent(modelBase.transform, false);
			replacementModel.transform.localPosition = Vector3.zero;
			replacementModel.transform.localRotation = Quaternion.identity;

			locator.modelTransform = replacementModel.transform;
			locator.modelBaseTransform = modelBase.transform;
		}

		private static void InitializeDroneModel(GameObject model, CharacterBody body) {
			var characterModel = model.AddComponent<CharacterModel>();
			characterModel.body = body;
			characterModel.autoPopulateLightInfos = true;
			characterModel.invisibilityCount = 0;
			characterModel.temporaryOverlays = new List<TemporaryOverlayInstance>();
			// Every mesh and skinned-mesh renderer, including inactive ones, is registered with
			// its current material and shadow mode as defaults.
			characterModel.baseRendererInfos = model.GetComponentsInChildren<Renderer>(true)
				.Where(renderer => renderer is MeshRenderer || renderer is SkinnedMeshRenderer)
				.Select(renderer => new CharacterModel.RendererInfo {
					renderer = renderer,
					defaultMaterial = renderer.sharedMaterial,
					defaultShadowCastingMode = renderer.shadowCastingMode,
					ignoreOverlays = false,
					hideOnDeath = false
				})
				.ToArray();

			if (!model.GetComponent<ChildLocator>()) {
				model.AddComponent<ChildLocator>();
			}

			// Takes the first collider that is not a hitbox. If none exists, the model keeps its
			// CharacterModel but gets no HurtBoxGroup.
			var collider = model.GetComponentsInChildren<Collider>(true).FirstOrDefault(collider => !collider.GetComponent<HitBox>());
			if (!collider) {
				Log.Warning(body.name + ": No collider found on the model. The drone cannot be hit.");
				return;
			}

			var hurtBoxGroup = model.AddComponent<HurtBoxGroup>();
			// This single hurt box is both the bullseye and the main hurt box, so it is the only
			// thing that can be hit.
			var hurtBox = collider.gameObject.AddComponent<HurtBox>();
			hurtBox.gameObject.layer = LayerIndex.entityPrecise.intVal;
			hurtBox.healthComponent = body.GetComponent<HealthComponent>();
			hurtBox.isBullseye = true;
			hurtBox.damageModifier = HurtBox.DamageModifier.Normal;
			hurtBox.hurtBoxGroup = hurtBoxGroup;
			hurtBox.indexInGroup = 0;
			hurtBoxGroup.hurtBoxes = new[] { hurtBox };
			hurtBoxGroup.mainHurtBox = hurtBox;
			hurtBoxGroup.bullseyeCount = 1;
		}

		/// <summary>
		/// Removes colliders and hitboxes so the display cannot collide, then wraps it under a new
		/// root.
		/// </summary>
		private GameObject CreatePickupDisplay(GameObject model) {
			var display = PrefabAPI.InstantiateClone(model, model.name + "Display", false);
			foreach (var collider in display.GetComponentsInChildren<Collider>(true)) {
				UnityEngine.Object.DestroyImmediate(collider);
			}
			foreach (var hitBox in display.GetComponentsInChildren<HitBox>(true)) {
				UnityEngine.Object.DestroyImmediate(hitBox);
			}
			foreach (var hitBoxGroup in display.GetComponentsInChildren<HitBoxGroup>(true)) {
				UnityEngine.Object.DestroyImmediate(hitBoxGroup);
			}

			var root = new GameObject("Pickup" + name);
			root.transform.SetParent(display.transform.parent, false);
			display.transform.SetParent(root.transform, false);

			var localBounds = GetLocalModelBounds(root.transform);
			var mesh = new Mesh();
			mesh.name = "Pickup" + name + "Bounds";
			mesh.bounds = localBounds;

			// This renderer has no materials and its mesh holds only bounds, so it draws nothing;
			// it only gives the root renderer bounds that match the whole model.
			var renderer = root.AddComponent<SkinnedMeshRenderer>();
			renderer.sharedMesh = mesh;
			renderer.sharedMaterials = new Material[0];
			renderer.rootBone = null;
			renderer.updateWhenOffscreen = false;
			renderer.localBounds = localBounds;
			renderer.shadowCastingMode = ShadowCastingMode.Off;

			return root;
		}

		/// <summary>
		/// Returns the union of all mesh bounds, expressed in the root's local space.
		/// </summary>
		private static Bounds GetLocalModelBounds(Transform root) {
			var worldToRoot = root.worldToLocalMatrix;
			var hasBounds = false;
			var result = default(Bounds);

			void Include(Transform space, Bounds localBounds) {
				var matrix = worldToRoot * space.localToWorldMatrix;
				var min = localBounds.min;
				var max = localBounds.max;
				// Each bit of i picks min or max on one axis. For example, i = 5 (binary 101)
				// gives max.x, min.y and max.z, and i = 0..7 covers all eight corners.
				for (var i = 0; i < 8; i++) {
					var point = matrix.MultiplyPoint3x4(new Vector3(
						(i & 1) == 0 ? min.x : max.x,
						(i & 2) == 0 ? min.y : max.y,
						(i & 4) == 0 ? min.z : max.z));
					if (hasBounds) {
						result.Encapsulate(point);
					} else {
						// The first corner seeds a zero-size box, so the result never includes the
						// origin unless a corner lies there.
						result = new Bounds(point, Vector3.zero);
						hasBounds = true;
					}
				}
			}

			foreach (var renderer in root.GetComponentsInChildren<MeshRenderer>(true)) {
				var filter = renderer.GetComponent<MeshFilter>();
				if (filter && filter.sharedMesh) {
					Include(renderer.transform, filter.sharedMesh.bounds);
				}
			}
			foreach (var renderer in root.GetComponentsInChildren<SkinnedMeshRenderer>(true)) {
				if (renderer.sharedMesh) {
					// A skinned mesh's local bounds are relative to its root bone when one is set,
					// so that transform is used instead.
					Include(renderer.rootBone ? renderer.rootBone : renderer.transform, renderer.localBounds);
				}
			}

			if (!hasBounds) {
				// With no meshes at all, a unit cube at the origin is returned.
				result = new Bounds(Vector3.zero, Vector3.one);
			}

			return result;
		}

		private void ReplaceBrokenModel(GameObject customBrokenModel, Renderer highlightRenderer, GameObject[] interactableParts) {
			// The sparks effect is moved to the root first, so removing the old model base in
			// ReplaceModel does not destroy it.
			var brokenEffect = FindChildRecursive(brokenObject.transform, "BrokenDroneVFX");
			if (brokenEffect) {
				brokenEffect.SetParent(brokenObject.transform, false);
			}

			ReplaceModel(brokenObject, customBrokenModel);
			var highlight = brokenObject.GetComponent<Highlight>();
			if (!highlight) {
				highlight = brokenObject.AddComponent<Highlight>();
				// The color and strength are set only on a newly added Highlight; an existing one
				// keeps its settings and gets only the new target.
				highlight.highlightColor = Highlight.HighlightColor.interactive;
				highlight.strength = 1f;
			}
			highlight.targetRenderer = highlightRenderer;

			customBrokenModel.AddComponent<EntityLocator>().entity = brokenObject;
			foreach (var interactablePart in interactableParts) {
				if (interactablePart && !interactablePart.GetComponent<EntityLocator>()) {
					interactablePart.AddComponent<EntityLocator>().entity = brokenObject;
				}
			}

			if (brokenEffect) {
				brokenEffect.SetParent(customBrokenModel.transform, false);
				var sparksTransform = FindChildRecursive(brokenEffect, "Small Sparks, Mesh");
				var sparks = sparksTransform ? sparksTransform.GetComponent<ParticleSystem>() : null;
				// When the highlight target is a MeshRenderer, the sparks emit from its mesh edges
				// instead of the base drone's shape.
				if (sparks && highlightRenderer is MeshRenderer broken) {
					var shape = sparks.shape;
					shape.shapeType = ParticleSystemShapeType.MeshRenderer;
					shape.meshShapeType = ParticleSystemMeshShapeType.Edge;
					shape.meshRenderer = broken;
				}
			} else {
				Log.Warning(name + ": The broken drone effects were not found. The broken drone will not have sparks.");
			}
		}

		/// <summary>
		/// The search includes the root itself and inactive children, and returns the first
		/// transform with an exact name match.
		/// </summary>
		private static Transform FindChildRecursive(Transform root, string childName) {
			if (!root) {
				return null;
			}

			foreach (var child in root.GetComponentsInChildren<Transform>(true)) {
				if (child.name == childName) {
					return child;
				}
			}

			return null;
		}

		/// <summary>
		/// Copies the equipment drone's command skill family and targeting onto this drone. Any
		/// missing component leaves the cloned command unchanged.
		/// </summary>
		private void UseEquipmentDroneCommand(SkillLocator locator) {
			var receiver = droneBody.GetComponent<DroneCommandReceiver>();
			var baseBody = Load<GameObject>(RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_Drones.EquipmentDroneBody_prefab);
			var baseReceiver = baseBody ? baseBody.GetComponent<DroneCommandReceiver>() : null;
			if (!receiver || !receiver.commandSkill || !baseReceiver || !baseReceiver.commandSkill) {
				Log.Warning(name + ": The drone command components were not found. The drone keeps the Gunner Drone command.");
				return;
			}

			// If the command skill and the primary skill are the same slot, changing its family
			// would also replace the primary, so the change is skipped.
			if (receiver.commandSkill == locator.primary) {
				Log.Warning(name + ": The drone command shares the primary skill slot. The drone keeps its primary as the command.");
				return;
			}

			receiver.commandSkill._skillFamily = baseReceiver.commandSkill.skillFamily;
			receiver.targetType = baseReceiver.targetType;
			receiver.targetDistance = baseReceiver.targetDistance;
		}

		protected static void ReplacePrimarySkill(SkillLocator locator, SkillDef skillDef) {
			ContentAddition.AddSkillDef(skillDef);
			// The family is copied because the cloned body still references the base drone's
			// family asset; editing that asset in place would change the base drone too.
			var family = UnityEngine.Object.Instantiate(locator.primary.skillFamily);
			// The new family holds exactly one variant, so the given skill is the only primary
			// choice.
			family.variants = new[] { new SkillFamily.Variant() { skillDef = skillDef, unlockableDef = null, viewableNode = new ViewablesCatalog.Node("", false) } };
			locator.primary._skillFamily = family;
			ContentAddition.AddSkillFamily(family);
		}

		private DroneDef CreateDroneDef(DroneDef tierTemplate, GameObject displayPrefab, DroneDef commandTemplate) {
			// A copy of the tier template keeps its tier fields; if the template failed to load, a
			// blank DroneDef is used instead.
			var droneDef = tierTemplate ? UnityEngine.Object.Instantiate(tierTemplate) : ScriptableObject.CreateInstance<DroneDef>();
			droneDef.name = name;
			droneDef.bodyPrefab = droneBody;
			droneDef.displayPrefab = displayPrefab;
			droneDef.droneBrokenSpawnCard = iSpawnCard;
			droneDef.remoteOpBody = null;
			droneDef.remoteOpCost = 0;
			droneDef.requiredExpansion = null;
			droneDef.iconSprite = CreateSprite(droneBody.GetComponent<CharacterBody>().portraitIcon);
			droneDef.iconSpriteReference = null;
			droneDef.nameToken = TokenPrefix + "_NAME";
			droneDef.pickupToken = TokenPrefix + "_PICKUP";
			droneDef.descriptionToken = TokenPrefix + "_DESCRIPTION";
			droneDef.skillDescriptionToken = TokenPrefix + "_SKILL_DESCRIPTION";
			if (commandTemplate) {
				droneDef.droneTechCommandToken = commandTemplate.droneTechCommandToken;
			}
			if (tierTemplate) {
				// Sorts this drone just after its template. For example, a template position of 3
				// gives 3.5.
				droneDef.desiredSortPosition = tierTemplate.desiredSortPosition + 0.5f;
			}
			// A failed registration only logs a warning; the definition is still linked to the
			// broken object and returned.
			if (!ContentAddition.AddDroneDef(droneDef)) {
				Log.Warning(name + ": Failed to add the DroneDef.");
			}
			LinkBrokenObjectToDroneDef(droneDef);
			return droneDef;
		}

		private void LinkBrokenObjectToDroneDef(DroneDef linkedDroneDef) {
			var availability = brokenObject.GetComponent<DroneAvailability>();
			if (availability) {
				availability.droneDef = linkedDroneDef;
			}

			var inspectProvider = brokenObject.GetComponent<GenericInspectInfoProvider>();
			var behavior = brokenObject.GetComponent<SummonMasterBehavior>();
			InspectDef inspectDef = null;
			// The provider's inspect info is preferred, and the summon behaviour's is used as a
			// fallback; with neither, the broken object keeps no custom inspect data.
			if (inspectProvider && inspectProvider.InspectInfo) {
				inspectDef = inspectProvider.InspectInfo;
			} else if (behavior && behavior.inspectDef) {
				inspectDef = behavior.inspectDef;
			}
			if (!inspectDef) {
				return;
			}

			// The inspect definition is copied so the base broken drone's inspect panel is left
			// unchanged.
			var newInspectDef = UnityEngine.Object.Instantiate(inspectDef);
			newInspectDef.name = name + "BrokenInspectDef";
			if (newInspectDef.Info != null) {
				newInspectDef.Info.Visual = linkedDroneDef.iconSprite;
				newInspectDef.Info.VisualReference = null;
				newInspectDef.Info.TitleToken = linkedDroneDef.nameToken;
				newInspectDef.Info.DescriptionToken = linkedDroneDef.descriptionToken;
				// The title color is looked up only after RoR2Application.onLoad fires, rather
				// than during Initialize.
				RoR2Application.onLoad += () => {
					newInspectDef.Info.TitleColor = ColorCatalog.GetColor(linkedDroneDef.color);
				};
			}
			if (inspectProvider) {
				inspectProvider.InspectInfo = newInspectDef;
			}
			if (behavior) {
				behavior.inspectDef = newInspectDef;
			}
		}

		/// <summary>
		/// Only a Texture2D becomes a sprite, covering the whole texture with a centred pivot; any
		/// other texture leaves the icon null.
		/// </summary>
		private static Sprite CreateSprite(Texture icon) {
			if (!(icon is Texture2D texture)) {
				return null;
			}
			return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
		}

		protected static T Load<T>(string key) {
			// Blocks until the asset is loaded. On failure it logs an error and returns null,
			// which later dereferences in Initialize do not guard against.
			var result = Addressables.LoadAssetAsync<T>(key).WaitForCompletion();
			if (result == null) {
				Log.Error("Failed to load the addressable asset " + key + ".");
			}
			return result;
		}
	}
}
