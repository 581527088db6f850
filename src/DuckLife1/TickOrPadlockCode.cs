/*
 * At Start, picks a badge sprite from `Globals.completed`. A lockable badge shows a padlock if any
 * race before `firstRaceId` is incomplete. Otherwise it shows a tick if every race from
 * `firstRaceId` to `lastRaceId` is complete, and nothing if not. A badge that is not lockable
 * shows a tick for the single race `raceId`.
 */
using UnityEngine;

namespace DuckLife1
{
    public class TickOrPadlockCode : MonoBehaviour
    {
        public int firstRaceId;
        public int lastRaceId;
        public int raceId;
        public Sprite tick;
        public Sprite padlocksprite;
        public Sprite nothing;
        public bool lockable;

        void Start()
        {
            var spr = GetComponent<SpriteRenderer>();
            
            if(lockable)
            {
                spr.sprite = IsLocked() ? padlocksprite
                    : IsComplete() ? tick : nothing;
            }
            else
            {
                spr.sprite = Globals.completed[raceId] ? tick : nothing;
            }
        }

        /// <summary>
        /// The check starts at race 1, so index 0 is never tested. For example, `firstRaceId` 5
        /// needs races 1 to 4 complete, and `firstRaceId` 1 never locks.
        /// </summary>
        bool IsLocked()
        {
            for (int i = 1; i < firstRaceId; i++)
            {
                if (!Globals.completed[i])
                    return true;
            }
            return false;
        }

        /// <summary>
        /// An empty range, where last &lt; first, counts as complete.
        /// </summary>
        bool IsComplete()
        {
            for (int i = firstRaceId; i <= lastRaceId; i++)
            {
                if (!Globals.completed[i])
                    return false;
            }
            return true;
        }
    }
}
