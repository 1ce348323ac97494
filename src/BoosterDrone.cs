/*
 * Defines the Booster Drone, a drone variant that is configured by overriding DroneBase properties
 * and by building a buff-ward prefab it does not spawn itself. The ward is cloned from the
 * Railgunner's detonated alt mine, then recolored and turned into a non-expiring field that grants
 * the war-cry buff to its own team. Setup stores that prefab in wardPrefab, adds a
 * BoosterDroneWard component to the drone body and stops the AI from using the primary skill. The
 * static instance is how BoosterDeathState reaches the drone's data.
 */
using MoreDrones.Components;
using R2API;
using RoR2;
using RoR2.CharacterAI;
using RoR2.Projectile;
using RoR2BepInExPack;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MoreDrones.Drones
{
    public class BoosterDrone : DroneBase
    {
        /// <summary>
        /// Set by the constructor, so it points at the most recently constructed BoosterDrone;
        /// BoosterDeathState reads it.
        /// </summary>
        public static BoosterDrone instance { get; private set; }
        public GameObject wardPrefab { get; private set; }
        public float wardRadius { get; private set; } = 20f;

        public BoosterDrone()
        {
            instance = this;
        }

        public override string ConfigName => "Booster Drone";
        public override string TokenPrefix => "MOREDRONES_BOOSTER";
        public override string BundleBodyName => "BoosterDroneBody.prefab";
        public override string BundleBrokenName => "BrokenBoosterDrone.prefab";
        public override string BundleBrokenModelPath => "Model Base/model";
        public override int PurchaseCost => 40;
        public override int DirectorCost => 20;
        public override DirectorAPI.Stage[] Stages => new[]
        {
            DirectorAPI.Stage.TitanicPlains,
            DirectorAPI.Stage.DistantRoost,
            DirectorAPI.Stage.SiphonedForest,
            DirectorAPI.Stage.WetlandAspect,
            DirectorAPI.Stage.AbandonedAqueduct,
            DirectorAPI.Stage.AphelianSanctuary,
            DirectorAPI.Stage.RallypointDelta,
            DirectorAPI.Stage.ScorchedAcres,
            DirectorAPI.Stage.SulfurPools,
            DirectorAPI.Stage.AbyssalDepths,
            DirectorAPI.Stage.SirensCall,
            DirectorAPI.Stage.SunderedGrove,
            DirectorAPI.Stage.SkyMeadow,
        };
        public override Type DeathStateType => typeof(BoosterDeathState);
        public override string TierTemplateKey => GameAssetPathsBetter.RoR2_Base_Drones.Drone2_asset;
        /// <summary>
        /// Rebuilt on every read, so both descriptions show wardRadius as it is at that moment;
        /// with the default of 20 they read "20m".
        /// </summary>
        public override Dictionary<string, string> Tokens => new Dictionary<string, string>
        {
            { "MOREDRONES_BOOSTER_NAME", "Booster Drone" },
            { "MOREDRONES_BOOSTER_INTERACTABLE_NAME", "Broken Booster Drone" },
            { "MOREDRONES_BOOSTER_CONTEXT", "Repair Booster Drone" },
            { "MOREDRONES_BOOSTER_PICKUP", "Empowers nearby allies." },
            { "MOREDRONES_BOOSTER_DESCRIPTION", $"Projects a field that sends allies within <style=cIsUtility>{wardRadius}m</style> into a <style=cIsDamage>frenzy</style>, increasing <style=cIsUtility>movement speed</style> and <style=cIsDamage>attack speed</style>." },
            { "MOREDRONES_BOOSTER_SKILL_DESCRIPTION", $"Boost: Allies within <style=cIsUtility>{wardRadius}m</style> gain <style=cIsDamage>frenzy</style>." },
        };

        protected override void SetupConfig()
        {
            // The current wardRadius (20 by default) is the config default, and the bound value
            // replaces it.
            wardRadius = config.Bind(configCategory, "Ward Radius", wardRadius, "Radius of the field that empowers allies.").Value;
        }

        protected override void Setup(CharacterBody body, SkillLocator locator, AISkillDriver[] skillDrivers)
        {
            // The ward radius set below is the value wardRadius holds when Setup runs, so a
            // configured radius is used only if SetupConfig has already run.
            wardPrefab = PrefabAPI.InstantiateClone(Load<GameObject>(GameAssetPathsBetter.RoR2_DLC1_Railgunner.RailgunnerMineAltDetonated_prefab), "MoreDronesBoosterWard", false);

            var areaIndicator = wardPrefab.transform.Find("AreaIndicator");
            Transform sphere = areaIndicator ? areaIndicator.Find("Sphere") : null;
            MeshRenderer sphereRenderer = sphere ? sphere.GetComponent<MeshRenderer>() : null;
            // The length check guards the write to index 1; if the sphere or its second material
            // is missing, the indicator keeps its cloned look.
            if (sphereRenderer && sphereRenderer.sharedMaterials.Length > 1)
            {
                Material[] sharedMaterials = sphereRenderer.sharedMaterials;
                sharedMaterials[1] = Load<Material>(GameAssetPathsBetter.RoR2_Base_moon2.matMoonbatteryRangeIndicator_mat);
                sphereRenderer.sharedMaterials = sharedMaterials;
            }
            Transform softGlow = areaIndicator ? areaIndicator.Find("SoftGlow") : null;
            ParticleSystem softGlowParticles = softGlow ? softGlow.GetComponent<ParticleSystem>() : null;
            if (softGlowParticles)
            {
                // MainModule wraps the particle system, so setting startColor on this local copy
                // still changes the particles.
                ParticleSystem.MainModule particleMain = softGlowParticles.main;
                particleMain.startColor = Color.white;
            }

            BuffWard buffWard = wardPrefab.GetComponent<BuffWard>();
            // With expires off, the ward does not end on its own.
            buffWard.expires = false;
            buffWard.expireDuration = 10000f;
            // With the filter not inverted, the buff goes to the ward's own team.
            buffWard.invertTeamFilter = false; //Don't target enemies
            buffWard.radius = wardRadius;
            buffWard.buffDef = Load<BuffDef>(GameAssetPathsBetter.RoR2_Base_WarCryOnMultiKill.bdWarCryBuff_asset);

            SlowDownProjectiles slowProjectiles = wardPrefab.GetComponent<SlowDownProjectiles>();
            // Removing the mine's projectile-slowing and self-destruct components leaves the clone
            // as a persistent buff field only.
            if (slowProjectiles) UnityEngine.Object.DestroyImmediate(slowProjectiles);
            DestroyOnTimer destroyTimer = wardPrefab.GetComponent<DestroyOnTimer>();
            if (destroyTimer) UnityEngine.Object.DestroyImmediate(destroyTimer);

            droneBody.AddComponent<BoosterDroneWard>();

            //Prevent primary usage
            foreach (AISkillDriver skillDriver in skillDrivers)
            {
                // A driver whose slot is None has no skill to fire, so the remaining drivers still
                // direct the drone while the primary is never used.
                if (skillDriver && skillDriver.skillSlot == SkillSlot.Primary)
                {
                    skillDriver.skillSlot = SkillSlot.None;
                }
            }
        }
    }

    public class BoosterDeathState : DroneDeathState
    {
        protected override DroneBase Drone => BoosterDrone.instance;
    }
}
