using MoreDrones.Drones;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace MoreDrones.Components {
	public class BoosterDroneWard : MonoBehaviour {
		// The ward is a child of the body, so it follows the drone and goes when the body goes.
		private void Start() {
			if (!NetworkServer.active) {
				return;
			}

			var ward = Instantiate(BoosterDrone.instance.wardPrefab, transform);
			ward.GetComponent<TeamFilter>().teamIndex = GetComponent<TeamComponent>().teamIndex;
			NetworkServer.Spawn(ward);
		}
	}
}
