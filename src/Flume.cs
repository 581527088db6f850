/*
 * Represents one segment of a chute. Its two joint points are stored as offsets from the object's
 * position, so they move with it, and the parent's FlumeGroup gathers the segments together. When
 * a Player-tagged collider enters the death plane, the current training game, cast to
 * JumpingProTrainingGame, ends. Init randomly shows at most one of the coin groups.
 */
using UnityEngine;
using Mivoza;

public class Flume : MonoBehaviour
{
    public bool canStartGroup;
    public bool jumpAtEnd;
    public bool gold;

    public Vector3 startJointLocal;
    public Vector3 endJointLocal;

    public Vector3 startJoint { get => startJointLocal + transform.position; }
    public Vector3 endJoint { get => endJointLocal + transform.position; }
    /// <summary>
    /// Equals position + (endJointLocal - startJointLocal). For example, joints at local (0,0,0)
    /// and (0,0,5) give position + (0,0,5).
    /// </summary>
    public Vector3 endTarget { get => transform.position + (endJoint - startJoint); }

    public float length { get => Vector3.Distance(endJoint, startJoint); }

    public Collider deathPlane;

    public System.Collections.Generic.List<GameObject> coinGroups;

    public FlumeGroup group { get => transform.parent.GetComponent<FlumeGroup>(); }

    void Start()
    {
        deathPlane.gameObject.OnTriggerEnter(other =>
        {
            if (other.gameObject.CompareTag("Player"))
            {
                (TrainingGame.instance as JumpingProTrainingGame).EndGame();
            }
        });
    }

    void OnDrawGizmos()
    {
        Gizmos.color = Color.red;
        Gizmos.DrawSphere(startJoint, 0.2f);
        Gizmos.DrawSphere(endJoint, 0.2f);
    }

    public void Init()
    {
        if(coinGroups.Count == 0) { return; }
        // The integer Random.Range excludes its upper bound, so with 4 groups the roll is 0..11.
        // Only rolls 0..3 match an index, so one group shows a third of the time and none
        // otherwise.
        var coinGenerationSeed = Random.Range(0, coinGroups.Count * 3);
        coinGroups.ForEach(cg => cg.SetActive(coinGroups.IndexOf(cg) == coinGenerationSeed));
    }
}
