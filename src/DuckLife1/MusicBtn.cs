/*
 * Toggles the global music flag on click. From Awake and every frame it shows the on or off sprite
 * and enables or disables the menu music source to match, so changes made to the flag elsewhere
 * also show here.
 */
using UnityEngine;

namespace DuckLife1
{
    public class MusicBtn : MonoBehaviour
    {

        void Awake()
        {
            ControlMusic();
        }

        // Update is called once per frame
        void Update()
        {
            ControlMusic();
        }
        public SpriteRenderer sr;
        public Sprite on;
        public Sprite off;
        public AudioSource menumusic;
        private void OnMouseDown()
        {
            Globals.music = !Globals.music;
        }
        void ControlMusic()
        {
            if (Globals.music)
            {
                sr.sprite = on;
                menumusic.enabled = true;
            }
            else
            {
                sr.sprite = off;
                menumusic.enabled = false;
            }
        }
    }
}
