using UnityEngine;

namespace DuckLife1
{
    public class KeepSwimSpeed : MonoBehaviour
    {

        // Start is called before the first frame update
        void Start()
        {

        }

        // Update is called once per frame
        public SwimmingDuck duckcode;
        public TextMesh tm;
        void Update()
        {
            // Speed is scaled by 100 and rounded to a whole number, so an xspeed of 0.123 shows as
            // "12mph".
            tm.text = Mathf.Round(duckcode.xspeed * 100).ToString() + "mph";
        }
    }
}
