/*
 * Stages the cave-clearing cutscene and restores the cleared cave when the area's save says the
 * cutscene was already viewed. Awake sets the rocks, TNT, navmesh obstacle and open or closed cave
 * models from that saved flag. PlayObstacleClearCutscene hides NPCs, starts the animation
 * container and switches the main camera after a delay. OnPlungerDown, OnExplosionDone and
 * OnAnimationComplete are public steps for points in the animation. The last of them ends the
 * cutscene and applies the same cleared state that Awake applies for a viewed save.
 */
using System.Collections.Generic;
using Sirenix.Utilities;
using UnityEngine;
using UnityEngine.AI;
using Mivoza;

namespace Overworld.PostTournamentCutscenes
{
    public class QuackbeardsCovePostTournamentCutscene : PostTournamentCutscene
    {
        public GameObject animationContainer;
        public Transform cutsceneCamera;
        public Avatar championDuckAvatar;
        public Animator caveAnimator;
        public NavMeshObstacle caveObstacle;
        public GameObject openCave;
        public GameObject closedCave;
        public List<GameObject> rocksInWay;
        public List<GameObject> npcsToHide;
        public List<GameObject> tntPieces;

        private bool playingClearCutscene;

        void Awake()
        {
            // Blocking objects show only until the cutscene has been viewed, and the open cave
            // shows only afterwards.
            rocksInWay.ForEach(go => go.SetActive(!overworldAreaSave.postTournamentCutsceneViewed));
            tntPieces.ForEach(tnt => tnt.SetActive(!overworldAreaSave.postTournamentCutsceneViewed));
            caveObstacle.enabled = !overworldAreaSave.postTournamentCutsceneViewed;
            openCave.SetActive(overworldAreaSave.postTournamentCutsceneViewed);
            closedCave.SetActive(!overworldAreaSave.postTournamentCutsceneViewed);

            playingClearCutscene = false;

            if (overworldAreaSave.postTournamentCutsceneViewed)
            {
                // On an already-cleared area, the open-cave animator runs at speed 999 so it
                // reaches its end pose almost at once. Its child particle systems are turned off
                // so the explosion effects do not replay.
                openCave.GetComponent<Animator>().speed = 999;
                openCave.GetComponentsInChildren<ParticleSystem>().ForEach(ps => ps.gameObject.Deactivate());
            }
        }

        private void LateUpdate()
        {
            if (playingClearCutscene)
            {
                // This runs in LateUpdate, so it overrides whatever the animator set this frame.
                // Up is reset first, then forward is set to the direction from the camera to the
                // avatar, which turns the avatar away from the camera.
                championDuckAvatar.transform.up = Vector3.up;
                championDuckAvatar.transform.forward = championDuckAvatar.transform.position - cutsceneCamera.position;
            }
        }

        public void TestAnimation()
        {
            // Activates the champion duck, which the cutscene animates, then runs the clear
            // cutscene directly.
            championDuck.gameObject.SetActive(true);
            PlayObstacleClearCutscene();
        }

        protected override void PlayObstacleClearCutscene()
        {
            base.PlayObstacleClearCutscene();

            WorldCamera.instance.enabled = true;

            npcsToHide.ForEach(go => go.SetActive(false));
            animationContainer.Activate();
            // Turns on the orientation override in LateUpdate.
            playingClearCutscene = true;
            closedCave.SetActive(false);

            // The cutscene camera becomes CameraFinder's main camera only 1.4 seconds after the
            // animation starts.
            Co.Wait(1.4f).Then(() =>
            {
                CameraFinder.UpdateMainCamera(cutsceneCamera.GetComponent<Camera>());
            });
        }

        public void OnPlungerDown()
        {
            RumbleManager.Loud();
        }

        public void OnExplosionDone()
        {
            // After the blast, the cave animator stops and the navmesh obstacle is removed so
            // paths can go into the cave.
            caveAnimator.enabled = false;
            caveObstacle.enabled = false;
            tntPieces.ForEach(tnt => tnt.SetActive(false));
        }

        public void OnAnimationComplete()
        {
            EndPostTournamentCutscene();

            // The blink transition applies the final state: rocks and TNT gone, obstacle off, open
            // cave shown and hidden NPCs restored.
            Transition.ToAction(() =>
            {
                animationContainer.SetActive(false);
                tntPieces.ForEach(tnt => tnt.SetActive(false));
                npcsToHide.ForEach(go => go.SetActive(true));
                rocksInWay.ForEach(tnt => tnt.SetActive(false));
                caveObstacle.enabled = false;
                openCave.SetActive(true);
                closedCave.SetActive(false);
            }, Transition.Type.blink);
        }
    }
}
