// Stand-in for RoR2BepInExPack: the addressable keys of the game's assets that MoreDrones loads.
namespace RoR2BepInExPack {
	/// <summary>
	/// Holds only these keys, whereas the pack lists the game's whole asset catalog.
	/// </summary>
	public class GameAssetPathsBetter {
		public static class RoR2_Base_Drones {
			public const string iscBrokenDrone1_asset = "RoR2/Base/Drones/iscBrokenDrone1.asset";
			public const string Drone2_asset = "RoR2/Base/Drones/Drone2.asset";
			public const string EquipmentDrone_asset = "RoR2/Base/Drones/EquipmentDrone.asset";
			public const string EquipmentDroneBody_prefab = "RoR2/Base/Drones/EquipmentDroneBody.prefab";
		}

		public static class RoR2_DLC1_Railgunner {
			public const string RailgunnerMineAltDetonated_prefab = "RoR2/DLC1/Railgunner/RailgunnerMineAltDetonated.prefab";
		}

		public static class RoR2_Base_moon2 {
			public const string matMoonbatteryRangeIndicator_mat = "RoR2/Base/moon2/matMoonbatteryRangeIndicator.mat";
		}

		public static class RoR2_Base_WarCryOnMultiKill {
			public const string bdWarCryBuff_asset = "RoR2/Base/WarCryOnMultiKill/bdWarCryBuff.asset";
		}
	}
}
