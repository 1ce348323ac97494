using UnityEngine;
using UnityEngine.Networking;

namespace MoreDrones.Drones {
	public abstract class DroneDeathState : EntityStates.Drone.DeathState {
		protected abstract DroneBase Drone { get; }

		// Where the falling drone hits the ground, it leaves its broken drone to be bought again.
		public override void OnImpactServer(Vector3 contactPoint) {
			base.OnImpactServer(contactPoint);
			if (Drone.canBeRepurchased) {
				NetworkServer.Spawn(Object.Instantiate(Drone.iSpawnCard.prefab, contactPoint, Quaternion.identity));
			}
		}
	}
}
