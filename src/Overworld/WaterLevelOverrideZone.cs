/*
 * Overrides the main duck's water line while the player is inside this trigger, and sets it back
 * to the overworld manager's level on exit.
 */
using UnityEngine;
using Mivoza;

namespace Overworld {
    public class WaterLevelOverrideZone : MonoBehaviour {

        public float waterLevel;

        Collider trigger;

        void Awake() {
            gameObject.OnTriggerEnter(other => {
                if (other.gameObject.CompareTag("Player")) {
                    Avatar.mainDuckAvatar.SetWaterLine(waterLevel);
                }
            });
            
            gameObject.OnTriggerExit(other => {
                if (other.gameObject.CompareTag("Player")) {
                    Avatar.mainDuckAvatar.SetWaterLine(OverworldManager.instance.waterLevel);
                }
            });
        }
    }
}
