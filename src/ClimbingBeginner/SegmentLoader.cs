/*
 * Builds the climbing level as a stack of segment prefabs above this object. Start merges the
 * grip-type lists unlocked by TrainingGame's gameLevel into the easy, medium and hard lists. It
 * then places three segments: a random start segment first, then rolled ones. Each later
 * GenerateNextSegment call rolls a difficulty from difficultySkew, stacks the chosen prefab at
 * buildingHeight, may move the trainer or the prize chest onto it, and destroys the lowest segment
 * so that at most four stay alive. LateUpdate tracks the duck's highest y in maxDuckHeightReached.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Mivoza;
using Random = UnityEngine.Random;

namespace ClimbingBeginner
{
    public class SegmentLoader : MonoBehaviour
    {
        public Transform duckTransform;
        public float initialDifficultySkew = 0f;
        public float difficultyScalingRate;
        public PrizeChest prizeChest;
        
        public List<GameObject> startSegments;
        public List<GameObject> easySegments;
        public List<GameObject> mediumSegments;
        public List<GameObject> hardSegments;
        public List<GameObject> easyMovingGripSegments;
        public List<GameObject> mediumMovingGripSegments;
        public List<GameObject> hardMovingGripSegments;
        public List<GameObject> easyPoleGripSegments;
        public List<GameObject> mediumPoleGripSegments;
        public List<GameObject> hardPoleGripSegments;
        public List<GameObject> easySwitchGripSegments;
        public List<GameObject> mediumSwitchGripSegments;
        public List<GameObject> hardSwitchGripSegments;
        public List<GameObject> easyCrumblingGripSegments;
        public List<GameObject> mediumCrumblingGripSegments;
        public List<GameObject> hardCrumblingGripSegments;
        
        private GameObject currentSegment => GetCurrentSegmentList()[currentSegmentIndex];
        private int gameLevel => TrainingGame.instance.gameLevel;
        private float skillLevel => TrainingGame.instance.gameLevelProgress;

        /// <summary>
        /// This is the local height where the next segment goes; each floor of a placed segment
        /// adds 4 units.
        /// </summary>
        private int buildingHeight = 0;
        
        private const int segmentsInInitialPopulation = 3;
        private bool hasLoadedStartSegment = false;
        private float maxDuckHeightReached;
        private SegmentDifficulty currentSegmentDifficulty;
        private int currentSegmentIndex;
        private float difficultySkew;
        private List<GameObject> activeSegments;
        
        private void Start()
        {
            maxDuckHeightReached = 0f;
            buildingHeight = 0;
            hasLoadedStartSegment = false;
            // Higher game progress makes the rolls start harder; a progress of 1 adds 0.5 to the
            // skew.
            difficultySkew = initialDifficultySkew + (skillLevel * 0.5f);
            
            // Unlocks are cumulative, so level 3 adds the moving, pole and switch segments.
            if (gameLevel >= 1)
            {
                easySegments.AddRange(easyMovingGripSegments);
                mediumSegments.AddRange(mediumMovingGripSegments);
                hardSegments.AddRange(hardMovingGripSegments);
            }
            if (gameLevel >= 2)
            {
                easySegments.AddRange(easyPoleGripSegments);
                mediumSegments.AddRange(mediumPoleGripSegments);
                hardSegments.AddRange(hardPoleGripSegments);
            }
            if (gameLevel >= 3)
            {
                easySegments.AddRange(easySwitchGripSegments);
                mediumSegments.AddRange(mediumSwitchGripSegments);
                hardSegments.AddRange(hardSwitchGripSegments);
            }
            if (gameLevel >= 4)
            {
                easySegments.AddRange(easyCrumblingGripSegments);
                mediumSegments.AddRange(mediumCrumblingGripSegments);
                hardSegments.AddRange(hardCrumblingGripSegments);
            }
            
            // The set unlocked at exactly the current level is added a second time. At level 2,
            // for example, each pole segment is twice as likely per roll as a moving segment of
            // the same difficulty.
            if(gameLevel == 1)
            {
                easySegments.AddRange(easyMovingGripSegments);
                mediumSegments.AddRange(mediumMovingGripSegments);
                hardSegments.AddRange(hardMovingGripSegments);
            }
            if(gameLevel == 2)
            {
                easySegments.AddRange(easyPoleGripSegments);
                mediumSegments.AddRange(mediumPoleGripSegments);
                hardSegments.AddRange(hardPoleGripSegments);
            }
            if(gameLevel == 3)
            {
                easySegments.AddRange(easySwitchGripSegments);
                mediumSegments.AddRange(mediumSwitchGripSegments);
                hardSegments.AddRange(hardSwitchGripSegments);
            }
            if(gameLevel == 4)
            {
                easySegments.AddRange(easyCrumblingGripSegments);
                mediumSegments.AddRange(mediumCrumblingGripSegments);
                hardSegments.AddRange(hardCrumblingGripSegments);
            }
            
            activeSegments = new List<GameObject>();
            // The first call always takes the start-segment branch, and i == 1 puts the trainer on
            // the second segment.
            for (int i = 0; i < segmentsInInitialPopulation; i++)
            {
                GenerateNextSegment(i == 1);
            }

            prizeChest.GetComponentInChildren<Animator>().Play("ClimbIdle");
        }
        private void LateUpdate()
        {
            maxDuckHeightReached = Mathf.Max(maxDuckHeightReached, duckTransform.position.y);
        }
        /// <summary>
        /// Segments are kept from bottom to top, so the first one not yet passed is the lowest.
        /// This returns null when all of them are passed.
        /// </summary>
        public Segment GetLowestUnpassedSegment()
        {
            return activeSegments.Select(go => go.GetComponent<Segment>()).FirstOrDefault(segment => segment.passed == false);
        }
        public Segment GetSegmentAfter(Segment segment)
        {
            List<Segment> segments = activeSegments.Select(go => go.GetComponent<Segment>()).ToList();
            // Expects an active segment that is not the newest; the next list entry is the segment
            // stacked directly above it.
            return activeSegments[segments.IndexOf(segment) + 1].GetComponent<Segment>();
        }
        public void GenerateNextSegment(bool monkey = false, bool spawnPrizeChest = false)
        {
            if (!hasLoadedStartSegment)
            {
                // The integer Range excludes its upper bound, so only the first three start
                // prefabs can be picked.
                int randomStartIndex = Random.Range(0, 3);
                GameObject newSegment = Instantiate(startSegments[randomStartIndex], transform);
                newSegment.transform.localPosition = Vector3.zero;
                activeSegments.Add(newSegment);
                buildingHeight += newSegment.GetComponent<Segment>().floors * 4;
                hasLoadedStartSegment = true;
                return;
            }
            RollForNextSegment();
            GameObject tempSegment = Instantiate(currentSegment, transform);
            // Rerolls until the prefab allows the trainer to climb when the trainer or the chest
            // is to be placed on it; with no such prefab in the rolled lists this never ends.
            while((monkey || spawnPrizeChest) && !currentSegment.GetComponent<Segment>().monkeyCanClimb)
            {
                Destroy(tempSegment);
                RollForNextSegment();
                tempSegment = Instantiate(currentSegment, transform);
            }
            GameObject newSegment2 = tempSegment;
            // Each segment is placed at the current top, and then buildingHeight grows by its
            // floors × 4; for example, two floors add 8 units.
            newSegment2.transform.localPosition = new Vector3(0, buildingHeight, 0);
            buildingHeight += newSegment2.GetComponent<Segment>().floors * 4;
            // Each rolled segment makes later rolls harder; the start segment does not change the
            // skew.
            difficultySkew += difficultyScalingRate;
            if (monkey)
                InGameTrainer.instance.transform.position =
                    newSegment2.transform.position + new Vector3(-4.6f, 1.2f, 1.5f);
            // While the duck is within 5 units vertically of the chest, the chest stays where it
            // is even if a move was requested.
            if (Mathf.Abs(duckTransform.position.y - prizeChest.transform.position.y) < 5f)
            {
                spawnPrizeChest = false;
            }
            // The trainer takes precedence, so a segment never receives both the trainer and the
            // chest.
            if (spawnPrizeChest && !monkey)
            {
                prizeChest.Init(prizeChest.BeginnerDropTable().Roll());
                prizeChest.transform.position =
                    newSegment2.transform.position + new Vector3(-4.6f, 2f, 1.2f);
                prizeChest.Close();
            }
            activeSegments.Add(newSegment2);
            // Only four segments stay alive, so adding a fifth destroys the oldest and lowest one.
            if (activeSegments.Count > 4)
            {
                Destroy(activeSegments.First());
                activeSegments.RemoveAt(0);
            }
        }
        private void RollForNextSegment()
        {
            // The roll is Range(0,3) plus the skew, clamped and truncated to 0, 1 or 2. With a
            // skew of 0.5, raw rolls below 0.5 give 0 (1 in 6), rolls from 0.5 to 1.5 give 1 (1 in
            // 3), and the rest give 2 (1 in 2). Once the skew reaches 2, every roll gives 2, and a
            // negative skew pushes rolls toward 0.
            float segmentDifficultyRoll = Random.Range(0f, 3f) + difficultySkew;
            currentSegmentDifficulty = (SegmentDifficulty)(int)Mathf.Clamp(segmentDifficultyRoll, 0f, 2.999f);
            currentSegmentIndex = Random.Range(0, GetCurrentSegmentList().Count);
        }
        private List<GameObject> GetCurrentSegmentList()
        {
            switch (currentSegmentDifficulty)
            {
                case SegmentDifficulty.Easy:
                    return easySegments;
                case SegmentDifficulty.Medium:
                    return mediumSegments;
                case SegmentDifficulty.Hard:
                    return hardSegments;
                default:
                    return new List<GameObject>();
            }
        }
    }
}
