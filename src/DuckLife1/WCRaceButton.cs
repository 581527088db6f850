/*
 * A race button that sets `Globals.currentrace` and loads `levelToLoad`, but only when races 1 to
 * 12 in `Globals.completed` are all done. Otherwise a click does nothing.
 */
using UnityEngine;

namespace DuckLife1
{
    public class WCRaceButton : MonoBehaviour
    {
        public int raceNumber;
        public string levelToLoad;
        public int enemyLevel;
        
        void OnMouseDown()
        {
            if (AllRacesCompleted())
            {
                Globals.currentrace = raceNumber;
                Application.LoadLevel(levelToLoad);
            }
        }

        bool AllRacesCompleted()
        {
            bool output = true;
            // Checks indices 1 to 12; index 0 is not part of the test.
            for (int i = 1; i < 13; i++)
            {
                if (!Globals.completed[i])
                {
                    output = false;
                }
            }

            return output;
        }
    }
}
