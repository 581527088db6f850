/*
 * Opens this prize chest with a short slow-motion close-up once the duck passes nearby. Start
 * takes the shared SwimmingPro, then the update loop watches for the duck and runs the timing
 * sequence.
 */
using UnityEngine;
using Mivoza;

public class SwimProChest : PrizeChest {
    
    private SwimmingPro swimmingPro;

    private void Start() {
        swimmingPro = TrainingGame.GetInstance<SwimmingPro>();
        SetUIValues(swimmingPro.prizeChestUI);
        Init(ProDropTable().Roll());
    }

    private void Update() {
        if(opened)
            return;

        // The duck must be within 15 units, above the water and rising faster than 1 unit/s. Time
        // scale and fixedDeltaTime are scaled together (0.25/0.005 = 50 physics steps per real
        // second, as at 1/0.02), so physics stays smooth while slowed.
        if (Vector2.Distance(transform.position, swimmingPro.duckRb.position) < 15 && 
            swimmingPro.duckRb.position.y > 0 && 
            swimmingPro.duckRb.velocity.y > 1) {
            swimmingPro.closeView = true;
            Co.Animate(0.1f, f => {
                Time.timeScale = f.Lerp(1, 0.25f);
                Time.fixedDeltaTime = f.Lerp(0.02f, 0.005f);
            }, Co.Ease.Linear).Then(() => {
                Open(2);
            }).Wait(0.5f).Animate(0.1f, f => {
                Time.timeScale = f.Lerp(0.25f, 1);
                Time.fixedDeltaTime = f.Lerp(0.005f, 0.02f);
            }, Co.Ease.Linear).Then(() => {
                swimmingPro.closeView = false;
            });
        }
    }
}
