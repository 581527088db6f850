/*
 * Holds per-segment data: a floor count used for scoring and a passed flag.
 */
using UnityEngine;

namespace ClimbingBeginner
{
    public class Segment : MonoBehaviour
    {
        public int floors;
        public bool monkeyCanClimb;
        [HideInInspector] public bool passed;
    }
}
