/*
 * A five-slide story sequence. `story` (1 to 5) selects which of s1 to s5 is active, and `Update`
 * reapplies this every frame. Skip shows only on slide 1, and back shows on every other slide.
 * Each click advances one slide, and a click on slide 5 loads the Menu scene.
 */
using UnityEngine;

namespace DuckLife1
{
    public class StoryControl : MonoBehaviour
    {
        public int story = 1;
        public GameObject s1;
        public GameObject s2;
        public GameObject s3;
        public GameObject s4;
        public GameObject s5;
        public GameObject skip;
        public GameObject back;

        void Start()
        {
        }

        // Update is called once per frame
        void Update()
        {
            // Visibility is rebuilt every frame, so a change to the public `story` field from
            // anywhere shows on the next frame.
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
            if (story == 4)
            {
                s4.SetActive(true);
            }
            else
            {
                s4.SetActive(false);
            }
            if (story == 5)
            {
                s5.SetActive(true);
            }
            else
            {
                s5.SetActive(false);
            }
        }

        void OnMouseDown()
        {
            // Clicks on slides 1 to 4 advance the story; a click on slide 5 loads the menu through
            // `Application.LoadLevel`.
            if (story < 5)
            {
                story++;
            }
            else
            {
                Application.LoadLevel("Menu");
            }
        }
    }
}
