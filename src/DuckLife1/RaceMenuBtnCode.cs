/*
 * On click, loads the named scene only if every race from 1 through requiredrace is marked
 * completed; a requiredrace of 0 or less is never locked.
 */
using UnityEngine;

namespace DuckLife1
{
    public class RaceMenuBtnCode : MonoBehaviour
    {

        public int requiredrace;
        public string levelname;
        private void OnMouseDown()
        {
            if (IsLocked() == false)
            {
                Application.LoadLevel(levelname);
            }
        }
        private bool IsLocked()
        {
            for (int i = 1; i <= requiredrace; i++)
            {
                if (Globals.completed[i] == false)
                {
                    return true;
                }
            }
            return false;
        }
    }

}
