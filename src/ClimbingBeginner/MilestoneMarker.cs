/*
 * Keeps a UI label at the next height milestone, starting at 25 m and rising by 25 with each
 * IncrementMilestone call. Every frame it projects world height currentMilestone at x=0 through
 * the main camera. The label moves to that screen height and keeps its original horizontal and
 * depth position.
 */
using TMPro;
using UnityEngine;

namespace ClimbingBeginner
{
    public class MilestoneMarker : MonoBehaviour
    {
        public RectTransform milestoneMarkerUI;
        public TextMeshProUGUI milestoneText;

        public const int milestoneIncrement = 25;
        
        [HideInInspector] public int currentMilestone;
        private Vector3 initialUIPosition;

        void Start()
        {
            currentMilestone = milestoneIncrement;
            milestoneText.text = $"{currentMilestone}m";
            initialUIPosition = milestoneMarkerUI.position;
        }

        void Update()
        {
            milestoneMarkerUI.position = Mivoza.CameraFinder.main.WorldToScreenPoint(new Vector3(0, currentMilestone, 0));
            milestoneMarkerUI.position = new Vector3(initialUIPosition.x, milestoneMarkerUI.position.y, initialUIPosition.z);
        }

        public void IncrementMilestone()
        {
            currentMilestone += milestoneIncrement;
            milestoneText.text = $"{currentMilestone}m";
        }
    }
}
