using UnityEngine;

namespace DuckLife1
{
    public class LavaCode : MonoBehaviour
    {

        // Start is called before the first frame update
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {

        }
        void OnCollisionEnter2D(Collision2D coll)
        {
            // Race 9 ignores lava contact entirely, so the duck is never sent back to the menu
            // there.
            if (Globals.currentrace == 9)
            {
                return;
            }
            if (coll.gameObject.CompareTag("Duck"))
            {
                // Touching lava sets colour 7 before returning to the menu.
                Globals.colour = 7;
                Application.LoadLevel("Menu");
            }
        }
    }

}
