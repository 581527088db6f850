using UnityEngine;

namespace DuckLife1
{
    /// <summary>
    /// Started by the first finisher with a negative time; counts up each fixed step and ends the
    /// race at zero, leaving the places nobody reached empty (shown as disqualified).
    /// </summary>
    public class CountdownCode : MonoBehaviour
    {
        public int time;
        public string levelname = "BeginnerResults";

        private void FixedUpdate()
        {
            time++;
            if (time == 0)
            {
                Application.LoadLevel(levelname);
            }
        }
    }
}
