/*
 * Steps through a three-page story screen before a race. Each mouse click on this object raises
 * story from 1 to 3, and Update shows only the matching page. A click on page 3 loads the
 * WorldChampionRace scene.
 */
using UnityEngine;

namespace DuckLife1
{
    public class WCStoryControl : MonoBehaviour
    {
        public GameObject s1, s2, s3, skip, back; 
        /// <summary>
        /// Runs from 1 to 3, and only OnMouseDown changes it.
        /// </summary>
        public int story = 1;

        // Start is called before the first frame update
        void Start()
        {
            // These globals are set once when the screen starts, before the race scene is loaded.
            Globals.currentrace = 13;
            Globals.enelvl = 1490;
        }

        // Update is called once per frame
        void Update()
        {

            // Skip is shown only on page 1, and back on pages 2 and 3.
            if (story == 1)
            {
                skip.SetActive(true);
                back.SetActive(false);
                s1.SetActive(true);
            }
            else
            {
                skip.SetActive(false);
                back.SetActive(true);
                s1.SetActive(false);
            }
            if (story == 2)
            {
                s2.SetActive(true);
            }
            else
            {
                s2.SetActive(false);
            }
            if (story == 3)
            {
                s3.SetActive(true);
            }
            else
            {
                s3.SetActive(false);
            }
        }

        void OnMouseDown()
        {
            if (story < 3)
            {
                story = story + 1;
            }
            else
            {
                // Reached only on a click while story is 3 or higher.
                Application.LoadLevel("WorldChampionRace");
            }
        }


    }

}
