/*
 * Labels a milestone with its world y height, rounded by Round(5), in metres.
 */
using TMPro;
using UnityEngine;
using Mivoza;

namespace ClimbingPro
{
    public class MilestoneMarker : MonoBehaviour
    {
        void Start()
        {
            GetComponentInChildren<TextMeshPro>().text = $"{transform.position.y.Round(5)}m";
        }
    }
}
