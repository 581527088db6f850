/*
 * Each frame, shows the name and sprite of the colour selected in `Globals.colour`. The values 1
 * to 11 map to two-line names, and `colourimg` is indexed by colour − 1.
 */
using UnityEngine;

namespace DuckLife1
{
    public class ShowColour : MonoBehaviour
    {
        public TextMesh colourtext;
        public Sprite[] colourimg;
        public SpriteRenderer sr;

        void Start()
        {
        }

        void Update()
        {
            // A value outside 1 to 11 leaves the previous text in place.
            if (Globals.colour == 1)
            {
                colourtext.text = "Classic\nYellow";
            }
            else if (Globals.colour == 2)
            {
                colourtext.text = "Hazel\nBrown";
            }
            else if (Globals.colour == 3)
            {
                colourtext.text = "Juicy\nOrange";
            }
            else if (Globals.colour == 4)
            {
                colourtext.text = "Crazy\nRed";
            }
            else if (Globals.colour == 5)
            {
                colourtext.text = "Deep\nPurple";
            }
            else if (Globals.colour == 6)
            {
                colourtext.text = "Boring\nGrey";
            }
            else if (Globals.colour == 7)
            {
                colourtext.text = "Midnight\nBlack";
            }
            else if (Globals.colour == 8)
            {
                colourtext.text = "Pretty\nPink";
            }
            else if (Globals.colour == 9)
            {
                colourtext.text = "Snow\nWhite";
            }
            else if (Globals.colour == 10)
            {
                colourtext.text = "Lime\nGreen";
            }
            else if (Globals.colour == 11)
            {
                colourtext.text = "Sky\nBlue";
            }
            
           // Colour 1 uses `colourimg[0]`, so the array holds the sprites in colour order starting
           // at index 0.
           sr.sprite = colourimg[Globals.colour - 1];
        }
    }
}
