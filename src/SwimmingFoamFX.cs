using UnityEngine;
using UnityEngine.VFX;

//put this script on the duck
//this script manages the disabling of foam and bubbles vfx when the duck is above 
//or under the surface of the water, otherwise they will persist on the ground 

public class SwimmingFoamFX : MonoBehaviour
{
    //child gameobject that has a visual effect graph
    public GameObject effect;

    VisualEffect vfx;
    bool changeState;

    //spawncount boundaries that is set in the visual effect graph
    public Vector2 spawnCounts = new Vector2(4,10);

    void Awake()
    {
        vfx = effect.GetComponent<VisualEffect>();
    }

    void Update()
    {
        //if the duck is away from the surface of the water
        if(gameObject.transform.position.y < -0.5f || gameObject.transform.position.y > 0.5f){

            vfx.SetFloat("bubbleSpawnCount", 0);
            vfx.SetFloat("foamSpawnCount", 0);

            changeState = true;
            return;

        }

        //if the duck is at the surface of the water
        if(gameObject.transform.position.y >= -0.5f || gameObject.transform.position.y < 0.5f) {

            // x feeds bubbles and y feeds foam, 4 and 10 by default.
            vfx.SetFloat("bubbleSpawnCount", spawnCounts.x);
            vfx.SetFloat("foamSpawnCount", spawnCounts.y);

            changeState = false;

        }

    }

}
