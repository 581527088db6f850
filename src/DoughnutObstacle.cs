/*
 * Builds a row of spinning doughnut obstacles along local z, scaled by a difficulty value. Init
 * stores the difficulty and calls AddDoughnut repeatedly. GetNextDoughnutPosition places each new
 * doughnut beside the previous one, retrying random angles until IsSuitablePosition keeps it
 * within x -4 to 4. FixedUpdate spins them all.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using static Mivoza.ExtensionMethods;
using static Mivoza.Co;

public class DoughnutObstacle : RunningBeginnerTraining.Obstacle
{
    public GameObject doughnutPrefab;

    private List<Doughnut> doughnuts = new List<Doughnut>();

    public class Doughnut
    {
        public Transform transform;
        public float radius;
        public float speed;
        public int direction;
    }

    private float difficulty;

    private int highlightId;

    public override void Init(float difficulty, out float length)
    {
        this.difficulty = difficulty;
        // The count is Lerp(difficulty, 1, 5) plus a random fraction, rounded, so a Lerp of 3
        // gives 3 or 4 doughnuts. Last() below needs the list to be non-empty.
        for (int i = 0, doughnutCount = (Lerp(difficulty, 1, 5) + Random.value).RoundToInt(); i < doughnutCount; i++)
        {
            AddDoughnut();
        }

        // The length runs to the far edge of the last doughnut: its centre z plus its radius.
        length = doughnuts.Last().transform.localPosition.z + doughnuts.Last().radius;
    }

    private void AddDoughnut()
    {
        float min = Lerp(difficulty, 25, 50);
        float max = Lerp(difficulty, 50, 100);

        // Spin directions alternate. The first is a random +1 or -1, and each later one negates
        // its predecessor.
        int lastDoughnutDirection = doughnuts.Count == 0 ? Random.value > 0.5f ? 1 : -1 : -doughnuts.Last().direction;
        Doughnut doughnut = new Doughnut
        {
            transform = Instantiate(doughnutPrefab, transform, false).transform,
            radius = Random.Range(1.5f, 3f),
            speed = Random.Range(min, max),
            direction = lastDoughnutDirection
        };

        doughnut.transform.SetScaleXYZ(doughnut.radius);

        if (doughnuts.Count == 0)
        {
            // The first doughnut sits with its near edge at z = 0, and its x is chosen so its
            // whole radius fits between -4 and 4.
            doughnut.transform.localPosition = new Vector3(Random.Range(-4 + doughnut.radius, 4 - doughnut.radius), 0, doughnut.radius);
        }
        else
        {
            doughnut.transform.localPosition = GetNextDoughnutPosition(doughnut);
        }

        doughnut.transform.GetComponentInChildren<DrawHighlight>().id = highlightId;
        doughnut.transform.GetComponentInChildren<DrawHighlight>().enabled = true;
        // This toggles between 0 and 1, so neighbouring doughnuts get different highlight ids.
        highlightId = 1 - highlightId;
        doughnuts.Add(doughnut);

        // Coins are children of the scaled doughnut, so the height is divided by its y scale; a y
        // scale of 2 gives 0.25.
        float yOffset = 0.5f / doughnut.transform.localScale.y;
        float offset = doughnut.radius * 0.1f + 0.5f;
        TrainingCoin.CreateGroup(new Vector3[]
        {
            new Vector3(offset, yOffset, 0),
            new Vector3(-offset, yOffset, 0),
            new Vector3(0, yOffset, offset),
            new Vector3(0, yOffset, -offset)
        }, doughnut.transform);
    }

    private Vector3 GetNextDoughnutPosition(Doughnut nextDoughnut)
    {
        Doughnut doughnut = doughnuts.Last();
        float radii = doughnut.radius + nextDoughnut.radius;

        Vector3 position = Vector3.zero;
        // The retry is bounded: when 10000 tries are used up, the loop stops, logs, and returns
        // the last candidate as is.
        int count = 10000;
        do
        {
            // Each try offsets from the previous centre by the sum of both radii, along a random
            // angle between 45 and 135 mapped into the XZ plane.
            Vector2 nextDoughnutDirection = Random.Range(45f, 135f).AngleToVector();
            Vector3 direction = new Vector3(nextDoughnutDirection.x, 0, nextDoughnutDirection.y);
            position = doughnut.transform.localPosition + direction * radii;
            count -= 1;
        } while (!IsSuitablePosition(position, nextDoughnut.radius) && count > 0);

        if (count == 0)
        {
            Debug.Log("<color=red>ERROR - broke out of while loop to prevent a crash!</color>");
        }

        return position;
    }

    private bool IsSuitablePosition(Vector3 position, float radius)
    {
        if (position.x - radius < -4)
        {
            return false;
        }

        if (position.x + radius > 4)
        {
            return false;
        }

        return true;
    }

    private void FixedUpdate()
    {
        foreach (var doughnut in doughnuts)
        {
            // The rotation in degrees per second is speed times direction, where speed was drawn
            // between Lerp(difficulty, 25, 50) and Lerp(difficulty, 50, 100).
            doughnut.transform.localEulerAngles += Vector3.up * (Time.deltaTime * doughnut.speed * doughnut.direction);
        }
    }
}
