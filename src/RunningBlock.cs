/*
 * A track block whose kill zone ends the game when the player falls in. It also exposes its
 * connector offsets so blocks can be placed end to end.
 */
using UnityEngine;
using Mivoza;

public class RunningBlock : MonoBehaviour {
    public GameObject startConnector;
    public GameObject endConnector;
    public GameObject killZone;
    public bool killZoneHit = false;
    private void Start() {
        killZone.GetComponent<Rigidbody>().OnCollisionEnter(otherCollision => {
            // Only the player's first fall is handled; other bodies and later hits are ignored.
            if (killZoneHit) return;
            if (otherCollision.gameObject.CompareTag("Player")) {
                killZoneHit = true;
                // The avatar's water line is set to the body's current height. Then the player is
                // switched to swimming, with movement disabled and the rigidbody made kinematic.
                DuckMovementRunningBeginner.instance.GetComponentInChildren<Avatar>().SetWaterLine(DuckMovementRunningBeginner.instance.GetComponentInChildren<Rigidbody>().position.y);
                DuckMovementRunningBeginner.instance.state = DuckMovementRunningBeginner.State.Swimming;
                DuckMovementRunningBeginner.instance.disabledMovement = true;
                DuckMovementRunningBeginner.instance.rigidbody.isKinematic = true;
                // Half a second later the water line is set to -999 and the game ends with false.
                Mivoza.Co.Wait(0.5f).Then(() => {
                    DuckMovementRunningBeginner.instance.GetComponentInChildren<Avatar>().SetWaterLine(-999);
                    TrainingGame.instance.GameOver(false);
                });
            }
        });
    }

    /// <summary>
    /// Local offset of the start connector. Subtracting it from a world point puts the block's
    /// start connector on that point.
    /// </summary>
    public Vector3 GetSpawnDifference() {
        return startConnector.transform.localPosition;
    }

    /// <summary>
    /// Straight-line world distance between the start and end connectors.
    /// </summary>
    public float GetStageDistance() {
        return Vector3.Distance(startConnector.transform.position, endConnector.transform.position);
    }
}
