/*
 * An overhead-icon trigger zone that shows a blocked-objective icon, set through a callback, until
 * the Quackbeard's Cove post-tournament cutscene has been viewed.
 */
namespace Overworld
{
    using UnityEngine;
    using Mivoza;

    public class TntIconZone : OverheadIconTriggerZone
    {
        protected override bool NeverShowIf() => SaveData.GetOverworldArea(WorldMap.Area.QuackbeardsCove).postTournamentCutsceneViewed;

        protected override void SetIconTexture()
        {
            GraphicsCache.GetBlockedObjectiveIcon(3, texture =>
            {
                iconTexture = texture;
            });
        }
    }
}
