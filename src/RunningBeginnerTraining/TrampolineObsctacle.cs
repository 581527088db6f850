/*
 * Builds a run of trampoline segments. Init picks a segment count from the difficulty, reports the
 * total length, and places the segments 4.5 units apart starting 0.75 past this object. AddSegment
 * leaves the first segment at the prefab's x and shifts later ones sideways at random. Some of the
 * later segments also slide back and forth, with a chance that grows with difficulty. Every
 * segment carries a coin.
 */
using UnityEngine;
using System;
using Mivoza;


namespace RunningBeginnerTraining
{
    public class TrampolineObsctacle : RunningBeginnerTraining.Obstacle
    {
        [SerializeField]
        public GameObject segmentPrefab;
        private float segmentLength = 4.5f;
        private bool spawnedFirst = true;
        public float width;
        public float speed;

        private float difficulty;

        private float zPosition;

        public override void Init(float difficulty, out float length)
        {
            this.difficulty = difficulty;


            // A random value below 1 is added before rounding, so the count can come out one
            // higher than the difficulty alone gives.
            var count = (difficulty.Lerp(2, 10) + UnityEngine.Random.value).RoundToInt();

            zPosition = this.transform.position.z + 0.75f;
            Debug.Log(zPosition);

            // For example, 6 segments give 6 × 4.5 + 0.75 = 27.75, which includes the 0.75
            // lead-in.
            length = count * segmentLength + 0.75f;

            for (var i = 0; i < count; i++)
            {
                AddSegment();

                zPosition += segmentLength;
            }
        }

        private void AddSegment()
        {
            var segment = Instantiate(segmentPrefab,
                this.transform,
                false);

            // This sets a world position from zPosition at a fixed height of -1.9.
            var position = segment.transform.position.WithZ(zPosition).WithY(-2.4f + 0.5f);

            var chanceToMove = difficulty.Lerp(0, 100);
            // The integer range 0 to 99 is compared against the percentage.
            var moves = UnityEngine.Random.Range(0, 100) < chanceToMove;

            var maxX = difficulty.Lerp(width * 0.2f, width);

            // spawnedFirst starts true, so only the first segment made by this object keeps the
            // prefab's x.
            if (!spawnedFirst)
            {
                if (moves)
                {
                    // The moving segment travels between ±maxX around the centre line and starts
                    // at a random point in that span.
                    var p1 = position - new Vector3(maxX, 0, 0);
                    var p2 = position + new Vector3(maxX, 0, 0);

                    position.x += UnityEngine.Random.Range(-maxX, maxX);

                    segment.transform.position = position;

                    // The move speed is the base speed plus 0.5 to 2 times the base speed, so 1.5
                    // to 3 times in total.
                    segment.GetComponent<BasicMove>().StartMoving(p1, p2, speed + UnityEngine.Random.Range(speed * 0.5f, speed * 2));
                }
                else
                {
                    position.x += UnityEngine.Random.Range(-maxX, maxX);
                    segment.transform.position = position;
                }
            }
            else
            {
                segment.transform.position = position;
            }

            spawnedFirst = false;

            // The coin is parented to the segment, so it rides along with a moving segment.
            TrainingCoin.Create(new Vector3(0,2.5f), segment.transform, -1, 1);
        }

    }
}
