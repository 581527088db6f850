/*
 * Spawns the monitor frame and keeps one music object alive across scene loads. In Awake it
 * survives only if music is on and its type differs from the current global music, becoming the
 * current music; otherwise it destroys itself. A survivor destroys itself once the global type
 * changes.
 */
using UnityEngine;
using Mivoza;

namespace DuckLife1
{
    public class MusicChanger : MonoBehaviour
    {

        void Awake()
        {
            ResourcesCache.Instantiate("Monitor Frame");
            if (whatmusic != Globals.currentmusic && Globals.music)
            {
                Globals.currentmusic = whatmusic;
                DontDestroyOnLoad(transform.gameObject);

            }
            else
            {
                Destroy(transform.gameObject);

            }
        }

        // Update is called once per frame
        void Update()
        {
            if (whatmusic != Globals.currentmusic)
            {
                Destroy(transform.gameObject);
            }
        }
        public enum Type
        {
            nothing,
            mainMenu,
            guiMenu,
            training,
            race
        }
        public Type whatmusic;
    }
}
