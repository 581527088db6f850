/*
 * Runs the bramble-clearing cutscene. The cutscene hides an NPC and activates the animation
 * container, and End wraps EndPostTournamentCutscene in a wipe-right transition, which restores
 * both before the base runs. The Bramble methods add smoke particles and controller rumble at
 * points in the animation.
 */
using UnityEngine;
using Mivoza;

namespace Overworld.PostTournamentCutscenes
{
    public class SpringMeadowsPostTournamentCutscene : PostTournamentCutscene
    {
        public GameObject npcToHide;
        public Animator anim;
        public GameObject animationContainer;
        public Transform machete;

        protected override void PlayObstacleClearCutscene()
        {
            base.PlayObstacleClearCutscene();
            npcToHide.gameObject.SetActive(false);
            animationContainer.Activate();
        }

        protected override void EndPostTournamentCutscene()
        {
            // The NPC and container are restored before the base end logic runs.
            npcToHide.gameObject.SetActive(true);
            animationContainer.Deactivate();
            base.EndPostTournamentCutscene();
        }

        public void End()
        {
            Transition.ToAction(() => EndPostTournamentCutscene(), Transition.Type.wipeRight);
        }

        public void TestAnimation()
        {
            championDuck.gameObject.SetActive(true);
            PlayObstacleClearCutscene();
        }

        public void BrambleHit(int id)
        {
            // Smoke spawns at the machete's current position, so each hit appears at the blade.
            var pos = machete.position;
            ResourcesCache.Instantiate("Smoke Particles Small").transform.position = pos;
            RumbleManager.Buzz();
        }

        public void BrambleSlice()
        {
            RumbleManager.LoudSlow();
        }

        public void BrambleExplosion()
        {
            // The explosion smoke uses a fixed world position that is not tied to any transform.
            var pos = new Vector3(-45.84f, 0.22f, 6.95f);
            ResourcesCache.Instantiate("Smoke Particles").transform.position = pos;
        }
    }
}
