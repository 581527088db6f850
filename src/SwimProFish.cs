/*
 * Makes a fish join a chain behind the duck once the duck swims close, then trail its leader with
 * a per-fish wobble. The first fish follows the duck and each later one follows the fish before
 * it, as returned by SwimmingPro.AddFish. When the duck dies, the chain breaks up and any fish
 * above the water sinks. The material's water line and tint follow whether the camera is above or
 * below the surface.
 */
using UnityEngine;
using Mivoza;
using Random = UnityEngine.Random;

public class SwimProFish : MonoBehaviour {

    private bool following;
    private Transform followObject;
    private float smoothTime = 0.5f;
    private SwimmingPro swimmingPro;
    private int seed;
    private Vector3 targetPosition;
    private Vector3 velocity;
    private Renderer fishRenderer;

    public bool settled;

    void Start() {
        swimmingPro = TrainingGame.GetInstance<SwimmingPro>();
        fishRenderer = GetComponentInChildren<Renderer>();
        // A fish that has not latched on faces a random side. LatchOn sets this back to 1.
        transform.SetScaleX(Random.value > 0.5f? 1 : -1);
    }

    void FixedUpdate() {
        if ( settled)
            return;

        // A fish above the surface sinks at 4 units/s until its y drops below -0.5.
        if (swimmingPro.dead && following) {
            if (transform.position.y > 0)
                Co.DoUntil(() => transform.position.y < -0.5f, () => {
                    transform.position += Vector3.down * Time.deltaTime * 4;
                });
            following = false;
        }

        if (following == false && !swimmingPro.dead && Vector2.Distance(swimmingPro.duckRb.position, transform.position) < 3) {
            LatchOn();
        }

        if (following) {
            // A fish keeps 1 unit from the duck but only 0.1 from another fish.
            float followDistance = followObject == swimmingPro.duckRb.transform? 1 : 0.1f;

            if (Vector2.Distance(followObject.position, transform.position) > followDistance) {
                // The target is the point on the line from the leader toward this fish at exactly
                // followDistance from the leader.
                targetPosition = followObject.position + (transform.position - followObject.position).normalized * followDistance;

                float randomX = Mathf.PerlinNoise1D(Time.timeSinceLevelLoad + seed).Lerp(-0.1f, 0.1f);
                float randomY = Mathf.PerlinNoise1D(Time.timeSinceLevelLoad + seed * 2).Lerp(-0.1f, 0.1f);
                float randomZ = Mathf.PerlinNoise1D(Time.timeSinceLevelLoad + seed * 3).Lerp(-0.5f, 0.5f);
                
                // The wobble grows with the fish's place in the chain, so the first fish (index 0)
                // gets none.
                targetPosition += new Vector3(randomX, randomY, randomZ) * swimmingPro.followingFish.IndexOf(transform);
            }

            transform.position = Vector3.SmoothDamp(transform.position, targetPosition, ref velocity, smoothTime, 999, Time.fixedDeltaTime);
            // Following starts loose and tightens: from 0.5 it drops by one step each update until
            // it is no longer above 0.1, about 20 steps at 0.02.
            if(smoothTime > 0.1f)
                smoothTime -= Time.fixedDeltaTime;
        }
        
        transform.Billboard();
        transform.SetLocalRotation((targetPosition-transform.position).ToAngle());
    }

    private void LateUpdate() {
        fishRenderer.material.SetFloat("_Water_Line", CameraFinder.main.transform.position.y > 0? 0 : -999);
        fishRenderer.material.SetColor("_Tint", (CameraFinder.main.transform.position.y > 0? 0f : 0.25f).Lerp(Color.white, ExtensionMethods.HexToColor("3583C3")));
    }

    private void LatchOn() {
        following = true;
        followObject = swimmingPro.AddFish(transform);
        // Each fish samples the Perlin noise at its own offset, so fish do not wobble in step.
        seed  = this.GetHashCode() % 999999;
        transform.SetScaleX(1);
    }
}
