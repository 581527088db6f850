/*
 * Grows a sunflower and reveals the enterCloudRepublicZone object once the cutscene plays or its
 * save flag is set. PlayObstacleClearCutscene starts the animation, disables WorldCamera, hides an
 * NPC and marks dialogue in progress. PrepareCutscene, WaterSunflower, SunflowerStartGrowing,
 * SunflowerGrown and EndCutscene are public steps. They place the champion, switch cameras,
 * animate the watering can, rumble and reveal the sunflower. While watering is true, Update cycles
 * the can's sprites. EndCutscene clears the dialogue flag and queues a popup about the sunflower.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Mivoza;

namespace Overworld.PostTournamentCutscenes
{
    public class SunflowerRavinePostTournamentCutscene : PostTournamentCutscene
    {
        public GameObject sunflower;
        public GameObject cutsceneAnimation;
        public GameObject npcToHide;
        public Transform championRig;
        public GameObject wateringCan;
        public Sprite wateringCanDefaultSprite;
        public List<Sprite> wateringCanWateringSprites;
        public GameObject enterCloudRepublicZone;
        public Vector3 championWaterPlantPosition;
        public Camera cutsceneCamera;

        /// <summary>
        /// The watering flag, the seconds since the last sprite swap, and the index into
        /// wateringCanWateringSprites together drive the can animation in Update.
        /// </summary>
        private bool watering;
        private float timeLastSpriteChange;
        private int currentSpriteIndex;

        private void Awake()
        {
            sunflower.SetActive(overworldAreaSave.postTournamentCutsceneViewed);
            enterCloudRepublicZone.SetActive(overworldAreaSave.postTournamentCutsceneViewed);
            cutsceneAnimation.SetActive(false);
            wateringCan.Deactivate();
            watering = false;
        }

        // Update is called once per frame
        void Update()
        {
            if (watering)
            {
                // The sprite changes once more than 0.2 s have built up. The timer resets to 0
                // instead of carrying over the excess. Example with 3 sprites: index 2 becomes 3,
                // 3 reaches Count, so it wraps to 0.
                timeLastSpriteChange += Time.deltaTime;
                if (timeLastSpriteChange > 0.2f)
                {
                    timeLastSpriteChange = 0f;
                    currentSpriteIndex++;
                    if (currentSpriteIndex >= wateringCanWateringSprites.Count)
                    {
                        currentSpriteIndex -= wateringCanWateringSprites.Count;
                    }

                    wateringCan.GetComponent<SpriteRenderer>().sprite = wateringCanWateringSprites[currentSpriteIndex];
                }
            }
        }

        public void TestAnimation()
        {
            championDuck.gameObject.SetActive(true);
            PlayObstacleClearCutscene();
        }

        public void PrepareCutscene()
        {
            // This is local, so championWaterPlantPosition is relative to the champion's parent.
            championDuck.transform.localPosition = championWaterPlantPosition;

            // activeInHierarchy needs every parent to be active, so the camera swap waits until
            // the cutscene animation enables this camera.
            Co.WaitUntil(() => cutsceneCamera.gameObject.activeInHierarchy).Then(() =>
            {
                CameraFinder.UpdateMainCamera(cutsceneCamera);
            });
            
            Co.DoForDuration(1f, () =>
            {
                // The true argument lets GetComponentInChildren find the camera even while it is
                // inactive. For one second the champion's rig is aimed toward it.
                championRig.forward = cutsceneAnimation.GetComponentInChildren<Camera>(true).transform.position - championRig.position;
            });
            
            championDuck.GetComponentInChildren<DuckAnimation>().Idle(DuckAnimation.Direction.SouthEast, DuckAnimation.IdleType.ArmSwing);
            wateringCan.Activate();
        }

        public void WaterSunflower()
        {
            // Starting the timer above 0.2 means the first Update after watering begins swaps the
            // sprite right away. Since the index is incremented before use, a fresh run shows
            // sprite 1 first.
            timeLastSpriteChange = 1f;
            championDuck.GetComponentInChildren<DuckAnimation>().ItemWateringCan(DuckAnimation.Direction.SouthEast, false);
            // After 0.5 s the can animates for 1.5 s, then returns to its default sprite and the
            // champion goes back to idle.
            Co.Wait(0.5f).Then(() =>
            {
                watering = true;
            }).Wait(1.5f).Then(() =>
            {
                watering = false;
                wateringCan.GetComponent<SpriteRenderer>().sprite = wateringCanDefaultSprite;
                championDuck.GetComponentInChildren<DuckAnimation>().Idle(DuckAnimation.Direction.SouthEast, DuckAnimation.IdleType.ArmSwing);
            });
        }

        public void SunflowerStartGrowing()
        {
            RumbleManager.QuietSlow();
            // The rumble goes quiet-slow, then after RumbleManager.slow a 1.9 s custom rumble at
            // regular volume, then after those 1.9 s a loud fast one.
            Co.Wait(RumbleManager.slow).Then(() =>
            {
                RumbleManager.Custom(RumbleManager.regularVolume, 1.9f);
            }).Wait(1.9f).Then(RumbleManager.LoudFast);
        }

        public void SunflowerGrown()
        {
            // These are the same two objects Awake shows for a viewed save.
            enterCloudRepublicZone.SetActive(true);
            sunflower.SetActive(true);
        }

        public void EndCutscene()
        {
            EndPostTournamentCutscene();
            cutsceneAnimation.SetActive(false);
            npcToHide.SetActive(true);
            sunflower.SetActive(true);

            // This clears the dialogue flag set in PlayObstacleClearCutscene.
            OverworldNpcManager.instance.dialogueInProgress = false;
            
            PopupManager.AddToQueue(new SingleButtonNoTitle
            {
                message =
                    "Looks like you can climb up this massive sunflower! I wonder where it leads...",
                buttonLabel = "Nice!"
            });
        }

        protected override void PlayObstacleClearCutscene()
        {
            base.PlayObstacleClearCutscene();
            
            wateringCan.Activate();
            cutsceneAnimation.SetActive(true);
            WorldCamera.instance.enabled = false;
            
            npcToHide.SetActive(false);
            OverworldNpcManager.instance.dialogueInProgress = true;
        }
    }
}
