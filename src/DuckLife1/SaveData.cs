/*
 * Saves global progress when the scene starts, but only if no challenge is active.
 */
using UnityEngine;

namespace DuckLife1
{
    public class SaveData : MonoBehaviour
    {
        void Start()
        {
            if (G.currentchallenge == 0)
            {
                Globals.SaveData();
            }
        }
    }
}
