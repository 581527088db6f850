/*
 * Builds a floor of blocks that slide to and fro, in sections of four rows taken from the layouts
 * array. Init picks a section count from difficulty and reports 8 per section as the length.
 * AddSection reads a random layout's rows, spawns blocks only for cells marked Up or Right, and
 * advances the shared z counter by 2 per row. Every spawned block is kept in slidingBlocks.
 * FixedUpdate moves all of them each physics step, at one speed taken from difficulty and with
 * each block's own phase.
 */
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;
using Mivoza;
using static Mivoza.ExtensionMethods;
using static Mivoza.Co;

public class ShiftingFloorObstacle : RunningBeginnerTraining.Obstacle {
    public Layout[] layouts;
    public GameObject blockPrefab;
    public Material horizontalMaterial;
    public Material verticalMaterial;
    /// <summary>
    /// Local z of the next row. It carries over between sections, so each section continues where
    /// the last ended: 4 rows of 2 give 8 per section.
    /// </summary>
    int z = 0;

    public List<SlidingBlock> slidingBlocks = new List<SlidingBlock>();

    public float difficulty;
    
    public override void Init(float difficulty, out float length) {
        this.difficulty = difficulty;
        var sections = Lerp(difficulty, 1, (3 + Random.value)).RoundToInt(1);
        length = sections * 8;
        for (int i = 0; i < sections; i++) {
            AddSection();
        }
    }

    void AddSection() {
        var layout = layouts.Random();
        // Rows are read from index 3 down to 0, so every layout needs at least four rows.
        for (int i = 3; i >= 0; i--) {
            var block = layout.rows[i];
            // Cells marked Down or Left spawn nothing and leave a gap.
            if (block.left == Direction.Up || block.left == Direction.Right) {
                AddSlidingBlock(new Vector3(-3, 0, z), block.left);
            }
            if (block.leftCentre == Direction.Up || block.leftCentre == Direction.Right) {
                AddSlidingBlock(new Vector3(-1, 0, z), block.leftCentre);
            }
            if (block.rightCentre == Direction.Up || block.rightCentre == Direction.Right) {
                AddSlidingBlock(new Vector3(1, 0, z), block.rightCentre);
            }
            if (block.right == Direction.Up || block.right == Direction.Right) {
                AddSlidingBlock(new Vector3(3, 0, z), block.right);
            }
            z += 2;
        }
    }

    void AddSlidingBlock(Vector3 position, Direction direction) {
        // Up slides 2 along +z and Right slides 2 along +x, between startPos and endPos.
        var endPosition = position;
        if (direction == Direction.Up) {
            endPosition += Vector3.forward * 2;
        }
        if (direction == Direction.Right) {
            endPosition += Vector3.right * 2;
        }
        // Phase i starts at 0 or 0.5. Both start at the midpoint, but half a cycle apart they head
        // in opposite directions.
        SlidingBlock slidingBlock = new SlidingBlock() {
            transform = Instantiate(blockPrefab, transform, false).transform,
            startPos = position,
            endPos = endPosition,
            i = Random.value > 0.5f ? 0 : 0.5f
        };
        slidingBlock.transform.localPosition = position;
        var mesh = slidingBlock.transform.GetChild(0);
        mesh.eulerAngles = Vector3.up * (Random.value * 360f).Round(90);
        mesh.GetComponent<MeshRenderer>().material = direction == Direction.Up ? verticalMaterial : horizontalMaterial;
        mesh.GetComponent<DrawHighlight>().colour = direction == Direction.Up ? GlobalHighlighter.Colour.Red : GlobalHighlighter.Colour.Blue;
        // Right blocks take their id from the row: z 0 and 4 give 0, while z 2 and 6 give 1. For
        // Up blocks, C#'s remainder keeps the sign of x, so columns -3, -1 and 1 give 0 and only
        // column 3 gives 1.
        var id = (position.z + 1) % 4 > 2 ? 1 : 0;
        if (direction == Direction.Up) {
            id = position.x % 4 > 2 ? 1 : 0;
        }
        print("id: " + id);
        mesh.GetComponent<DrawHighlight>().id = id;
        mesh.GetComponent<DrawHighlight>().enabled = true;
        slidingBlock.transform.GetChild(1).eulerAngles = new Vector3(90, direction == Direction.Right ? 90 : 0);
        // The coin is parented to the block, so it slides with it.
        TrainingCoin.Create(new Vector3(0, 0.5f, 1), slidingBlock.transform);
        slidingBlocks.Add(slidingBlock);
    }

    private void FixedUpdate() {
        foreach (var block in slidingBlocks) {
            // Speed is taken from difficulty on every step and shared by all blocks.
            block.FixedUpdate(Lerp(difficulty, 0.2f, 0.4f));
        }
    }

    [System.Serializable]
    public class Layout {
        public Row[] rows;
    }

    public enum Direction {
        Up,
        Down,
        Left,
        Right
    }

    [System.Serializable]
    public class Row {
        public Direction left;
        public Direction leftCentre;
        public Direction rightCentre;
        public Direction right;
        
        Color GetColourLeft() {
            return GetColor(left);
        }
        
        Color GetColourLeftCentre() {
            return GetColor(leftCentre);
        }
        
        Color GetColourRightCentre() {
            return GetColor(rightCentre);
        }
        
        Color GetColourRight() {
            return GetColor(right);
        }

        /// <summary>
        /// Any value outside the four named directions throws ArgumentOutOfRangeException.
        /// </summary>
        Color GetColor(Direction direction) {
            return direction switch {
                Direction.Up => Color.red,
                Direction.Right => Color.cyan,
                Direction.Down => new Color(1, 0.5f, 0),
                Direction.Left => Color.blue,
                _ => throw new System.ArgumentOutOfRangeException(nameof(direction), direction, null)
            };
        }
    }

    public class SlidingBlock {
        public Transform transform;
        public Vector3 startPos;
        public Vector3 endPos;
        public float i;

        public void FixedUpdate(float speed) {
            i += Time.fixedDeltaTime * speed;
            // i grows by speed cycles per second. sin(2πi), mapped from -1..1 to 0..1, picks the
            // point between startPos and endPos. Example: speed 0.25 gives one full back-and-forth
            // every 4 seconds, and at i = 0.25 the block sits at endPos.
            transform.localPosition = Mathf.Sin(i * Mathf.PI * 2).InverseLerp(-1, 1).Lerp(startPos, endPos);
        }
    }
}
