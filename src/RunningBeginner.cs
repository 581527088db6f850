/*
 * Runs the beginner running training scene. Awake sets the skill, works out the difficulty from
 * the level and registers this object as the shared instance. Start begins a fish-spawning loop
 * that reschedules itself. Each frame, Update moves the water, makes this object follow the duck
 * with smoothing, and opens the prize chest when the duck comes near.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Random = UnityEngine.Random;
using Mivoza;
using TMPro;
using System;

public class RunningBeginner : TrainingGame
{
    public int gameDifficulty = 0;

    public bool moveCamera = true;

    public Transform water;

    public Rigidbody duckRigidbody;

    public PrizeChest prizeChest;

    public GameObject[] fishPrefabs;

    // Start is called before the first frame update
    void Start()
    {
        base.Start();

        PreLoadAllColours();

        OutlineHelper.RenderBehindTransparents();

        SpawnFish();
    }
    void SpawnFish()
    {
        // Each call schedules the next one, so the chain ends only when there is no TrainingGame
        // instance.
        if (!TrainingGame.instance) { return; }

        // Fish appear 7 to 8 units to a random side. They spawn 20 to 39 units ahead, because the
        // integer Random.Range excludes its maximum.
        var x = Random.Range(7f, 8f) * (Random.value > 0.5f ? 1 : -1);

        var z = Random.Range(20, 40);


        var angle = Random.value * 360;
        var fish = Instantiate(fishPrefabs[Random.Range(0, fishPrefabs.Length)], new Vector3(x, -3.5f, transform.position.z + z), Quaternion.Euler(0, angle, 0));
        if (Random.value > 0.5f)
        {
            fish.GetComponentInChildren<Animator>().Play("Fish Jump02");
        }

        // The integer Random.Range(1, 3) gives a delay of either 1 or 2 seconds.
        Co.Wait(Random.Range(1, 3)).Then(SpawnFish);
    }

    private void PreLoadAllColours()
    {
    }

    void Awake()
    {
        base.Awake();

        skill = Duck.Skill.Running;
        pro = false;

        // Level 0 gives difficulty 1.
        gameDifficulty = gameLevel + 1;

        instance = this;
    }

    public void InitPrizeChest(float zPosition)
    {
        prizeChest.transform.SetPosZ(zPosition);

        prizeChest.Init(prizeChest.BeginnerDropTable().Roll());
    }

    float velocityX, velocityZ, rotVelocity;

    float furthestZ;

    void Update()
    {
        base.Update();
        water.SetPosZ(transform.position.z.Round(100));

        // The target sits 9 units behind the duck but never more than 30 behind the furthest point
        // reached so far. For example, a duck at z 50 after reaching 100 gives max(41, 70) = 70.
        // furthestZ is still last frame's value at this point.
        var targetZ = Mathf.Max(duckRigidbody.position.z - 9, furthestZ - 30);

        furthestZ = Mathf.Max(furthestZ, duckRigidbody.position.z);

        var lerp = 0.5f;
        // The target is half the duck's x, clamped to ±3, so a duck at x 8 gives 3.
        var x = (duckRigidbody.position.x * lerp).Clamp(-3f, 3f);

        if (moveCamera)
        {
            transform.position = new Vector3(
          Mathf.SmoothDamp(transform.position.x, x, ref velocityX, 0.2f),
          transform.position.y,
          Mathf.SmoothDamp(transform.position.z, targetZ, ref velocityZ, 0.2f));

            // The duck's x, clamped to ±3.5, is used directly as the yaw in degrees.
            // SmoothDampAngle copes with eulerAngles.y wrapping to values near 360.
            var cameraX = duckRigidbody.position.x.Clamp(-3.5f, 3.5f);

            var y = Mathf.SmoothDampAngle(transform.eulerAngles.y, cameraX, ref rotVelocity, 0.2f);


            transform.rotation = Quaternion.Euler(23, y, 0);
        }

        // A squared distance under 15 means within about 3.87 units. Open is called again on every
        // frame the duck stays this close.
        if ((prizeChest.transform.position - duckRigidbody.position).sqrMagnitude < 15)
        {
            prizeChest.Open();
        }
    }
}
