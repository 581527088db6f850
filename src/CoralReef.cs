/*
 * Acts as a checkpoint in the swimming training game. The first time the duck moves past the
 * reef's x position, every following fish settles at a random point around the reef. The player
 * earns 2 XP per fish, the list is cleared and coralled is reset.
 */
using UnityEngine;
using Mivoza;

public class CoralReef : MonoBehaviour
{
    public Vector2 size;
    bool passed;
    SwimmingPro swimmingPro;
    void Start()
    {
        swimmingPro = TrainingGame.GetInstance<SwimmingPro>();
    }
    void Update()
    {
        // Set once the duck has passed, so the reef only triggers one time.
        if(passed) return;
        if(swimmingPro.duckRb.transform.position.x > transform.position.x)
        {
            passed = true;

            foreach(var fish in swimmingPro.followingFish)
            {
                var targetPosition = transform.position;
                // Offsets range up to size.x on either side, and likewise size.y vertically.
                targetPosition += Vector3.right * Random.Range(-size.x, size.x);
                targetPosition += Vector3.up * Random.Range(-size.y, size.y);
                fish.GetComponent<SwimProFish>().settled = true;
                var startPosition = fish.transform.position;
                fish.SetRotation((targetPosition - startPosition).ToAngle());
                // Each fish glides over a random 1 to 2 seconds.
                Mivoza.Co.AnimateFixed(Random.Range(1f, 2f), f => {
                    fish.position = f.Lerp(startPosition, targetPosition);
                }, Mivoza.Co.Ease.InOut);
            }
            // For example, 4 following fish award 8 XP.
            TrainingGame.instance.AddXp(swimmingPro.followingFish.Count * 2, swimmingPro.duckRb.position + Vector2.up);

            swimmingPro.followingFish.Clear();
            swimmingPro.coralled = false;
        }
    }

    private void OnDrawGizmos()
    {
        Gizmos.DrawWireCube(transform.position, size);
    }
}
