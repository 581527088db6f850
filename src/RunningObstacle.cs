/*
 * Base for track stages. Touching the entry trigger shifts the follow camera, fires onEnter and
 * passes the stage's jumping flag to RunningExtraMovement. An optional kill zone ends the game one
 * second after the player touches it. Subclasses supply SpawnMiddleBlocks, a coroutine given a
 * doAfter callback.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Unity.VisualScripting;
using UnityEngine.Events;
using Mivoza;

public abstract class RunningObstacle : MonoBehaviour {

    public GameObject entryConnector;
    public GameObject exitConnector;

    public GameObject entryTrigger;
    public GameObject killZone;

    public Vector3 cameraOffset;

    public bool isJumpingStage;

    [HideInInspector]
    public UnityEvent onEnter;
    private void Start() {
        // The kill zone is optional; without one, no collision handler is registered.
        if (killZone.IsUnityNull()) {
            return;
        }
        killZone.GetComponent<Rigidbody>().OnCollisionEnter(otherCollision => {
            if (otherCollision.gameObject.CompareTag("Player")) {
                Debug.Log("DONE");
                Mivoza.Co.Wait(1).Then(() => {
                    TrainingGame.instance.GameOver(false);
                });
            }
        });
    }

    public void OnObstacleEnter(Collider other) {
        if (!other.CompareTag("Player")) {
            return;
        }
        TrainingGame.instance.GetComponent<FollowCam>().AddOffset(cameraOffset);
        // The trigger is turned off so one stage reacts to only a single entry.
        entryTrigger.SetActive(false);
        onEnter?.Invoke();
        // Switching from jumping to non-jumping waits until RunningExtraMovement reports grounded.
        // Any other change applies at once.
        if (!isJumpingStage && RunningExtraMovement.instance.isJumpingStage) {
            Mivoza.Co.WaitUntil(() => RunningExtraMovement.instance.isGrounded).Then(() => {
                RunningExtraMovement.instance.isJumpingStage = isJumpingStage;
            });
        } else {
            RunningExtraMovement.instance.isJumpingStage = isJumpingStage;
        }
    }

    public Vector3 GetSpawnDifference() {
        return entryConnector.transform.localPosition;
    }

    /// <summary>
    /// Gives secondBlock a position that puts its start connector on firstBlock's end connector:
    /// the end connector's world position minus the start connector's local offset.
    /// </summary>
    protected Vector3 GetSpawnPosition(GameObject firstBlock, GameObject secondBlock) {
        return firstBlock.GetComponent<RunningBlock>().endConnector.transform.position - secondBlock.GetComponent<RunningBlock>().GetSpawnDifference();
    }

    public abstract IEnumerator SpawnMiddleBlocks(System.Action doAfter);
}
