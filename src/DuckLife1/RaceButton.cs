/*
 * On click, stores the race number and ten times the enemy level in globals, then loads the named
 * scene.
 */
using UnityEngine;

namespace DuckLife1
{
    public class RaceButton : MonoBehaviour
    {

        public int raceNumber;
        public string levelToLoad;
        public int enemyLevel;
        private void OnMouseDown()
        {
            Globals.currentrace = raceNumber;
            Globals.enelvl = enemyLevel*10;
            Application.LoadLevel(levelToLoad);
        }

    }
}
