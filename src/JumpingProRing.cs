/*
 * A scoring ring that FlumeLoader places over gaps. The first time the player passes through
 * within 1 unit of its z, it awards ring XP, collects its child coins, spins up and shrinks away.
 * Rings more than 20 behind the duck are removed.
 */
using System.Collections.Generic;
using Sirenix.Utilities;
using UnityEngine;
using Mivoza;

public class JumpingProRing : MonoBehaviour
{
    public List<Material> materials;
    public Rotate rotationScript;
    
    private float defaultRotationSpeed;
    private bool hit;

    private void Start()
    {
        defaultRotationSpeed = rotationScript.speed;
        hit = false;
    }
    
    public void Init(int index)
    {
        // The index wraps over four materials; FlumeLoader passes 0 or 2.
        GetComponent<MeshRenderer>().material = materials[index % 4];
    }

    private void Update()
    {
        if (transform.position.z < JumpingProDuck.instance.rb.position.z - 20)
            Destroy(gameObject);
    }

    private void OnTriggerStay(Collider other)
    {
        if (!other.gameObject.CompareTag("Player")) return;
        // OnTriggerStay fires every physics step while overlapping, so the hit flag limits the XP
        // to once.
        if (hit || Mathf.Abs(transform.position.z - JumpingProDuck.instance.rb.position.z) > 1) return;
        
        hit = true;
        
        RumbleManager.QuietFast();
        
        //we hit the ring!
        ((JumpingProTrainingGame)TrainingGame.instance).AddRingXp();

        GetComponentsInChildren<Coin>().ForEach(coin => coin.CollectCoin());
        
        // The spin rises to 6× over 0.5 s while the ring shrinks to nothing between 0.2 s and 0.5
        // s, and then it is destroyed.
        Co.Animate(0.5f, f =>
            {
                rotationScript.SetSpeed(defaultRotationSpeed * (1 + f * 5));
            }, Co.Ease.Out);

        Co.Wait(0.2f)
            .Animate(0.3f, f =>
            {
                transform.SetScaleXYZ(1 - f);
            })
            .Then(() => Destroy(gameObject));
    }
}
