/*
 * Builds an endless track from pieces laid end to end along x. Awake preloads three pieces. Update
 * adds one piece each time the duck has moved one piece length since the last count: it awards XP
 * scaled by the cleared length, drops the oldest piece once four are held, then calls LoadSegment.
 * LoadSegment picks a debug, chest or difficulty-weighted piece, places it at the running end
 * position and raises the difficulty bias for the next pick.
 */
using System.Collections.Generic;
using UnityEngine;
using Mivoza;

namespace BalancingPro
{
    public class BalancingProSegmentLoader : MonoBehaviour
    {
        public float initialDifficultyBias;
        public float difficultyScalingRate;

        public GameObject debugLevel;

        public List<GameObject> easySegments;
        public List<GameObject> mediumSegments;
        public List<GameObject> hardSegments;

        public List<GameObject> proSegments;

        public GameObject chestSegment;

        private int level => TrainingGame.instance.gameLevel;
        private float duckPositionX => BalancingProDuck.instance.duckRb.position.x;

        private float duckPositionXAtLastSegmentClear = 0;
        private float endOfFinalSegmentX = 0;

        private float difficultyBias = 0;
        /// <summary>
        /// Built fresh on each read. From level 4 the pro pieces join the hard pool, so 5 hard plus
        /// 2 pro gives 7 choices.
        /// </summary>
        private List<GameObject> candidateHardSegments
        {
            get
            {
                List<GameObject> hs = new List<GameObject>(hardSegments);
                if (level >= 4) hs.AddRange(proSegments);
                return hs;
            }
        }
        private float currentSegmentLength;

        private int segmentsSinceLastChest;

        private List<GameObject> loadedSegments;

        private void Awake()
        {
            difficultyBias = initialDifficultyBias;
            endOfFinalSegmentX = 0;
            duckPositionXAtLastSegmentClear = 0;
            segmentsSinceLastChest = 0;

            loadedSegments = new List<GameObject>();

            // Three pieces are loaded up front so there is track ahead. This also makes sure index
            // 0 exists for the read below and the piece after it exists for the first clear in
            // Update.
            LoadSegment();
            LoadSegment();
            LoadSegment();

            currentSegmentLength = loadedSegments[0].GetComponent<BalancingProSegment>().length;
        }

        private void Update()
        {
            // Distance is counted from the duck's x at the last clear, not from a piece boundary,
            // so any overshoot past the threshold is not carried into the next count.
            if(duckPositionX - duckPositionXAtLastSegmentClear > currentSegmentLength)
            {
                duckPositionXAtLastSegmentClear = duckPositionX;
                BalancingProTrainingGame.childInstance.AddScaledXp(currentSegmentLength);
                // The piece after the one just cleared is second from the end: the list holds three
                // pieces before the first clear and four after it. This read happens before the
                // removal below shifts the list down by one.
                currentSegmentLength = loadedSegments[loadedSegments.Count - 2].GetComponent<BalancingProSegment>().length;

                if(loadedSegments.Count >= 4)
                {
                    GameObject segment = loadedSegments[0];
                    segment.GetComponent<BalancingProSegment>().OnSegmentDestroy();
                    loadedSegments.RemoveAt(0);
                    Destroy(segment);
                }

                LoadSegment();
            }
        }

        private void LoadSegment()
        {
            GameObject nextSegment;
            if (debugLevel)
            {
                nextSegment = Instantiate(debugLevel, transform);
            }
            else
            {
                // A chest needs at least three regular pieces since the last one, then a 70%
                // chance (a roll above 0.3). Debug pieces never touch this counter.
                if(segmentsSinceLastChest >= 3 && Random.Range(0, 1f) > 0.3f)
                {
                    nextSegment = Instantiate(chestSegment, transform);
                    segmentsSinceLastChest = 0;
                }
                else
                {
                    // The tier is the floor of a roll between the bias and 3. With bias 0.5 the
                    // roll spans 0.5 to 3, so easy comes up about 20% of the time (0.5 of 2.5),
                    // medium 40% and hard the rest. With a bias from 2 to 3, every pick is hard.
                    List<GameObject> selectFrom = Mathf.FloorToInt(Random.Range(difficultyBias, 3).Clamp(0, 3)) switch
                    {
                        0 => easySegments,
                        1 => mediumSegments,
                        _ => candidateHardSegments,
                    };
                    nextSegment = Instantiate(selectFrom.Random(), transform);
                    segmentsSinceLastChest++;
                }
            }

            // Pieces sit edge to edge: lengths 10 then 12 put them at x 0 and 10 and leave the end
            // at 22.
            nextSegment.transform.position = Vector3.right * endOfFinalSegmentX;
            loadedSegments.Add(nextSegment);

            endOfFinalSegmentX += nextSegment.GetComponent<BalancingProSegment>().length;
            // The bias grows once per loaded piece, chest and debug pieces included.
            difficultyBias += difficultyScalingRate;
        }
    }
}
