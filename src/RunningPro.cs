/*
 * Runs a tube-running game. The duck moves along a chain of Curve objects while rows of panels are
 * spawned ahead of it around the tube and destroyed behind it. Level layouts come from textures
 * with one pixel per panel; they are decoded into Rows and queued in rowQueue, and GenerateRow
 * places one queued row at a time while Update keeps rowCountToDraw rows ahead. Each frame Update
 * finds the panel under the duck and sends it to the boost, ramp, obstacle, button or hole
 * handler. Difficulty rises with play time, which raises the minimum speed and the share of harder
 * sections.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Lofelt.NiceVibrations;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Rendering.Universal;
using Mivoza;
using ExtensionMethods = Mivoza.ExtensionMethods;
using Random = UnityEngine.Random;

public class RunningPro : TrainingGame
{
    /// <summary>
    /// Rows waiting to be placed, oldest first. GenerateRow consumes index 0 and reads the next ten
    /// rows to tint floor panels ahead of obstacles.
    /// </summary>
    private List<Row> rowQueue = new();
    public enum PanelType
    {
        Floor, Boost, Obstacle, Ramp, Coin, Hole, HoleEdge, Door, Button, Fan, Chest
    }
    /// <summary>
    /// For colour lookup the first matching entry wins, so an entry whose colour lies within 0.25
    /// per channel of an earlier entry's colour is never matched.
    /// </summary>
    public LevelObject[] levelObjects;
    public Texture2D chestLevel;
    public PrizeChestUI prizeChestUI;
    public AudioClip hitSound;
    public AudioClip boostSound;
    public AudioClip buttonSound;
    public AudioClip doorSound;
    public AudioClip whooshSound;

    [Serializable]
    public class LevelObject
    {
        public PanelType panelType;
        public GameObject[] prefabOptions;
        public Color colour;
    }

    [Serializable]
    public class Levels
    {
        [Serializable]
        public class Part
        {
            public List<Texture2D> easyLevels;
            public List<Texture2D> mediumLevels;
            public List<Texture2D> hardLevels;
        }
        
        public Part[] parts;

        /// <summary>
        /// Below difficulty 0.1 this always returns an easy level; otherwise it makes a weighted
        /// pick. At 0.1 the weights are easy 1, medium 0.2 and hard 0, because Max(0) floors the
        /// negative remap. At 1 they are easy 0.2, medium 1 and hard 1. Hard levels get weight only
        /// past difficulty 0.5.
        /// </summary>
        public Texture2D GetLevel(int part, float difficulty)
        {
            if (difficulty < 0.1f) return GetEasyLevel(part);
            var dropTable = new DropTable<Texture2D>(
                (GetEasyLevel(part), difficulty.Remap(0.1f, 1f, 1f, 0.2f)),
                (GetMediumLevel(part), difficulty.Remap(0.1f, 1f, 0.2f, 1)),
                (GetHardLevel(part), (difficulty.Remap(0.5f, 1f, 0, 1)).Max(0))
                );
            return dropTable.Roll();
        }

        /// <summary>
        /// Pools the levels of parts 0 through part. Both the loop and the line after it add
        /// parts[part], so each current-part level appears twice and is picked twice as often as an
        /// earlier part's level. With part 0 the pool is parts[0] twice. The medium and hard pools
        /// below are built the same way.
        /// </summary>
        Texture2D GetEasyLevel(int part)
        {
            List<Texture2D> levels = new List<Texture2D>(parts[0].easyLevels);
            for (int i = 1; i <= part; i++)
            {
                levels.AddRange(parts[i].easyLevels);
            }
            levels.AddRange(parts[part].easyLevels);
            return levels.Random();
        }
        Texture2D GetMediumLevel(int part)
        {
            List<Texture2D> levels = new List<Texture2D>(parts[0].mediumLevels);
            for (int i = 1; i <= part; i++)
            {
                levels.AddRange(parts[i].mediumLevels);
            }
            levels.AddRange(parts[part].mediumLevels);
            return levels.Random();
        }
        Texture2D GetHardLevel(int part)
        {
            List<Texture2D> levels = new List<Texture2D>(parts[0].hardLevels);
            for (int i = 1; i <= part; i++)
            {
                levels.AddRange(parts[i].hardLevels);
            }
            levels.AddRange(parts[part].hardLevels);
            return levels.Random();
        }
    }

    public Levels levels;
    private Texture2D currentLevel;
    public GameObject[] floorPanelPrefabs, obstaclePrefabs;
    public GameObject boostPrefab, rampPrefab, coinPrefab, holeEdgePrefab;
    /// <summary>
    /// Flips between 0 and 1 after every generated row so floor prefabs alternate row by row, which
    /// needs at least two floorPanelPrefabs.
    /// </summary>
    private int prefabId = 0;
    public DuckAnimation duckAnimation;
    public Curve[] curves;
    [ColorUsage(true, true)]
    public Color buttonPressedColour;
    internal float rotation = 0;
    private float rotationSpeed, rotationSpeedVelocity;
    public Transform levelContainer;
    public ParticleSystem smokeParticles, speedLines;
    public AudioMixerGroup audioMixerGroup;
    /// <summary>
    /// Grows by 1 every 150 seconds of play and drives startSpeed, section choice, and door and fan
    /// setup.
    /// </summary>
    private float difficulty;
    private int sectionsLoaded = 0;
    public Color[] panelColours;
    private int panelColourId = 0;
    /// <summary>
    /// The modulo lets panelColourId grow without bound as chests are passed.
    /// </summary>
    public Color panelColour => panelColours[panelColourId % panelColours.Length];
    private bool dead = false;
    /// <summary>
    /// XP earned from distance since the last payout, paid when the next non-chest section loads.
    /// </summary>
    private float owedXp = 0;
    private float totalDistance = 0;
    private Co.Routine fovAnimation = null;
    private float timeLastBoosted, timeLastHitObstacle, timeLastHitButton;


    /// <summary>
    /// Order matters here. A curve must exist before GenerateRow evaluates positions, and the 20
    /// blank floor rows are queued ahead of the first texture section so the run opens on plain
    /// floor. Music stays routed through this game's mixer group until OnDestroy clears it.
    /// </summary>
    protected override void Start()
    {
        base.Start();
        NextCurve();
        duckAnimation.Run(DuckAnimation.Direction.North);
        duckAnimation.ForceLastAnimation();
        duckAnimation.avatar.SetWaterLine(-9999999f);
        for(int i = 0; i < 20; i++)
        {
            LoadBlankRow();
        }
        LoadNextSection();
        GenerateRow();
        speed = startSpeed;
        Music.instance.audioSource.outputAudioMixerGroup = audioMixerGroup;
    }

    private void OnDestroy()
    {
        Music.instance.audioSource.outputAudioMixerGroup = null;
    }

    /// <summary>
    /// Sets playback pitch to speed and the mixer's PitchShift parameter to its reciprocal, so
    /// speed 1.5 gives pitch 1.5 and PitchShift about 0.667.
    /// </summary>
    private void SetAudioSpeed(float speed)
    {
        Music.instance.audioSource.pitch = speed;
        audioMixerGroup.audioMixer.SetFloat("PitchShift", 1/speed);
    }

    /// <summary>
    /// Starts a random curve where the last one ends, or at the origin if there is none. Before
    /// appending it, drawDistance is reduced by the combined length of the existing curves, because
    /// GenerateRow measures drawDistance along the last curve.
    /// </summary>
    void NextCurve()
    {
        print("NextCurve");
        Curve curve = Instantiate(curves.Random());
        curve.transform.position = mainCurves.Count > 0 ? mainCurves.Last().Evaluate(1) : Vector3.zero;
        if (mainCurves.Count > 0)
        {
            drawDistance -= mainCurves.Sum(c => c.length);
        }
        mainCurves.Add(curve);
    }

    /// <summary>
    /// Loads blank rows to fill the time before row length table is full
    /// </summary>
    void LoadBlankRow()
    {
        // GenerateRow reads one entry per circumference segment, so this count must be at least
        // segmentsCircumference.
        var row = new Row()
        {
            panelTypes = Enumerable.Repeat(PanelType.Floor, 12).ToList()
        };
        rowQueue.Add(row);
    }

    void LoadNextSection()
    {
        // Calls one to four load a normal level, and the fifth loads chestLevel and resets the
        // counter. Owed XP is not paid on chest sections and keeps accumulating.
        sectionsLoaded++;
        if (sectionsLoaded > 4)
        {
            LoadSection(chestLevel);
            sectionsLoaded = 0;
            return;
        }
        AddXp(owedXp, duckTransform.position);
        owedXp = 0;
        LoadSection(levels.GetLevel(gameLevel, difficulty));
    }

    /// <summary>
    /// Each texture row becomes one Row and each pixel becomes one panel, with x giving the panel's
    /// place around the tube. GetPixels returns rows bottom to top, so the image's bottom row is
    /// queued and reached first. The texture must be readable and keep exact colours, and its width
    /// must cover segmentsCircumference.
    /// </summary>
    void LoadSection(Texture2D sectionTexture)
    {
        print("Loading section: " + sectionTexture.name);
        currentLevel = sectionTexture;
        Color[] pxs = sectionTexture.GetPixels();
        for (int y = 0; y < sectionTexture.height; y++)
        {
            Row row = new Row();
            for (int x = 0; x < sectionTexture.width; x++)
            {
                int id = x + (y * sectionTexture.width);
                row.panelTypes.Add(GetPanelType(pxs[id]));
            }
            rowQueue.Add(row);
            print("adding to row queue");
        }
    }

    /// <summary>
    /// Allows up to 0.25 difference in each of r, g and b and ignores alpha. For example, (0.9,
    /// 0.1, 0.1) matches pure red but (0.7, 0, 0) does not.
    /// </summary>
    bool EqualColour(Color colour1, Color colour2)
    {
        if ((colour1.r - colour2.r).Abs() > 0.25f) return false;
        if ((colour1.g - colour2.g).Abs() > 0.25f) return false;
        if ((colour1.b - colour2.b).Abs() > 0.25f) return false;
        return true;
    }
    /// <summary>
    /// When no colour matches, this logs the pixel and the level name, and then First throws
    /// InvalidOperationException.
    /// </summary>
    PanelType GetPanelType(Color pixel)
    {
        if (!levelObjects.Any(l => EqualColour(l.colour, pixel)))
        {
            print("Error loading pixel: " + pixel + ", are you compressing the level texture??");
            print(currentLevel.name);
        }
        return levelObjects.First(l => EqualColour(l.colour, pixel)).panelType;
    }

    /// <summary>
    /// GenerateRow keeps at most rowCountToDraw + 3 rows of panels alive.
    /// </summary>
    private int rowCountToDraw = 40;

    public class Row
    {
        public List<PanelType> panelTypes = new();
    }

    public class Panel
    {
        public GameObject gameObject;
        public PanelType panelType;
        /// <summary>
        /// Subtracted from squared distance when Update picks the panel under the duck. An obstacle
        /// at squared distance 1.2 scores 0.95 and so beats a floor panel at 1.0.
        /// </summary>
        public float colliderOffset;
    }

   

    /// <summary>
    /// Live panels in spawn order, one row of segmentsCircumference at a time, so the oldest rows
    /// are at the front.
    /// </summary>
    private List<Panel> panels = new();
    private List<Curve> mainCurves = new();
    /// <summary>
    /// The duck's distance along the first curve in mainCurves.
    /// </summary>
    private float distance = 3;
    public float speed = 10;
    public float maxRotationSpeed = (100);


    private int rowsUntilBoost = 30, rowsUntilObstacle = 20, rowsUntilRamp = 10;

    protected override void Update()
    {
        base.Update();
        // XP grows with distance, scaled by a factor that Remap takes from 0.08 at gameLevel 0 to
        // 0.1 at gameLevel 4.
        owedXp += (speed * Time.deltaTime * gameLevel.Remap(0, 4, 0.08f, 0.1f));
        difficulty += Time.deltaTime / 150;
        var se = speedLines.emission;
        var sm = speedLines.main;
        se.rateOverTime = speed.Remap(startSpeed, startSpeed * 5, 0, 100);
        sm.startSpeed = speed;
        // Movement and the best score run before the dead check, so after death the root keeps
        // following speed, which the death code drives to 0.
        transform.position = mainCurves.First().EvaluateDistance(distance);
        transform.rotation = mainCurves.First().EvaluateRotationAtDistance(distance);
        distance += Time.deltaTime * speed;
        totalDistance += Time.deltaTime * speed;
        SaveData.profile.runningProBestScore = Math.Max(SaveData.profile.runningProBestScore, Mathf.RoundToInt(totalDistance)); 
        if (dead) return;
        // Because startSpeed rises with difficulty, this floor lifts the living duck's base speed
        // over time.
        if (speed < startSpeed) speed = startSpeed;
        if (drawDistance > mainCurves.Sum(c => c.length))
        {
            NextCurve();
        }
        // Overflow past the first curve carries into the next and the old curve is destroyed;
        // distance 52 on a 50-long curve becomes 2.
        if (distance > mainCurves.First().length)
        {
            distance -= mainCurves.First().length;
            Destroy(mainCurves.RemoveAtAndGet(0));
            print("Destroying");
        }
        CameraFinder.main.transform.parent.localEulerAngles = Vector3.right * rotation;
        // Steering is scaled from 1x at speed 10 to 3x at speed 100, then smoothed over about 0.2
        // s.
        float rotationInput = GameInputManager.HorizontalMain() * speed.Remap(10, 100, 1, 3);
        rotationSpeed = Mathf.SmoothDamp(rotationSpeed, rotationInput, ref rotationSpeedVelocity, 0.2f);

        rotation += rotationSpeed * Time.deltaTime * maxRotationSpeed;

        var direction = rotationInput > 0 ? DuckAnimation.Direction.East : rotationInput < 0 ? DuckAnimation.Direction.West : DuckAnimation.Direction.North;
        print("Run");
        if (inAir)
        {
            duckAnimation.Fly(duckTransform.forward);
        }
        else
        {
            duckAnimation.Run(direction);
        }

        // With two curves, the duck's distance is shifted back by the first curve's length to
        // match the last-curve measure of drawDistance. Rows are then added until drawDistance is
        // rowCountToDraw segment lengths ahead, for example 40 units ahead at segmentLength 1.
        while (distance - (mainCurves.Count > 1 ? mainCurves.First().length : 0) + (rowCountToDraw * segmentLength) > drawDistance)
        {
            GenerateRow();
            drawDistance += segmentLength;
        }

        // Only the five oldest rows, nearest the duck, are searched. The handler for the chosen
        // panel runs every frame the duck stays on it, so each handler guards itself with a
        // cooldown or the inAir flag.
        Panel duckPanel = panels.Take(segmentsCircumference * 5).OrderBy(f => (f.gameObject.transform.position - duckTransform.position).sqrMagnitude - f.colliderOffset).First();
        if (duckPanel.panelType == PanelType.Boost)
        {
            Boost();
        }
        if (duckPanel.panelType == PanelType.Ramp)
        {
            RampHit();
        }
        if (duckPanel.panelType == PanelType.Obstacle)
        {
            ObstacleHit(duckPanel);
        }
        if (duckPanel.panelType == PanelType.Button)
        {
            ButtonHit(duckPanel);
        }
        if (duckPanel.panelType == PanelType.Hole)
        {
            FallDownHole();
        }
        duckAnimation.animator.speed = speed.Remap(10, 100, 1, 2);
    }

    /// <summary>
    /// Runs at most once every 2 seconds and never in the air. It adds 10 to speed, widens the
    /// field of view from 50 to 70 over 2 s, and emits 50 speed lines at speed 20 up to 100 at
    /// speed 50. Update only clamps speed from below, so repeated boosts stack.
    /// </summary>
    void Boost()
    {
        if (Time.timeSinceLevelLoad < timeLastBoosted + 2f || inAir) return;
        SFX.PlayClip(boostSound);
        SFX.PlayClip(whooshSound);
        timeLastBoosted = Time.timeSinceLevelLoad;
        speed += 10;

        fovAnimation?.Stop();
        fovAnimation = Co.Animate(2, f =>
        {
            CameraFinder.main.fieldOfView = f.Lerp(50, 70);
        }, Co.Ease.Squash);

        var sm = speedLines.main;
        sm.startSpeed = speed;
        speedLines.Emit(speed.Remap(20, 50, 50, 100).RoundToInt());
    }

    /// <summary>
    /// ObjectHit applies the cooldown and the outcome, while the destroyed animation plays on every
    /// grounded frame over the obstacle.
    /// </summary>
    void ObstacleHit(Panel obstacle)
    {
        ObjectHit();
        if (inAir) return;
        obstacle.gameObject.GetComponentInChildren<Animator>().Play("Destroyed");
    }

    /// <summary>
    /// Only Boost raises speed above startSpeed, and a survived hit drops it back.
    /// </summary>
    public bool isBoosting => speed > startSpeed;

    /// <summary>
    /// Has a one-second cooldown and does nothing in the air. If speed is more than 5 above
    /// startSpeed and instantDeath is not set, the hit only costs the boost; otherwise the run
    /// ends. Clearing timeLastBoosted lets a boost panel fire again right away.
    /// </summary>
    public void ObjectHit(bool instantDeath = false)
    {
        if (Time.timeSinceLevelLoad < timeLastHitObstacle + 1f || inAir) return;
        SFX.PlayClip(hitSound);
        timeLastHitObstacle = Time.timeSinceLevelLoad;
        timeLastBoosted = 0;
        RumbleManager.Regular();
        CameraShaker.Rattle();

        fovAnimation?.Stop();
        fovAnimation = Co.Animate(0.5f, f =>
        {
            CameraFinder.main.fieldOfView = f.Lerp(50, 40);
        }, Co.Ease.Squash);

        smokeParticles.transform.position = duckTransform.position;
        smokeParticles.Play();
        if (speed > startSpeed + 5 && !instantDeath)
        {
            speed = startSpeed;
        }
        else
        {
            dead = true;
            speed = 0;
            duckAnimation.GetComponent<Animator>().Play("IdleBreathe");
            // The larger axis of a random point in the unit circle is snapped to ±1, the point is
            // scaled by 1.2, and z is set to 1. For example, (0.3, -0.6) becomes (0.36, -1.2, 1).
            Vector3 endPos = Random.insideUnitCircle;
            if (endPos.x.Abs() > endPos.y.Abs())
            {
                endPos.x = endPos.x.Sign();
            }
            else
            {
                endPos.y = endPos.y.Sign();
            }
            endPos *= 1.2f;
            endPos.z = 1;
            var startPos = duckTransform.localPosition;
            // Spins 180 to 359 degrees in either direction, because integer Random.Range excludes
            // its upper bound.
            var endRotation = (Random.value > 0.5 ? 1 : -1) * Random.Range(180, 360);
            Co.Animate(0.3f, f =>
            {
                duckTransform.localPosition = f.Lerp(startPos, endPos);
                duckTransform.SetLocalRotation(f.Lerp(0, endRotation));
            }, Co.Ease.Linear);
            duckAnimation.avatar.turnOffBillboarding = true;
            duckAnimation.avatar.Hurt(99);
            duckTransform.GetComponentInChildren<DecalProjector>().enabled = false;
            GameOver();
        }
    }

    /// <summary>
    /// Setting dead first makes Update return before its startSpeed clamp. That lets the local
    /// startSpeed copy ease speed to 0 over 0.2 s while the duck sinks from local y -1 to -3.
    /// </summary>
    void FallDownHole()
    {
        if (inAir || dead) return;
        dead = true;
        float startSpeed = speed;
        Co.Animate(0.2f, f =>
        {
            speed = f.Lerp(startSpeed, 0);
        }, Co.Ease.Linear);
        Co.Animate(0.3f, f =>
        {
            duckTransform.SetLocalPosY(f.Lerp(-1, -3));
        }, Co.Ease.In);
        duckAnimation.avatar.turnOffBillboarding = true;
        duckAnimation.avatar.Hurt(99);
        duckTransform.GetComponentInChildren<DecalProjector>().enabled = false;
        GameOver();
    }

    /// <summary>
    /// Has a one-second cooldown and does nothing in the air. It recolours material 1 of the
    /// renderer three children deep, so button prefabs must keep that hierarchy, and then opens
    /// doors through RunProDoors.Open.
    /// </summary>
    void ButtonHit(Panel obstacle)
    {
        if (Time.timeSinceLevelLoad < timeLastHitButton + 1f || inAir) return;
        timeLastHitButton = Time.timeSinceLevelLoad;
        SFX.PlayClip(buttonSound);
        SFX.PlayClip(doorSound);
        RumbleManager.Buzz();
        obstacle.gameObject.transform.GetChild(0).GetChild(0).GetChild(0).GetComponent<Renderer>().materials[1].SetColor("_Colour", buttonPressedColour);
        RunProDoors.Open();
    }

    public int segmentsCircumference, segmentsDepth;
    public float segmentLength;
    public float tubeRadius;
    public Transform duckTransform;
    private float drawDistance = 0f;
    private int boostsToDraw = 0, boostLocation;

    private int obstacleLocation;
    private int rampLocation;

    /// <summary>
    /// While true, boosts, hits, buttons and holes are all ignored.
    /// </summary>
    private bool inAir;

    /// <summary>
    /// The duck rises over 0.3 s, holds for the Wait(2) step, lands over 0.3 s, and only then
    /// clears inAir. The inAir check stops the ramp panel from restarting the jump.
    /// </summary>
    void RampHit()
    {
        if (inAir) return;
        inAir = true;
        Co.Animate(0.3f, f =>
        {
            var easeOut = Co.GetCurve(Co.Ease.Out).Evaluate(f);
            var easeInOut = Co.GetCurve(Co.Ease.InOut).Evaluate(f);
            CameraFinder.main.transform.SetLocalPosY(easeInOut.Lerp(-.5f, 0));
            duckTransform.SetLocalPosY(easeOut.Lerp(-1f, -.5f));
        }).Wait(2).Animate(0.3f, f =>
        {
            var easeIn = Co.GetCurve(Co.Ease.In).Evaluate(f);
            var easeInOut = Co.GetCurve(Co.Ease.InOut).Evaluate(f);
            CameraFinder.main.transform.SetLocalPosY(easeInOut.Lerp(0, -.5f));
            duckTransform.SetLocalPosY(easeIn.Lerp(-.5f, -1f));
        }).Then(() => inAir = false);
    }

    /// <summary>
    /// Goes from 15 at difficulty 0 to 40 at difficulty 1, which is reached after 150 seconds.
    /// </summary>
    float startSpeed => difficulty.Lerp(15, 40);

    private float timeLastLoadedChest;
    private void GenerateRow()
    {
        print("GenerateRow");
        // Drops whole rows from the front. Reading Renderer.material gave each floor and coin
        // panel its own material copy, so that copy is destroyed along with the object.
        while (panels.Count > (rowCountToDraw + 3) * segmentsCircumference)
        {
            for(int i = 0; i < segmentsCircumference; i++)
            {
                var oldPanel = panels.RemoveAtAndGet(0);
                if (oldPanel.panelType == PanelType.Floor || oldPanel.panelType == PanelType.Coin)
                {
                    Destroy(oldPanel.gameObject.GetComponentInChildren<Renderer>().material);
                }
                Destroy(oldPanel.gameObject);
            }
        }

        // With 11 or more rows before the removal below, at least 10 remain for the rowQueue[j]
        // look-ahead; with fewer, a new section is queued first.
        if (rowQueue.Count < 11)
        {
            LoadNextSection();
        }
        var row = rowQueue.RemoveAtAndGet(0);

        for(int i = 0; i < segmentsCircumference; i++)
        {
            // Crossing the end of the last curve appends a new curve and rebases drawDistance.
            if (drawDistance > mainCurves.Last().length)
            {
                NextCurve();
            }
            float dist = drawDistance;
            Vector3 circlePos = mainCurves.Last().EvaluateDistance(dist);

            // With 12 segments, panel 3 sits at a quarter turn, which is 90 degrees.
            var angle = (i / segmentsCircumference.ToFloat()) * Mathf.PI * 2;

            var panelType = row.panelTypes[i];
            var panel = GetPanel(panelType);
            if(panelType == PanelType.Floor || panelType == PanelType.Coin)
            {
                panel.gameObject.GetComponentInChildren<Renderer>().material.color = panelColour;

                // An obstacle in the same column within the next 10 queued rows tints this panel:
                // the next row gives pure red and 5 rows ahead gives halfway. The first obstacle
                // found decides the tint.
                for(int j = 0; j < 10; j++)
                {
                    if (rowQueue[j].panelTypes[i] == PanelType.Obstacle)
                    {
                        var distToObstacle = j.InverseLerp(0, 10);
                        panel.gameObject.GetComponentInChildren<Renderer>().material.color = distToObstacle.Lerp(Color.red, panelColour);
                        break;
                    }
                }
            }
            // The point on a circle of radius tubeRadius is rotated into the curve's frame at this
            // distance.
            panel.gameObject.transform.position = circlePos + mainCurves.Last().EvaluateRotationAtDistance(dist) * new Vector3(0, Mathf.Sin(angle) * tubeRadius, Mathf.Cos(angle) * tubeRadius);
            var rotation = mainCurves.Last().EvaluateRotationAtDistance(dist);
            panel.gameObject.transform.rotation = rotation;
            // Hole panels are empty GameObjects with no children, so the child scaling and
            // rotation are skipped.
            if(panelType != PanelType.Hole)
            {
                panel.gameObject.transform.GetChild(0).GetChild(0).localScale = new Vector3(1, segmentLength * 1.2f, 1);
                panel.gameObject.transform.GetChild(0).localEulerAngles = new Vector3(0, 90, -angle * Mathf.Rad2Deg - 90);
            }
            panels.Add(panel);
        }
        prefabId = 1 - prefabId;
        print("GenerateRowEnd");
    }

    /// <summary>
    /// A chest row spawns several chest panels in one frame, and the one-second check advances
    /// panelColourId only once for them, changing the colour of later floor rows. Other types use
    /// the first levelObjects entry of that type and a random prefab from it.
    /// </summary>
    private Panel GetPanel(PanelType panelType)
    {
        if(panelType == PanelType.Chest && Time.time > timeLastLoadedChest + 1)
        {
            timeLastLoadedChest = Time.time;
            panelColourId++;
        }
        if(panelType == PanelType.Hole)
        {
            var obj = new GameObject("Hole");
            obj.transform.parent = levelContainer;
            return new Panel() { gameObject = obj, panelType = panelType };
        }
        if (panelType == PanelType.Floor)
        {
            return new Panel() { gameObject = Instantiate(floorPanelPrefabs[prefabId], levelContainer), panelType = panelType };
        }
        var options = levelObjects.First(l => l.panelType == panelType).prefabOptions;
        Panel result = new Panel() { gameObject = Instantiate(options.Random(), levelContainer), panelType = panelType };

        if (panelType == PanelType.Door)
        {
            // The flag is true below difficulty 0.5. Above that it is true with probability 1
            // minus difficulty, for example 20% at 0.8.
            result.gameObject.GetComponent<RunProDoors>().Init(difficulty < 0.5f || Random.value > difficulty);
        }
        if (panelType == PanelType.Fan)
        {
            result.gameObject.GetComponent<RunProFan>().Init(difficulty);
        }
        if (panelType == PanelType.Obstacle)
        {
            result.colliderOffset = 0.25f;
            // Waits until the obstacle is within 25 units of the duck, then sets playback speed
            // from the duck's speed at that moment, 1x at speed 10 up to 5x at speed 100.
            Co.WaitUntil(() => Vector3.Distance(result.gameObject.transform.position, duckTransform.position) < 25).Then(() =>
            {
                var animator = result.gameObject.GetComponentInChildren<Animator>();
                animator.Play("Obstacle01");
                animator.speed = speed.Remap(10, 100, 1, 5);
            });
            return result;
        }
        if (panelType == PanelType.Ramp)
        {
            result.colliderOffset = 0.25f;
        }
        return result;
    }
}
