/*
 * Runs one beginner climbing session. It tracks the duck's peak height, awards XP and generates
 * new building segments as each segment's floors are climbed, moves the milestone marker, and ends
 * the run on a long fall or a sideways escape. Each floor counts as 4 height units, measured from
 * lastScoredHeight. Once the peak passes a segment, it is marked passed, the lowest unpassed
 * segment becomes current, and the loader generates another. EndGame stops the camera and, after
 * two 0.2-second waits, plays crash feedback and reports a loss.
 */
using UnityEngine;
using Mivoza;

namespace ClimbingBeginner
{
    public class ClimbingBeginnerTrainingGame : TrainingGame
    {
        public float xpRate;
        /// <summary>
        /// Looks the component up on the main camera on every access.
        /// </summary>
        private ClimbingBeginnerCamera cameraMovement => Mivoza.CameraFinder.main.GetComponent<ClimbingBeginnerCamera>();

        public Transform duckTransform;
        public GameObject frontRig;
        public GameObject backRig;

        public SegmentLoader segmentLoader;

        public MilestoneMarker milestoneMarker;
        public PrizeChest prizeChest;

        private int floorsCleared = 0;
        private bool beatenBest = false;
        private int startingBestScore;

        private float maxDuckHeight;
        private int lastScoredHeight;

        private bool gameHasEnded;

        private Segment highestSegmentReached;

        public AudioClip crashSound;

        void Start()
        {
            base.Start();
            frontRig.SetActive(false);
            backRig.SetActive(true);

            cameraMovement.enabled = true;

            gameHasEnded = false;

            maxDuckHeight = 0;
            lastScoredHeight = 0;
            floorsCleared = 0;
            beatenBest = false;
            // The best score is captured before play because the live profile value is raised
            // during the run.
            startingBestScore = SaveData.profile.climbingBeginnerBestScore;

            Co.WaitForFrames(1).Then(delegate
            {
                // One frame later, the trainer is placed at an offset from the segment after the
                // lowest unpassed one.
                InGameTrainer.instance.transform.position =
                    segmentLoader.GetSegmentAfter(segmentLoader.GetLowestUnpassedSegment()).transform.position +
                    new Vector3(-4.6f, 1.2f, 1.5f);
            });

            // Logs the XP gap for the first level, the gap at level 50, and the ratio of the two.
            var stats = new Duck.Stats();
            print(stats.GetXp(1) - stats.GetXp(0));
            print(stats.GetXp(50) - stats.GetXp(49));
            print((stats.GetXp(50) - stats.GetXp(49)) / (stats.GetXp(1) - stats.GetXp(0)));
        }

        void Update()
        {
            base.Update();
            // The chest opens once the duck is within 4 units below it.
            if (playing && duckTransform.position.y > prizeChest.transform.position.y - 4)
            {
                prizeChest.Open(1, false);
            }

            UpdateDuckHeight();
            UpdateBuildingSegments();
            InGameTrainer.instance.ShowBubble();
        }

        private void UpdateDuckHeight()
        {
            // maxDuckHeight only ever rises; a negative difference means the duck is below its
            // peak.
            var difference = duckTransform.position.y - maxDuckHeight;
            if (difference > 0) {
                maxDuckHeight += difference;
            }

            // The run ends when the duck is more than 10 units below its peak and CanDie allows
            // it, or at once when it strays more than 6 units from x=0. Example: with a peak of
            // 30, a falling, ungripped duck at 19.5 ends the run.
            if ((difference < -10 && ClimbingBeginnerDuck.instance.CanDie()) || Mathf.Abs(duckTransform.position.x) > 6)
            {
                EndGame();
            }
        }

        private void UpdateBuildingSegments()
        {
            // The first call only fetches the current segment, so scoring starts on the following
            // frame.
            if (highestSegmentReached is null)
            {
                GetHighestSegmentReached();
                return;
            }

            SaveData.profile.climbingBeginnerBestScore = SaveData.profile.climbingBeginnerBestScore.Max(Mathf.RoundToInt(maxDuckHeight));
            // Example: with 3 floors and lastScoredHeight 0, the threshold is 12; reaching it
            // moves lastScoredHeight to 12.
            if (maxDuckHeight >= lastScoredHeight + highestSegmentReached.floors * 4)
            {
                lastScoredHeight += highestSegmentReached.floors * 4;
                // Example: 3 floors, xpRate 1 and gameLevel 2 give 3 × 1 × 0.6 × 2 = 3.6 XP.
                // xpRate then grows by 0.1 for each segment scored.
                AddXp(highestSegmentReached.floors * xpRate * 0.6f * (1f + gameLevel / 2f), duckTransform.position);
                xpRate += 0.1f;
                floorsCleared += highestSegmentReached.floors;
                highestSegmentReached.passed = true;
                var newBest = false;
                // After more than 5 floors with the peak above the starting best, the best score
                // is set to floorsCleared. The bubble and newBest fire only the first time.
                if (floorsCleared > 5 && maxDuckHeight > startingBestScore)
                {
                    SaveData.profile.climbingBeginnerBestScore = floorsCleared;
                    if (!beatenBest)
                    {
                        beatenBest = true;
                        newBest = true;
                        InGameTrainer.instance.bubbleText.text = "Woohoo! This must be the highest you've ever climbed!";
                    }
                }
                // An integer Random.Range of 0 to 3 gives a one-in-three chance of a super jump,
                // but never on a new-best segment.
                var superJump = !newBest && Random.Range(0, 3) == 0;
                GetHighestSegmentReached();
                segmentLoader.GenerateNextSegment(newBest, superJump);

            }

            // The marker steps by 25, so it advances once the peak is 12.5 past the shown
            // milestone; for example, 25 advances at 37.5.
            if (maxDuckHeight >= milestoneMarker.currentMilestone + 12.5)
            {
                milestoneMarker.IncrementMilestone();
            }
        }

        private void GetHighestSegmentReached()
        {
            highestSegmentReached = segmentLoader.GetLowestUnpassedSegment();
        }

        void EndGame()
        {
            // Repeated calls after the first do nothing.
            if (!playing || gameHasEnded)
            {
                return;
            }

            gameHasEnded = true;

            // Disabling the camera script freezes the view where the run ended.
            cameraMovement.enabled = false;
            Co.Wait(0.2f).Then(delegate
            {
                RumbleManager.Regular();
                CameraShaker.ShakeLarge();
                SFX.PlayClip(crashSound, false);
            }).Wait(0.2f).Then(delegate
            {
                backRig.SetActive(false);
                frontRig.SetActive(true);
                GameOver(false);
            });
        }
    }
}
