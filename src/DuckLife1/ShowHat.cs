/*
 * Each frame, shows the name and sprite of the hat selected in `Globals.hat`, where 0 means no
 * hat.
 */
using UnityEngine;

namespace DuckLife1
{
    public class ShowHat : MonoBehaviour
    {
        public TextMesh hattext;
        public Sprite[] hatimg;
        public SpriteRenderer sr;

        void Start()
        {

        }

        void Update()
        {
            // A value above 5 keeps the previous text.
            if (Globals.hat == 0)
            {
                hattext.text = "Hatless";
            }
            else if (Globals.hat == 1)
            {
                hattext.text = "Flat Cap";
            }
            else if (Globals.hat == 2)
            {
                hattext.text = "Bowler\nHat";
            }
            else if (Globals.hat == 3)
            {
                hattext.text = "Propeller\nHat";
            }
            else if (Globals.hat == 4)
            {
                hattext.text = "Liberty\nSpikes";
            }
            else if (Globals.hat == 5)
            {
                hattext.text = "Champion's\nCrown";
            }
            // Unlike the colour display, the hat value indexes the array directly, so `hatimg[0]`
            // is the hatless sprite.
            sr.sprite = hatimg[Globals.hat];
        }
    }
}
