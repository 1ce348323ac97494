// Stand-in for the game's assemblies (namespaces RoR2, RoR2.CharacterAI, RoR2.Skills, RoR2.Projectile and
// EntityStates): plain component and asset classes with the fields that MoreDrones sets or reads, the
// stock assets that it loads (registered under their keys when RoR2Application wakes), and the parts of a
// session that the host example plays: the director building a stage's interactables, a purchase, a death.
using System;
using System.Collections.Generic;
using EntityStates;
using RoR2.CharacterAI;
using RoR2.Projectile;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Rendering;
using static RoR2BepInExPack.GameAssetPathsBetter;

namespace RoR2 {
	public class RoR2Application : MonoBehaviour {
		public static Action onLoad;

		// The game starts: its stock assets are built out of the scene and registered under their keys.
		private void Awake() {
			var holder = new GameObject("StockAssets");
			holder.SetActive(false);
			GameObject Child(GameObject parent, string name, params Type[] components) {
				var child = new GameObject(name, components);
				child.transform.SetParent(parent.transform, false);
				return child;
			}
			SkillFamily Family(string skillName) {
				var family = ScriptableObject.CreateInstance<SkillFamily>();
				family.variants = new[] { new SkillFamily.Variant { skillDef = new SkillDef { name = skillName } } };
				return family;
			}

			var body = Child(holder, "Drone1Body", typeof(CharacterBody), typeof(SkillLocator), typeof(GenericSkill), typeof(GenericSkill), typeof(DroneCommandReceiver), typeof(ModelLocator), typeof(HealthComponent), typeof(CharacterDeathBehavior), typeof(TeamComponent));
			body.GetComponent<CharacterBody>().baseNameToken = "DRONE_GUNNER_BODY_NAME";
			var skills = body.GetComponents<GenericSkill>();
			skills[0]._skillFamily = Family("Drone1Gun");
			skills[1]._skillFamily = Family("Drone1Command");
			body.GetComponent<SkillLocator>().primary = skills[0];
			body.GetComponent<DroneCommandReceiver>().commandSkill = skills[1];
			body.GetComponent<ModelLocator>().modelTransform = Child(Child(body, "Model Base"), "mdlDrone1", typeof(MeshFilter), typeof(MeshRenderer), typeof(Collider)).transform;
			body.GetComponent<CharacterDeathBehavior>().deathState = new SerializableEntityStateType(typeof(EntityStates.Drone.DeathState));

			var master = Child(holder, "Drone1Master", typeof(CharacterMaster), typeof(AISkillDriver), typeof(AISkillDriver));
			master.GetComponent<CharacterMaster>().bodyPrefab = body;
			master.GetComponents<AISkillDriver>()[1].skillSlot = SkillSlot.None;

			var broken = Child(holder, "Drone1Broken", typeof(PurchaseInteraction), typeof(SummonMasterBehavior), typeof(GenericDisplayNameProvider), typeof(Highlight), typeof(DroneAvailability), typeof(GenericInspectInfoProvider), typeof(ModelLocator));
			var purchase = broken.GetComponent<PurchaseInteraction>();
			purchase.cost = 40;
			purchase.displayNameToken = "DRONE_GUNNER_INTERACTABLE_NAME";
			broken.GetComponent<SummonMasterBehavior>().masterPrefab = master;
			var brokenModel = Child(Child(broken, "Model Base"), "mdlDrone1Broken", typeof(MeshFilter), typeof(MeshRenderer));
			broken.GetComponent<ModelLocator>().modelTransform = brokenModel.transform;
			broken.GetComponent<Highlight>().targetRenderer = brokenModel.GetComponent<MeshRenderer>();
			Child(Child(brokenModel, "BrokenDroneVFX"), "Small Sparks, Mesh", typeof(ParticleSystem));
			var inspect = ScriptableObject.CreateInstance<InspectDef>();
			inspect.Info = new InspectInfo { TitleToken = "DRONE_GUNNER_BODY_NAME", DescriptionToken = "DRONE_GUNNER_DESCRIPTION" };
			broken.GetComponent<GenericInspectInfoProvider>().InspectInfo = inspect;
			var card = ScriptableObject.CreateInstance<InteractableSpawnCard>();
			card.name = "iscBrokenDrone1";
			card.prefab = broken;
			card.directorCreditCost = 15;

			var equipmentBody = Child(holder, "EquipmentDroneBody", typeof(DroneCommandReceiver), typeof(GenericSkill));
			var receiver = equipmentBody.GetComponent<DroneCommandReceiver>();
			receiver.commandSkill = equipmentBody.GetComponent<GenericSkill>();
			receiver.commandSkill._skillFamily = Family("EquipmentDroneCommand");
			receiver.targetType = 1;
			receiver.targetDistance = 60;

			var mine = Child(holder, "RailgunnerMineAltDetonated", typeof(BuffWard), typeof(TeamFilter), typeof(SlowDownProjectiles), typeof(DestroyOnTimer));
			var ward = mine.GetComponent<BuffWard>();
			ward.radius = 8;
			ward.expires = true;
			ward.expireDuration = 6;
			ward.invertTeamFilter = true;
			ward.buffDef = new BuffDef { name = "bdSlow80" };
			var area = Child(mine, "AreaIndicator");
			Child(area, "Sphere", typeof(MeshRenderer)).GetComponent<MeshRenderer>().sharedMaterials = new[] { new Material(), new Material() };
			Child(area, "SoftGlow", typeof(ParticleSystem));

			Addressables.assets[RoR2_Base_Drones.iscBrokenDrone1_asset] = card;
			Addressables.assets[RoR2_Base_Drones.Drone2_asset] = new DroneDef { name = "Drone2", desiredSortPosition = 2, color = ColorCatalog.ColorIndex.Tier2Item };
			Addressables.assets[RoR2_Base_Drones.EquipmentDrone_asset] = new DroneDef { name = "EquipmentDrone", droneTechCommandToken = "DRONE_EQUIPMENT_COMMAND" };
			Addressables.assets[RoR2_Base_Drones.EquipmentDroneBody_prefab] = equipmentBody;
			Addressables.assets[RoR2_DLC1_Railgunner.RailgunnerMineAltDetonated_prefab] = mine;
			Addressables.assets[RoR2_Base_moon2.matMoonbatteryRangeIndicator_mat] = new Material { name = "matMoonbatteryRangeIndicator" };
			Addressables.assets[RoR2_Base_WarCryOnMultiKill.bdWarCryBuff_asset] = new BuffDef { name = "bdWarCryBuff" };
		}
	}

	// The director building a stage's interactables: R2API's DirectorAPI hooks in here.
	public static class ClassicStageInfo {
		internal static Action<DccsPool, string> onRebuildCards;

		public static void RebuildCards(DccsPool interactableDccsPool, string sceneName) => onRebuildCards?.Invoke(interactableDccsPool, sceneName);
	}

	public static class Language {
		internal static readonly Dictionary<string, string> tokens = new Dictionary<string, string>();

		public static string GetString(string token) => tokens.TryGetValue(token, out var text) ? text : token;
	}

	public static class ColorCatalog {
		public enum ColorIndex { None, Tier1Item, Tier2Item }

		private static readonly Color[] colors = { Color.white, Color.white, new Color(0.47f, 0.73f, 0.16f) };

		public static Color GetColor(ColorIndex colorIndex) => colors[(int)colorIndex];
	}

	public static class ViewablesCatalog {
		public class Node {
			/// <summary>
			/// The name and folder flag are ignored in this stub, while the game's Node keeps them.
			/// </summary>
			public Node(string name, bool isFolder) { }
		}
	}

	public class CharacterBody : MonoBehaviour {
		public string baseNameToken, subtitleNameToken;
		public Texture portraitIcon;
		public float baseMaxHealth, levelMaxHealth, baseRegen, levelRegen, baseArmor, levelArmor, baseDamage, levelDamage, baseMoveSpeed, baseAcceleration;
	}

	public class CharacterMaster : MonoBehaviour {
		public GameObject bodyPrefab;
		public TeamIndex teamIndex;
		private CharacterBody body;

		public CharacterBody GetBody() => body;

		internal void SpawnBody(Vector3 position) {
			var bodyObject = Instantiate(bodyPrefab, position, Quaternion.identity);
			bodyObject.GetComponent<TeamComponent>().teamIndex = teamIndex;
			body = bodyObject.GetComponent<CharacterBody>();
		}
	}

	public class SummonMasterBehavior : MonoBehaviour {
		public GameObject masterPrefab;
		public InspectDef inspectDef;

		// A purchase: the master joins the player's team, its body takes this interactable's place.
		public CharacterMaster OpenSummon() {
			var master = Instantiate(masterPrefab).GetComponent<CharacterMaster>();
			master.teamIndex = TeamIndex.Player;
			master.SpawnBody(transform.position);
			DestroyImmediate(gameObject);
			// Pending Start calls run here at once, standing in for the engine's next frame, which
			// would run them later in the game.
			RunStarts();
			return master;
		}
	}

	public class CharacterDeathBehavior : MonoBehaviour {
		public SerializableEntityStateType deathState;

		// The body dies: its death state falls and hits the ground where the body was.
		public void OnDeath() {
			var state = (EntityStates.Drone.DeathState)Activator.CreateInstance(deathState.stateType);
			var position = transform.position;
			DestroyImmediate(gameObject);
			// The impact comes at once, at the body's last position, after the body is gone. In
			// the game, the death state enters the body's state machine and the drone falls first,
			// so the impact comes later at the contact point.
			state.OnImpactServer(position);
			RunStarts();
		}
	}

	public enum TeamIndex { Neutral, Player, Monster }

	public enum SkillSlot { None = -1, Primary }

	public class TeamComponent : MonoBehaviour {
		public TeamIndex teamIndex;
	}

	public class TeamFilter : MonoBehaviour {
		public TeamIndex teamIndex;
	}

	public class SkillLocator : MonoBehaviour {
		public GenericSkill primary;
	}

	public class GenericSkill : MonoBehaviour {
		public SkillFamily _skillFamily;
		public SkillFamily skillFamily => _skillFamily;
	}

	public class DroneCommandReceiver : MonoBehaviour {
		public GenericSkill commandSkill;
		public int targetType;
		public float targetDistance;
	}

	public class ModelLocator : MonoBehaviour {
		public Transform modelTransform, modelBaseTransform;
	}

	public class TemporaryOverlayInstance { }

	public class CharacterModel : MonoBehaviour {
		public CharacterBody body;
		public bool autoPopulateLightInfos;
		public int invisibilityCount;
		public List<TemporaryOverlayInstance> temporaryOverlays;
		public RendererInfo[] baseRendererInfos;

		public struct RendererInfo {
			public Renderer renderer;
			public Material defaultMaterial;
			public ShadowCastingMode defaultShadowCastingMode;
			public bool ignoreOverlays, hideOnDeath;
		}
	}

	public struct LayerIndex {
		public static readonly LayerIndex entityPrecise = new LayerIndex { intVal = 15 };
		public int intVal;
	}

	/// <summary>
	/// Empty in this stub: nothing tracks health or kills the body, unlike the game's
	/// HealthComponent.
	/// </summary>
	public class HealthComponent : MonoBehaviour { }

	public class ChildLocator : MonoBehaviour { }

	public class HitBox : MonoBehaviour { }

	public class HitBoxGroup : MonoBehaviour { }

	public class EntityLocator : MonoBehaviour {
		public GameObject entity;
	}

	public class HurtBox : MonoBehaviour {
		public enum DamageModifier { Normal }

		public HealthComponent healthComponent;
		public bool isBullseye;
		public DamageModifier damageModifier;
		public HurtBoxGroup hurtBoxGroup;
		public short indexInGroup;
	}

	public class HurtBoxGroup : MonoBehaviour {
		public HurtBox[] hurtBoxes;
		public HurtBox mainHurtBox;
		public int bullseyeCount;
	}

	public class BuffDef : ScriptableObject { }

	/// <summary>
	/// Only holds settings in this stub, while the game's BuffWard applies its buff to characters
	/// within its radius.
	/// </summary>
	public class BuffWard : MonoBehaviour {
		public float radius, expireDuration;
		public bool expires, invertTeamFilter;
		public BuffDef buffDef;
	}

	/// <summary>
	/// Empty here, so nothing is ever destroyed on a timer, while the game's DestroyOnTimer
	/// destroys its object once its duration has passed.
	/// </summary>
	public class DestroyOnTimer : MonoBehaviour { }

	public class PurchaseInteraction : MonoBehaviour {
		public int cost;
		public string contextToken, displayNameToken;
		/// <summary>
		/// Networkcost only sets cost in this stub, while the game's generated property also marks
		/// the value dirty so that it syncs to clients.
		/// </summary>
		public int Networkcost { get => cost; set => cost = value; }
	}

	public class GenericDisplayNameProvider : MonoBehaviour {
		public string displayToken;
	}

	public class Highlight : MonoBehaviour {
		public enum HighlightColor { interactive }

		public Renderer targetRenderer;
		public HighlightColor highlightColor;
		public float strength;
	}

	public class DroneAvailability : MonoBehaviour {
		public DroneDef droneDef;
	}

	[Serializable]
	public class InspectInfo {
		public Sprite Visual;
		public object VisualReference;
		public string TitleToken, DescriptionToken;
		public Color TitleColor;
	}

	public class InspectDef : ScriptableObject {
		public InspectInfo Info;
	}

	public class GenericInspectInfoProvider : MonoBehaviour {
		public InspectDef InspectInfo;
	}

	public class SpawnCard : ScriptableObject {
		public GameObject prefab;
		public int directorCreditCost;
	}

	public class InteractableSpawnCard : SpawnCard {
		public bool slightlyRandomizeOrientation, orientToFloor;
	}

	public class DirectorCore {
		public enum MonsterSpawnDistance { Standard, Close }
	}

	public class DirectorCard {
		public SpawnCard spawnCard;
		public int selectionWeight;
		public DirectorCore.MonsterSpawnDistance spawnDistance;
		public bool preventOverhead;
	}

	public class DirectorCardCategorySelection : ScriptableObject {
		public Category[] categories;

		public struct Category {
			public string name;
			public DirectorCard[] cards;
		}
	}

	public class DccsPool : ScriptableObject {
		public Category[] poolCategories;

		public class Category {
			public PoolEntry[] alwaysIncluded;
		}

		public class PoolEntry {
			public DirectorCardCategorySelection dccs;
		}
	}

	public class DroneDef : ScriptableObject {
		public GameObject bodyPrefab, displayPrefab, remoteOpBody;
		public InteractableSpawnCard droneBrokenSpawnCard;
		public int remoteOpCost;
		public ScriptableObject requiredExpansion;
		public Sprite iconSprite;
		public object iconSpriteReference;
		public string nameToken, pickupToken, descriptionToken, skillDescriptionToken, droneTechCommandToken;
		public float desiredSortPosition;
		public ColorCatalog.ColorIndex color;
	}
}

namespace RoR2.Skills {
	public class SkillDef : ScriptableObject { }

	public class SkillFamily : ScriptableObject {
		public Variant[] variants;

		public struct Variant {
			public SkillDef skillDef;
			public ScriptableObject unlockableDef;
			public ViewablesCatalog.Node viewableNode;
		}
	}
}

namespace RoR2.CharacterAI {
	public class AISkillDriver : MonoBehaviour {
		public enum AimType { AtMoveTarget, AtCurrentEnemy }

		public SkillSlot skillSlot;
		public AimType aimType;
	}
}

namespace RoR2.Projectile {
	/// <summary>
	/// Empty here, while the game's component slows the projectiles that enter it.
	/// </summary>
	public class SlowDownProjectiles : MonoBehaviour { }
}

namespace EntityStates {
	public class EntityState { }

	public struct SerializableEntityStateType {
		public SerializableEntityStateType(Type stateType) {
			this.stateType = stateType;
		}

		public Type stateType { get; }
	}
}

namespace EntityStates.Drone {
	public class DeathState : EntityState {
		// The falling drone hits the ground on the server.
		public virtual void OnImpactServer(Vector3 contactPoint) { }
	}
}
