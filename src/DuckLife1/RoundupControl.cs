/*
 * Steps through a two-page story. Page 1 shows s1 and hides back, page 2 shows s2 and back, and
 * Update syncs this to story every frame. A click moves from page 1 to 2, and a click on page 2
 * loads RetroMenu when G.lite is set or Menu otherwise.
 */
using UnityEngine;

namespace DuckLife1
{
    public class RoundupControl : MonoBehaviour
    {

        // Start is called before the first frame update
        void Start()
        {

        }

        // Update is called once per frame
        public int story = 1;
        public GameObject s1;
        public GameObject s2;
        public GameObject back;
        void Update()
        {
            if (story == 1)
            {
                back.SetActive(false);
                s1.SetActive(true);
            }
            else
            {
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
        }

        private void OnMouseDown()
        {
            if (story < 2)
            {
                story++;
            }
            else
            {
                if (G.lite)
                {
                    Application.LoadLevel("RetroMenu");
                }
                else
                {
                    Application.LoadLevel("Menu");
                }
            }
        }
    }

}
