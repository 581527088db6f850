/*
 * Builds a chain of spinning platform segments, each 8 long, and reports 8 per segment as the
 * length. The segment already referenced by the field is set up first. Copies are then placed at
 * local z 8, 16 and so on. InitSegment destroys some of the platform's first four blocks and puts
 * coins on the rest. It switches on one of two side pieces, or neither on the final segment, and
 * spins the platform about y each physics step at a random speed and direction.
 */
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;
using static Mivoza.ExtensionMethods;
using static Mivoza.Co;

public class RotatingObsctacle : RunningBeginnerTraining.Obstacle {
    public GameObject segment;

    public override void Init(float difficulty, out float length) {
        // Random.Range(0, 2) with int arguments yields 0 or 1.
        int segmentCount = (Lerp(difficulty, 1, 3) + Random.Range(0, 2)).RoundToInt(1);
        length = 8 * segmentCount;
        InitSegment(segment, difficulty, segmentCount == 1);
        var zPosition = 8;
        for (int i = 1; i < segmentCount; i++) {
            var instance = Instantiate(segment, transform, false);
            instance.transform.localPosition = Vector3.forward * zPosition;
            InitSegment(instance, difficulty, i == segmentCount - 1);
            zPosition += 8;
        }
    }

    void InitSegment(GameObject segment, float difficulty, bool finalSegment) {
        var platform = segment.GetChild(0);
        var blocks = platform.transform.GetChildren().GetRange(0, 4);
        var children = Random.Range(Lerp(difficulty, 3, 1).Round(1), 5f);
        if (difficulty < 0.33f) {
            children = 5;
        }
        // The int counter is compared against a float. So 4 - 2.3 = 1.7 removes two blocks, while
        // a value of 4 or more removes none, as with the forced 5 at low difficulty.
        for (int i = 0; i < 4 - children; i++) {
            var block = blocks.Random();
            // Dropping the block from the list keeps it from being picked again or given coins.
            blocks.Remove(block);
            Destroy(block.gameObject);
        }
        foreach (var block in blocks) {
            TrainingCoin.CreateGroup(new[] {
                new Vector3(0.5f, 0.5f),
                new Vector3(1.5f, 0.5f),
                new Vector3(2.5f, 0.5f)
            }, block);
        }

        var left = segment.GetChild(1);
        var right = segment.GetChild(2);
        if (finalSegment) {
            left.Deactivate();
            right.Deactivate();
        }
        else {
            var randomBool = Random.value > 0.5f;
            left.SetActive(randomBool);
            right.SetActive(!randomBool);
        }

        var rotationSpeedMin = Lerp(difficulty, 10, 15);
        var rotationSpeedMax = Lerp(difficulty, 40, 80);
        float speed = Random.Range(rotationSpeedMin, rotationSpeedMax);
        int direction = Random.value > 0.5f ? 1 : -1;
        platform.FixedUpdate(() => {
            // Inside a fixed-step callback Time.deltaTime returns the fixed step, so speed is in
            // degrees per second.
            platform.transform.eulerAngles += Vector3.up * direction * speed * Time.deltaTime;
        });
    }
}
