/*
 * Builds a run of spinning roller segments joined by plank connections, scaled by a difficulty
 * value. Init adds segments one after another and keeps a running end point in zPosition and
 * xPosition. Each AddSegment advances that point along its own heading, and each connection
 * between segments pushes it 2 further. The span from the obstacle's origin to the final end point
 * is returned as the length. Each segment is turned up to 15 degrees toward a random x target and
 * given a spin speed, a spin direction and a row of roller pieces set at differing angles. The
 * connection prefab and its coin row are chosen from difficulty.
 */
using System.Security.Cryptography;
using UnityEngine;
using Random = UnityEngine.Random;
using Mivoza;
using static Mivoza.ExtensionMethods;
using static Mivoza.Co;

public class RollingObsctacle : RunningBeginnerTraining.Obstacle {
    public float minSpeed;
    public float maxSpeed;
    public RollerPiece[] rollingPieces;
    public GameObject segmentPrefab;

    public GameObject onePlankConnection;
    public GameObject twoPlankConnection;
    public GameObject threePlankConnection;

    float segmentLength = 8;

    float difficulty;
    float zPosition;
    float xPosition;

    /// <summary>
    /// Flips between 0 and 1 on every segment, so neighbouring segments get different DrawHighlight
    /// ids.
    /// </summary>
    int highligherId = 0;

    public override void Init(float difficulty, out float length) {
        this.difficulty = difficulty;
        int segmentCount = (Lerp(difficulty, 1, 4) + Random.value).RoundToInt(1);
        // Building starts 3 past the obstacle's origin, and that gap is included in the returned
        // length.
        zPosition = transform.position.z + 3;
        xPosition = 0;
        for (int i = 0; i < segmentCount; i++) {
            bool lastSegment = i == segmentCount - 1;
            AddSegment(lastSegment, Random.Range(5, Lerp(difficulty, 10, 30)));
        }
        length = zPosition - transform.position.z;
    }

    void AddSegment(bool lastSegment, float length) {
        var xMove = Random.Range(-2.5f, 2.5f);
        var maxAngle = 15 * Mathf.Deg2Rad;
        // Heading toward a random x target, limited to 15 degrees either way. Example: xPosition
        // 0, xMove 2.5 and length 5 give atan2(2.5, 5) of about 26.6 degrees, which is clamped to
        // 15.
        var dx = Mathf.Atan2(xMove - xPosition, length);
        float angle = dx.Clamp(-maxAngle, maxAngle);

        GameObject instance = Instantiate(segmentPrefab, transform, worldPositionStays: false);
        var pos = instance.transform.position.WithZ(zPosition);
        instance.transform.position = pos;
        instance.transform.SetLocalPosX(xPosition);
        instance.GetComponentInChildren<DrawHighlight>(true).id = this.highligherId;
        this.highligherId = 1 - this.highligherId;
        instance.GetComponentInChildren<DrawHighlight>(true).enabled = true;
        // Stretches the segment's inner mesh along z to the segment length.
        instance.transform.GetChild(0).GetChild(0).SetScaleZ(length);
        Rotate rotate = instance.GetComponentInChildren<Rotate>();
        // Difficulty is shifted by up to 0.2 either way and clamped to 0..1 before it picks a
        // speed between minSpeed and maxSpeed.
        var speed = Lerp(Clamp(Random.Range(-0.2f, 0.2f) + difficulty, 0, 1), minSpeed, maxSpeed);
        rotate.speed = speed;
        rotate.rotationDirection = new Vector3(0, 0, Mivoza.RandomExtended.RandomBool() ? 1 : -1);

        // The pieces are laid out along plain z before the segment's yaw is set. Because they are
        // children of the rotator, they turn with the segment once the yaw is applied on the next
        // line.
        SpawnRollingObstacles(rotate.transform, length);

        instance.transform.eulerAngles = Vector3.up * angle * Mathf.Rad2Deg;
        // Moves the end point along the yawed heading. With length 5 at 15 degrees that is about
        // 4.83 in z and 1.29 in x.
        zPosition += length * Mathf.Cos(angle);
        xPosition += length * Mathf.Sin(angle);

        if (!lastSegment) {
            SpawnConnectionSegment();
        }
    }

    void SpawnConnectionSegment() {
        // The connection is chosen from difficulty jittered by up to 0.1: below 0.4 gives three
        // planks, below 0.8 gives two, and anything else gives one. Example: difficulty 0.75 can
        // give either two planks or one.
        var plankCount = Random.Range(-0.1f, 0.1f) + difficulty;

        GameObject prefab = null;
        Vector3[] coinStrip = new Vector3[3];
        if (plankCount < 0.4f) {
            prefab = threePlankConnection;
            coinStrip = new Vector3[] {
                new(-1, 1.5f, 1),
                new(0, 1.5f, 1),
                new(1, 1.5f, 1)
            };
        } else if (plankCount < 0.8f) {
            prefab = twoPlankConnection;
            coinStrip = new Vector3[] {
                new(-1, 1.5f, 1),
                new(0, 1.5f, 1)
            };
        } else {
            prefab = onePlankConnection;
            coinStrip = new Vector3[] {
                new(0, 1.5f, 0),
                new(0, 1.5f, 1),
                new(0, 1.5f, 2)
            };
        }
        var connectionInstance = Instantiate(prefab, transform, false);
        TrainingCoin.CreateGroup(coinStrip, connectionInstance.transform);
        // The connection is placed unrotated at the current end point.
        connectionInstance.transform.position = transform.position.WithZ(zPosition);
        connectionInstance.transform.SetLocalPosX(xPosition);
        // Each connection takes 2 of z before the next segment starts.
        zPosition += 2;
    }

    void SpawnRollingObstacles(Transform rollerTransform, float length) {
        var pos = rollerTransform.position.WithZ(zPosition);
        pos.z += 1.5f;
        float rotation = 0;
        float previousWidth = 1;
        // Pieces start 1.5 past the segment start and are spaced 1.5 apart. A length of 9 gives 9
        // / 1.5 - 1 = 5 pieces.
        for (int i = 0; i < length / 1.5f - 1; i++) {
            float lastRotation = rotation;
            // With two int arguments the upper bound is excluded, so each step adds between -180
            // and 179 degrees.
            rotation += Random.Range(-180, 180);
            RollerPiece rollerPiece = rollingPieces.Random();
            // Example: a previous width of 40 and a new width of 60 need 50 degrees. A raw
            // difference of 20 adds (50 - 20) * 1.1 = 33, for a difference of 53.
            var minimumDistance = rollerPiece.widthDegrees / 2 + previousWidth / 2;
            var diff = Mathf.Abs(rotation - lastRotation);
            if (diff < minimumDistance) {
                rotation += (minimumDistance - diff) * 1.1f;
            }
            previousWidth = rollerPiece.widthDegrees;
            Instantiate(rollerPiece.roller, pos, Quaternion.Euler(0, 0, rotation), rollerTransform);
            pos += Vector3.forward * 1.5f;
        }

    }

    [System.Serializable]
    public class RollerPiece {
        public float widthDegrees = 0;
        public GameObject roller;
    }
}
