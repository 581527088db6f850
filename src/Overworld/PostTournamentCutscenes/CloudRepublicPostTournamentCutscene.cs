/*
 * Removes the dock blocker once the post-tournament cutscene has ended, or on load when the area
 * save already marks that cutscene as viewed.
 */
using UnityEngine;

namespace Overworld.PostTournamentCutscenes {
    public class CloudRepublicPostTournamentCutscene : PostTournamentCutscene {
        public GameObject dockBlock;

        void Awake() {
            if (overworldAreaSave.postTournamentCutsceneViewed) {
                Destroy(dockBlock);
            }
        }

        protected override void EndPostTournamentCutscene() {
            base.EndPostTournamentCutscene();
            Destroy(dockBlock);
        }
    }
}
