/*
 * Removes this blocker on wake once the Toadstool Towers post-tournament cutscene has been viewed.
 */
using UnityEngine;
using Mivoza;

namespace Overworld
{
    public class CrystalDesertBlock : MonoBehaviour
    {
        void Awake()
        {
            if (SaveData.GetOverworldArea(WorldMap.Area.ToadstoolTowers).postTournamentCutsceneViewed)
            {
                Destroy(gameObject);
            }
        }
    }
}
