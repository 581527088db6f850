/*
 * Builds a river-crossing obstacle out of 2-unit segments, each holding either a bridge or three
 * drifting logs. Segment count, log width and drift speed are all interpolated from the difficulty
 * given to Init. Init sets the difficulty and the starting direction before it calls AddSegment,
 * and the fields direction, highlighterId, segmentsSinceBridge and z carry state from one segment
 * to the next.
 */
using System;
using RunningBeginnerTraining;
using UnityEngine;
using Mivoza;
using Obstacle = RunningBeginnerTraining.Obstacle;
using Random = UnityEngine.Random;

public class LogDriftObstacle : Obstacle
{
    public GameObject segmentPrefab;
    private float difficulty;
    private int direction;
    private int highlighterId;
    private int segmentsSinceBridge;
    private int z;

    private void SetLogGraphics(GameObject log)
    {
        var child = log.transform.GetChild(0).GetChild(0);
        // Log width is interpolated from 2 to 1 by difficulty, and the collider's X size is kept
        // at twice that scale so it matches the mesh.
        var scale = difficulty.Lerp(2, 1);
        child.SetScaleX(scale);
        log.transform.GetChild(0).GetComponent<BoxCollider>().size = new Vector3(scale * 2, 2, 2);
        child.GetComponent<DrawHighlight>().id = highlighterId;
        child.GetComponent<DrawHighlight>().enabled = true;
        log.transform.GetChild(1).eulerAngles = new Vector3(90, direction > 0 ? 90 : -90);
    }

    public override void Init(float difficulty, out float length)
    {
        this.difficulty = difficulty;
        var segments = (difficulty.Lerp(3, 10) + Random.value).RoundToInt();
        // Each segment is 2 units long, matching the z step in AddSegment; 5 segments report a
        // length of 10.
        length = segments * 2;

        direction = Random.value > .5f ? 1 : -1;

        for (var i = 0; i < segments; i++) AddSegment();
    }

    private void AddSegment()
    {
        var segment = Instantiate(segmentPrefab, transform, false);
        segment.transform.localPosition = Vector3.forward * z;
        z += 2;

        var bridge = segment.GetChild(0);
        var log1 = segment.GetChild(1);
        var log2 = segment.GetChild(2);
        var log3 = segment.GetChild(3);

        SetLogGraphics(log1);
        SetLogGraphics(log2);
        SetLogGraphics(log3);

        // Alternates between 0 and 1 on each segment, so adjacent rows get different highlight
        // ids.
        highlighterId = 1 - highlighterId;

        // A bridge needs more than 1 + 2 × difficulty log rows since the last one (more than 2 at
        // difficulty 0.5), plus a passed coin flip.
        if (segmentsSinceBridge > 1 + difficulty * 2 && Random.value > .5f)
        {
            segmentsSinceBridge = 0;
            log1.Deactivate();
            log2.Deactivate();
            log3.Deactivate();
            bridge.transform.SetLocalPosX(Random.value * 3 * direction);
            direction = Random.value > .5f ? 1 : -1;

            TrainingCoin.CreateGroup(new Vector3[]
            {
                new Vector3(-.142f, 1.5f, 1),
                new Vector3(.691f, 1.5f, 1),
                new Vector3(1.47f, 1.5f, 1)
            }, bridge.transform);
            // Returning here skips the direction flip at the end, because direction was just
            // re-rolled.
            return;
        }
        else
        {
            segmentsSinceBridge++;
            bridge.Deactivate();

            var logs = new GameObject[] { log1, log2, log3 };

            TrainingCoin.Create(new Vector3(0, .5f, 1), logs[0].transform);
            TrainingCoin.Create(new Vector3(0, .5f, 1), logs[1].transform);

            var min = difficulty.Lerp(.5f, 1);
            var max = difficulty.Lerp(1, 2);
            var speed = Random.Range(min, max);

            var loc = Random.value * 10;
            foreach (var l in logs) l.transform.localPosition += Vector3.right * loc;
            // Copied into a local because direction changes for later segments while this callback
            // keeps running.
            var logDirection = direction;

            segment.FixedUpdate(() =>
            {
                foreach (var log in logs)
                {
                    log.transform.localPosition += Vector3.right * logDirection * speed * Time.fixedDeltaTime;
                    // Logs wrap around an 18-unit loop: they leave at ±9 and re-enter on the other
                    // side.
                    if (log.transform.localPosition.x > 9) log.transform.localPosition += Vector3.left * 18;
                    if (log.transform.localPosition.x < -9) log.transform.localPosition += Vector3.right * 18;
                    // Between |x| 7 and 9 the height is remapped from 0 down to −4, so the log
                    // sinks before it wraps.
                    log.transform.SetLocalPosY(log.transform.localPosition.x.Abs().Remap(7, 9, 0, -4));
                }
            });
        }

        direction = -direction;
    }
}
