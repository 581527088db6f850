using UnityEngine;
using Mivoza;

namespace DuckLife1
{
    public class MenuMusicChanger : MonoBehaviour
    {
        /// <summary>
        /// Creates the monitor frame before any Start runs.
        /// </summary>
        void Awake()
        {
            print("Should be instantiating monitor right now");
            ResourcesCache.Instantiate("Monitor Frame");
        }

        // Start is called before the first frame update
        void Start()
        {
            // Sets the current track to mainMenu so a MusicChanger for a different track destroys
            // itself.
            Globals.currentmusic = MusicChanger.Type.mainMenu;
        }

        // Update is called once per frame
        void Update()
        {

        }
    }
}
