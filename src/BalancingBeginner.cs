/*
 * Runs a balancing training minigame in which gameLevel picks one of three rule sets: placing
 * pieces from a shelf, clicking pieces away on a cooldown, or clicking pieces away until the ducks
 * fall. Start chooses the stage through UpdateStage, and LoadLevel spawns a level asset, splits
 * its objects into balancing and extra bodies, then starts the stage. Piece input and destruction
 * come in through MouseDown, MouseDragged, MouseUp and ObjectDestroyed, go to the active stage,
 * and return through MoveMade and DuckKilled. FinishedGame waits for the physics to settle, then
 * calls PassedLevel or GameOver. PassedLevel grants XP, saves the level and moves on to the next
 * one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sirenix.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Mivoza;
using Random = UnityEngine.Random;
using Routine = Mivoza.Co.Routine;
using Object = UnityEngine.Object;
using UnityEngine.UI;

/// <summary>
/// The nested stage classes have no reference of their own to this object and reach it only through
/// the static instance, so Awake must run before any stage method is called.
/// </summary>
public class BalancingBeginner : TrainingGame
{
    public PiecePrefab[] piecePrefabs;
    
    [Space(10)] public BalancingLevelScriptable testLevel;
    public int levelCount;
    public float xpMultiplier;
    /// <summary>
    /// LoadLevel appends a trailing '/' if it is missing, before the path is passed to
    /// GenerationFilePath.
    /// </summary>
    [Space(10)] public string levelObjectPath = "Assets/Scripts/BalancingBeginner/ScriptableObjects/Objects/";
    [Space(10)] public BalancingStage1 stage1;
    public BalancingStage2 stage2;
    public BalancingStage3 stage3;
    
    public static BalancingBeginner instance;

    #region Member Variables
    public GameObject levelSpawnObject;
    public float minimumSpeed;
    public float countDown;
    [Space(10)] public RadialMask countDownRadialMask;
    public TextMeshProUGUI moveCountDownText;
    public TextMeshProUGUI levelNameText;
    [Space(10)] public BalancingShelf balancingShelf;
    public GameObject zPlane;
    [Space(10)] public AnimationCurve itemResetCurve;
    private float cameraSpeed;
    private BalancingLevelScriptable currentLevel;
    private List<GameObject> levelObjects;
    private List<BalancingObject> levelBalancingObjects;
    private List<Rigidbody2D> levelRigidBodies;
    private List<Rigidbody2D> extraRigidBodies;
    /// <summary>
    /// Static, so it survives the scene reload done by Transition.ToScene. While it is not -1,
    /// GetLevelLoadNumber keeps returning this number, so the same level is replayed until
    /// PassedLevel resets it.
    /// </summary>
    public static int failedLevelNumber = -1;
    private IBalancingStage currentStage;
    private int currentLevelInt;
    public int movesLeftCount;
    private int illegalMovesCount;
    private int currentStageInt;
    private int duckCount;
    private bool gameOver;
    private bool ducksLeftIllegal;
    private bool started;
    private bool destroyedGoldenBlock;
    private bool finishedGame;
    /// <summary>
    /// Shader property id written on duck materials in LoadLevel to push their water line far out
    /// of view.
    /// </summary>
    private static readonly int waterLine = Shader.PropertyToID("_Water_Line");

    //Camera
    public Transform cameraDolly;
    /// <summary>
    /// Recomputed every frame from the highest renderer top under the spawned level, so the camera
    /// zooms out as pieces are stacked higher. Remap takes that height from the 5–20 range onto a
    /// scale of 1–2.5.
    /// </summary>
    private float targetCamScale {
        get
        {
            var maxY = levelSpawnObject.GetComponentsInChildren<Renderer>().Max(r => r.bounds.max.y);
            
            return maxY.Remap(5, 20, 1f, 2.5f);
        }
    }
    private float camScaleVelocity;
    public bool freezeCamera;

    //Cat
    public GameObject part1Kat;
    
    //Prize Chest
    public PrizeChest prizeChest;
    /// <summary>
    /// Counts passes since the last prize roll; LoadLevel rolls the beginner drop table once it
    /// exceeds 2 and then sets it back to 0.
    /// </summary>
    private int stagesCompleted;
    /// <summary>
    /// Never reset within the scene. PassedLevel uses it to scale the XP multiplier.
    /// </summary>
    private int stagesCompletedTotal;
    
    //Game Over 
    public AudioClip recordScratch;
    public Image redCircle;
    private bool dead;
    
    //End of stage
    public bool duckKilled;
    /// <summary>
    /// Time spent in AllRigidbodiesStill since the last FinishedGame. It gives the settle wait a 10
    /// second cap.
    /// </summary>
    private float rigidBodyTime;
    private Routine gameOverWait;
    
    #endregion

    protected override void Awake()
    {
        base.Awake();

        instance = this;
    }

    private void OnDestroy()
    {
        // Stops any pending settle or judgement so it can't fire once the level is left. The pause
        // menu stops time, which holds the wait until it is closed.
        gameOverWait?.Stop();
    }

    private void Start()
    {
        base.Start();

        // Captures the tier at scene start. UpdateStage compares against it to tell when gameLevel
        // has moved to a new tier.
        currentStageInt = gameLevel;
        UpdateStage(false);

        // Tier 0 uses the shelf and the higher tiers use the move counter. The one not in use is
        // hidden here, and LoadLevel turns on the one that is.
        if (gameLevel > 0)
        {
            balancingShelf.gameObject.Deactivate();
        }
        else
        {
            moveCountDownText.gameObject.Deactivate();
        }

        part1Kat.SetActive(new[]{0, 3, 4}.Contains(gameLevel));
    }

    private void Update()
    {
        base.Update();

        if (started)
        {
            // Only runs after LoadLevel has set started, so currentStage is assigned and the level
            // lists exist.
            currentStage.Update();
        }

        if (!freezeCamera)
        {
            // SmoothDamp with a 0.5 second smooth time moves the dolly's uniform scale toward
            // targetCamScale. freezeCamera holds the current scale.
            cameraDolly.SetScaleXYZ(Mathf.SmoothDamp(cameraDolly.localScale.x, targetCamScale, ref camScaleVelocity, 0.5f));
        }

        if (gameLevel >= 1 && GameInputManager.usingGamepad)
        {
            HandleGamepadControl();
        }
    }

    /// <summary>
    /// Maps tier 0 to stage1, tiers 1–2 to stage2 and tiers 3–4 to stage3. Any other tier falls
    /// back to stage1.
    /// </summary>
    private void UpdateStage(bool doTransition)
    {
        switch (gameLevel)
        {
            case 0:
                currentStage = stage1;
                break;
            case 1:
                currentStage = stage2;
                break;
            case 2:
                currentStage = stage2;
                break;
            case 3:
                currentStage = stage3;
                break;
            case 4:
                currentStage = stage3;
                break;
            default:
                currentStage = stage1;
                break;
        }

        // If gameLevel now differs from the tier captured in Start, the whole scene is reloaded so
        // Start runs again for the new tier. Otherwise the next level loads in place.
        if (gameLevel != currentStageInt)
        {
            //We have passed a stage.
            Transition.ToScene(SceneManager.GetActiveScene().name);
        }
        else
        {
            if (doTransition)
            {
                prizeChest.Open(1f, true);

                // Time is frozen while the chest plays, so the wait is marked Unscaled. The
                // transition action sets timeScale back to 1 before the next level loads.
                Time.timeScale = 0f;
                
                Co.Wait(2f).Then(() =>
                {
                    Transition.targetScene = Game.sceneName;
                    Transition.ToAction(() =>
                        {
                            Time.timeScale = 1f;
                            // These counters rise here, after PassedLevel has already used
                            // stagesCompletedTotal for its multiplier.
                            stagesCompleted++;
                            stagesCompletedTotal++;
                            LoadLevel();
                            started = true;
                            part1Kat.Deactivate();
                        }
                    );
                }).Unscaled();
            }
            else
            {
                LoadLevel();
                started = true;
            }
        }
    }

    private void LoadLevel()
    {
        if (gameLevel == 0)
        {
            balancingShelf.gameObject.Activate();
        }
        else
        {
            moveCountDownText.gameObject.Activate();
        }

        //Check isn't using the old system of directory paths.
        if (levelObjectPath.Last() != '/')
        {
            levelObjectPath += "/";
        }
        
        // stagesCompleted is incremented before LoadLevel is called, so the drop table is rolled
        // on the load after the third pass, and then after every three passes that follow.
        if (stagesCompleted > 2)
        {
            prizeChest.Init(prizeChest.BeginnerDropTable().Roll());
            stagesCompleted = 0;
        }
        else
        {
            prizeChest.Init(new CurrencyItem(0, 10));
        }

        BalancingLevelScriptable balancingLevelScriptable;

        // Worked out even when testLevel is set. That means the call still records
        // failedLevelNumber and may rewrite the completed list.
        int levelNum = GetLevelLoadNumber();
        if (!testLevel)
        {
            balancingLevelScriptable = Resources.Load<BalancingLevelScriptable>
                (BalancingLevelHandler.GenerationFilePath(levelObjectPath, gameLevel + 1, levelNum, false));
        }
        else
        {
            balancingLevelScriptable = testLevel;
        }

        // IsUnityNull also treats a destroyed Unity object as null. A missing asset logs an error,
        // and this method then returns before the stage starts.
        if (Unity.VisualScripting.UnityObjectUtility.IsUnityNull(balancingLevelScriptable))
        {
            Debug.LogError($"Failed to load level {gameLevel + 1}.{levelNum}, file missing");
            return;
        }
        currentLevel = balancingLevelScriptable;

        levelSpawnObject.name = balancingLevelScriptable.name;
        levelObjects = BalancingLevelHandler.GlobalLevelLoad(levelSpawnObject, currentLevel);
        // Spawned objects that have a BalancingObject child give the tracked bodies and pieces.
        // All the others go to extraRigidBodies, which may hold nulls for objects without a
        // Rigidbody2D; AllRigidbodiesStill skips those.
        levelRigidBodies = levelObjects.Where(x => x.gameObject.GetComponentInChildren<BalancingObject>())
            .Select(x => x.gameObject.GetComponentInChildren<Rigidbody2D>()).ToList();

        extraRigidBodies = levelObjects.Where(x => !x.gameObject.GetComponentInChildren<BalancingObject>())
            .Select(x => x.gameObject.GetComponentInChildren<Rigidbody2D>()).ToList();

        levelBalancingObjects = levelObjects.Where(x => x.gameObject.GetComponentInChildren<BalancingObject>())
            .Select(x => x.gameObject.GetComponentInChildren<BalancingObject>()).ToList();

        levelBalancingObjects.Where(x => x.isDuck).ForEach(x =>
        {
            //Delete the duck's water
            x.transform.parent.GetComponentsInChildren<Renderer>().ForEach(b =>
                b.materials.ForEach(a => a.SetFloat(waterLine, -9999)));
        });

        //Count Move Limit
        var totalBlockNumber = levelBalancingObjects.Count + currentLevel.shelfObjects.Count;
        // A moveLimit of 0 means one move per piece. For example, 6 balancing objects plus 2 shelf
        // objects give 8 moves.
        movesLeftCount = currentLevel.moveLimit != 0 ? currentLevel.moveLimit : totalBlockNumber;

        //Set Item Reset Curve
        levelBalancingObjects.ForEach(x => x.animationCurve = itemResetCurve);

        // Cleared before currentStage.Start, because BalancingStage3.Start sets it back to true
        // for its tiers.
        instance.ducksLeftIllegal = false;
        finishedGame = false;
        countDownRadialMask.SetActive(false);
        moveCountDownText.text = $"{movesLeftCount.ToString()} left";
        levelNameText.text = currentLevel.GetUniqueId().ToString("000");
        destroyedGoldenBlock = false;
        duckCount = levelBalancingObjects.Count(x => x.isDuck);

        currentStage.Start();
    }

    /// <summary>
    /// Takes the lowest level number in this tier that is not yet completed. If every level is
    /// done, it clears the tier's records and starts again from the first.
    /// </summary>
    private int GetLevelLoadNumber()
    {

        var potentialLevelNumbers = GetPotentialLevelNumber();

        if (potentialLevelNumbers.Count == 0)
        {
            potentialLevelNumbers = GetPotentialLevelNumber(true);
        }

        var levelNumber = potentialLevelNumbers[0];
        
        // With the flag true, the first call records the chosen number in the static
        // failedLevelNumber. Later calls return that number until PassedLevel sets it back to -1.
        bool incrementLevelLoadIfOnSecondLoad = true;
        if (incrementLevelLoadIfOnSecondLoad)
        {
            if (failedLevelNumber == -1)
            {
                failedLevelNumber = levelNumber;
            }
            else
            {
                return failedLevelNumber;
            }
        }
        
        return levelNumber;
    }

    /// <summary>
    /// Level ids are tier*100 + number, so for gameLevel 1 with levelCount 5 the range is 201–205,
    /// and the numbers returned are 1–5 minus those already completed.
    /// </summary>
    private List<int> GetPotentialLevelNumber(bool reset = false)
    {
        
        HashSet<int> completedLevelNumbers = SaveData.profile.balancingLevelsCompleted.ToHashSet();
        List<int> potentialLevelNumbers = new List<int>();

        int start = (gameLevel + 1) * 100 + 1;
        int end = start + levelCount;
        for (int i = start; i < end; i++)
        {
            if (reset)
            {
                // In reset mode, every id in this tier's range is removed from the completed set
                // and all of them are offered again.
                completedLevelNumbers.Remove(i);
                potentialLevelNumbers.Add(i % 100);
            }
            else if (!completedLevelNumbers.Contains(i))
            {
                potentialLevelNumbers.Add(i % 100);
            }
        }

        // Writes back in both modes. Because the list went through a HashSet, any duplicate ids in
        // the saved list are collapsed.
        SaveData.profile.balancingLevelsCompleted = completedLevelNumbers.ToList();
        return potentialLevelNumbers;
    }

    /// <summary>
    /// A valid move with reduceCount false changes nothing. A valid counted move uses one move and
    /// clamps the count at 0. An invalid move counts as illegal.
    /// </summary>
    private void MoveMade(bool validMove, bool reduceCount)
    {
        if (validMove && !reduceCount)
        {
            return;
        }
        
        if (validMove)
        {
            movesLeftCount--;
            movesLeftCount = movesLeftCount.Max(0);
            moveCountDownText.text = movesLeftCount.ToString() + " left";
            if (movesLeftCount <= 0)
            {
                moveCountDownText.gameObject.Deactivate();
            }
        }
        else
        {
            illegalMovesCount++;
        }

        // Ends the level when no moves are left. Below tier 3, a single illegal move also ends it;
        // FinishedGame then judges it a loss.
        if (movesLeftCount <= 0 || (illegalMovesCount != 0 && gameLevel < 3))
        {
            print("Should finish");
            FinishedGame(false);
        }
    }

    /// <summary>
    /// Called by BalancingStage3 each time a duck is destroyed, and acts only once the last duck is
    /// gone.
    /// </summary>
    private void DuckKilled()
    {
        duckCount--;

        if (duckCount <= 0)
        {
            // If the settle wait is already running, duckKilled makes the next AllRigidbodiesStill
            // check succeed, so the wait ends early.
            if (finishedGame)
            {
                duckKilled = true;
                return;
            }

            if (gameLevel > 2)
            {
                finishedGame = true;
                PassedLevel();
                return;
            }
            FinishedGame(true);
        }
    }

    /// <summary>
    /// The finishedGame guard makes this run once per level, even though MoveMade, DuckKilled and
    /// BalancingStage3 can all call it.
    /// </summary>
    private void FinishedGame(bool endImmediately = false)
    {
        if (finishedGame)
        {
            return;
        }
        finishedGame = true;
        print("Finished game : " + endImmediately);
        if (gameLevel > 2)
        {
            // Captured so the delayed callback can tell whether another level was loaded before it
            // fired.
            int levelId = currentLevel.GetUniqueId();

            rigidBodyTime = 0f;
            // Waits 0.5s, then until the bodies settle or 10s pass, then 0.75s more. The level is
            // passed only if no duck is left.
            gameOverWait = Co.Wait(0.5f).WaitUntil(AllRigidbodiesStill).Wait
            (0.75f).Then(() =>
            {
                if (currentLevel.GetUniqueId() != levelId)
                {
                    return; //  We have changed levels since calling this.
                }
                
                print("FINISHED: passed? " + (duckCount <= 0));
                if (duckCount <= 0)
                {
                    PassedLevel();
                }
                else
                {
                    GameOver(false);
                }
            });
        }
        else
        {
            print("DUCK COUNT: " + duckCount);
            print("EI:" + endImmediately);
            rigidBodyTime = 0f;
            gameOverWait = Co.Wait(0.5f).WaitUntil(AllRigidbodiesStill).Wait
            (0.75f).Then(() =>
            {
                print(3);
                if (illegalMovesCount > 0)
                {
                    print("ILLEGAL");
                    GameOver(false);
                }
                else
                {
                    if (endImmediately)
                    {
                        print("SHOULD PASS");
                        PassedLevel();
                    }
                    else
                    {
                        print("Something else");
                        countDownRadialMask.SetActive(true);
                        // Over countDown seconds, the dolly makes one full turn around the y axis
                        // while the radial mask fills.
                        Co.Animate(countDown, f => { cameraDolly.eulerAngles = Vector3.up * f.Lerp(0f, 360f); },
                            Co.Ease.InOut);
                        Co.Animate(countDown, f => countDownRadialMask.UpdateFill(f), Co.Ease.Linear).Then(() =>
                        {
                            // && binds tighter than ||, so the level fails on any illegal move, or
                            // when ducks remain and ducksLeftIllegal is set.
                            if (illegalMovesCount > 0 || duckCount > 0 && ducksLeftIllegal)
                            {
                                GameOver(false);
                            }
                            else
                            {
                                PassedLevel();
                            }
                        });
                    }
                }
            });
        }
    }
    
    /// <summary>
    /// Polled by the WaitUntil in FinishedGame. The duckKilled flag is used up on the first check
    /// that sees it.
    /// </summary>
    public bool AllRigidbodiesStill()
    {
        if (duckKilled)
        {
            duckKilled = false;
            return true;
        }
        bool isStill = true;
        foreach (Rigidbody2D rb in levelRigidBodies)
        {
            // Destroyed bodies compare as null in Unity and are skipped.
            if (rb)
            {
                // Below tier 3, only linear speed is checked. From tier 3 on, angular speed must
                // also stay under 0.5, and the extra bodies are checked as well.
                bool angularCheck = (TrainingGame.GetInstance<BalancingBeginner>().gameLevel < 3) || (rb.angularVelocity.Abs() < 0.5f);
                isStill &= (rb.velocity.magnitude <= minimumSpeed) & angularCheck;
            }
        }
        
        if (TrainingGame.GetInstance<BalancingBeginner>().gameLevel >= 3)
        {
            foreach (Rigidbody2D rb in extraRigidBodies)
            {
                if (rb)
                {
                    isStill &= (rb.velocity.magnitude <= minimumSpeed) && (rb.angularVelocity.Abs() < 0.5f);
                }
            }
        }

        rigidBodyTime += Time.deltaTime;
        // After 10 seconds of checks the bodies count as still anyway, so a piece that keeps
        // rolling cannot stall the result.
        if (rigidBodyTime > 10f)
        {
            return true;
        }
        return isStill;
    }

    private void PassedLevel()
    {
        failedLevelNumber = -1;   //  Reset -1 so that we do not load on an old level.
        
        // The XP gap between the current balancing skill level and the one below it, which is the
        // size of one skill level.
        float xpAddition = duck.stats.GetXp(duck.stats.GetLevel(Duck.Skill.Balancing)) -
                           duck.stats.GetXp((duck.stats.GetLevel(Duck.Skill.Balancing) - 1));
        
        // Tier 0 grants the full gap. Higher tiers grant a third of it.
        float proportion = 0.333f; 
        if (gameLevel == 0)
        {
            proportion = 1f;
        }
        
        
        float xp = xpAddition * proportion;
        // stagesCompletedTotal is placed between 1 and 8 and mapped onto a factor from 0.8 to 1.2.
        // For example, 1 gives 0.8 and 8 gives 1.2.
        float mult = ExtensionMethods.InverseLerp(stagesCompletedTotal, 1f, 8f).Lerp(0.8f, 1.2f);
        var effectOrigin = Vector3.zero;
        AddXp(xp * mult, effectOrigin, false, 1f, 0.5f);
        
        // Storing the full unique id is what lets GetPotentialLevelNumber skip this level on later
        // loads.
        SaveData.profile.balancingLevelsCompleted.Add(currentLevel.GetUniqueId());
        SaveData.profile.balancingBestScore++;

        UpdateStage(true);
    }

    public bool MouseDown(BalancingObject clickedObject)
    {
        return currentStage.OnMouseDown(clickedObject);
    }

    public bool MouseDragged(BalancingObject objectDragged)
    {
        return currentStage.OnMouseDrag(objectDragged);
    }

    public bool MouseUp(BalancingObject unClickedObject)
    {
        return currentStage.OnMouseUp(unClickedObject);
    }

    /// <summary>
    /// Called when a piece is destroyed. mouseClick tells the stage whether a click caused it.
    /// </summary>
    public void ObjectDestroyed(BalancingObject destroyedObject, bool mouseClick)
    {
        currentStage.Destroyed(destroyedObject, mouseClick);
    }

    [Serializable]
    public class PiecePrefab
    {
        public LevelPiece levelPiece;
        public GameObject prefab;
        public Sprite sprite;
    }
    
    /// <summary>
    /// Tier 0 rules: pieces from the shelf are dragged into place and then dropped.
    /// </summary>
    [Serializable]
    public class BalancingStage1 : IBalancingStage
    {
        private Vector3 clickOffset;

        public void Update()
        {
        }
        
        public void Start()
        {
            instance.balancingShelf.shelfObjects = instance.currentLevel.shelfObjects;
            instance.balancingShelf.Show();
            // Level pieces start kinematic, with trigger colliders, so they hang in place and do
            // not collide until OnMouseUp drops them.
            instance.levelRigidBodies.ForEach(x=> x.bodyType = RigidbodyType2D.Kinematic);
            instance.levelRigidBodies.ForEach(x=> x.GetComponentsInChildren<Collider2D>().ForEach(y=> y.isTrigger = true));
        }

        public bool OnMouseDown(BalancingObject clickedObject)
        {
            // Rejected while time is near frozen or play is off.
            if (Time.timeScale <= 0.01f || !instance.playing)
            { return false; }
            Debug.Log($"Clicked {clickedObject}");
            // A dynamic body has already been dropped and can no longer be picked up.
            if (clickedObject.GetComponentInChildren<Rigidbody2D>().bodyType == RigidbodyType2D.Dynamic)
            {
                return false;
            }
            
            clickedObject.smoothSpeed = 1f;
            
            // smoothSpeed is the SmoothDamp smooth time used in OnMouseDrag. Easing it from 1 to
            // 0.001 over 0.5s makes the piece glide at first, then follow the cursor closely.
            Co.Animate(0.5f, f=> { clickedObject.smoothSpeed = f.Lerp(1f, 0.001f); }, Co.Ease.Linear);
            
            instance.balancingShelf.Hide();
            return true;
        }

        public bool OnMouseDrag(BalancingObject objectDragged)
        {
            if (Time.timeScale <= 0.01f || !instance.playing)
            { return false; }
            if (objectDragged.GetComponent<Rigidbody2D>().bodyType == RigidbodyType2D.Dynamic)
            {
                return false;
            }
            
            //Gamepad control.
            if (GameInputManager.usingGamepad)
            {
                Vector2 axisValue = GameInputManager.GetNormalizedAxisMain();
                Vector3 goal = new Vector3(axisValue.x, axisValue.y, 0f);
                // The gamepad axis moves the piece at up to 5 units per second.
                objectDragged.transform.position += goal * (Time.deltaTime * 5f);
            }
            else
            {
                Ray mouseRay = CameraFinder.main.ScreenPointToRay(Input.mousePosition);
                Physics.Raycast(mouseRay, out var hit);

                var rayPoint = hit.point;
                // Keeps the piece on the z of zPlane, whatever depth the 3D ray hit.
                Vector3 direction = new Vector3(rayPoint.x, rayPoint.y, instance.zPlane.transform.position.z);

                objectDragged.transform.position = Vector3.SmoothDamp(objectDragged.transform.position, direction, ref objectDragged.movementSpeed, objectDragged.smoothSpeed);
            }
            
            return true;
        }

        public bool OnMouseUp(BalancingObject unClickedObject)
        {
            // Ignores a release within 0.1s of the piece spawning.
            if (Time.time < (unClickedObject.timeSpawned + 0.1f))
            {
                //  Item was spawned, ignore this.
                return false;
            }
            var valid = unClickedObject.isValid;
            if (Time.timeScale <= 0.01f || !instance.playing)
            { valid = false; }
            
            if (unClickedObject.GetComponent<Rigidbody2D>().bodyType == RigidbodyType2D.Dynamic)
            {
                valid = false;
            }
            print(1);
            if (!valid)
            {
                return false;
            }
            
            // Collider triggers are turned off again before Fall, so the piece collides once it
            // drops.
            unClickedObject.GetComponentsInChildren<Collider2D>().ForEach(x=> x.isTrigger = false);
            unClickedObject.Fall();
            instance.MoveMade(true, true);
            instance.balancingShelf.Show();
            return true;
        }

        public void Destroyed(BalancingObject destroyedObject, bool mouseClick)
        {
            // In this stage, any destruction of a piece counts as an illegal move, and so ends the
            // level.
            instance.MoveMade(false, true);
        }
    }

    /// <summary>
    /// Tiers 1–2: clicking a non-duck piece destroys it, and each click starts a cooldown.
    /// </summary>
    [Serializable]
    public class BalancingStage2 : IBalancingStage
    {
        public float clickSpeed;
        public Vector3 clickSliderOffset;
        
        
        private float clickTimer;
        private bool canClick;

        public void Update()
        {
            // After a click, clickTimer counts up to clickSpeed seconds before another click is
            // allowed.
            if (!canClick)
            {
                clickTimer += Time.deltaTime;
                if (clickTimer >= clickSpeed)
                {
                    clickTimer = 0f;
                    canClick = true;
                }
            }
        }

        public virtual void Start()
        {
            canClick = true;
        }

        public virtual bool OnMouseDown(BalancingObject clickedObject)
        {
            if (Time.timeScale <= 0.01f)
            {return false;}
            
            //Stops other Ducks/Golden from being clicked along with this one.
            if ((clickedObject.isDuck ||!canClick) || (instance.finishedGame || !instance.playing))
            {
                return false;
            }

            // Destruction comes back through ObjectDestroyed into Destroyed, which does the move
            // accounting.
            clickedObject.DestroyObject(true, true);
            canClick = false;
            return true;
        }

        public bool OnMouseDrag(BalancingObject objectDragged)
        {
            return false;
        }

        public bool OnMouseUp(BalancingObject unClickedObject)
        {
            return false;
        }

        public virtual void Destroyed(BalancingObject destroyedObject, bool mouseClicked)
        {
            if (destroyedObject.isGolden)
            {
                instance.destroyedGoldenBlock = true;
            }
            // Destroying a duck is an illegal move. Any other piece uses one move.
            instance.MoveMade(!destroyedObject.isDuck, true);
        }
    }

    /// <summary>
    /// Tiers 3–4: pieces are clicked away so the ducks fall.
    /// </summary>
    [Serializable]
    public class BalancingStage3 : BalancingStage2
    {
        private int clickableObjectsCount;
        
        public override void Start()
        {
            base.Start();
            // Only non-duck pieces count toward the pieces left to click.
            clickableObjectsCount = instance.levelBalancingObjects.Count - instance.duckCount;
            instance.ducksLeftIllegal = true;
        }

        public override bool OnMouseDown(BalancingObject clickedObject)
        {
            if (!base.OnMouseDown(clickedObject))
            {
                return false;
            }
            // MoveMade with reduceCount false returns without changing any counts. The move is
            // counted in Destroyed instead.
            instance.MoveMade(true, false);
            return false;
        }

        public override void Destroyed(BalancingObject destroyedObject, bool mouseClicked)
        {
            // Below tier 3, every destruction is treated as clicked. From tier 3 on, pieces
            // knocked off by physics use no move and do not count down the clickable pieces.
            bool clickedAction = mouseClicked || TrainingGame.GetInstance<BalancingBeginner>().gameLevel < 3;
            if (destroyedObject.isDuck)
            {
                print("Duck killed. Duck count was: " + instance.duckCount);
                instance.DuckKilled();
                print("Duck count is now: " + instance.duckCount);
            }
            else
            {
                if (destroyedObject.isGolden)
                {
                    instance.destroyedGoldenBlock = true;
                }

                if (clickedAction)
                {
                    clickableObjectsCount--;
                }

                // Clearing the last clickable piece starts the settle wait. DuckKilled can also
                // pass the level first, once no ducks are left.
                if (clickableObjectsCount <= 0)
                {
                    instance.FinishedGame();
                }
            }
            // Also called for ducks. For a duck that was not clicked, it still ends the level when
            // no moves are left.
            instance.MoveMade(true, clickedAction);
        }
    }

    public enum LevelPiece
    {
        Bridge,
        Circle,
        CircusStand,
        Corner,
        Cube,
        Cube2,
        HoleCube,
        L,
        Lollipop,
        Parallelogram,
        PlusBlock,
        PlusBlockGold,
        Spring,
        SquareBlock,
        Star,
        StarGold,
        Table,
        TableGold,
        TallL,
        TallPillar,
        TallPillarGold,
        Car,

        //Rips and Rocs
        FloorBlockEnd,
        FloorBlockMid,
        FloorBlockSlip,
        PointyRock,
        KatTheCat,
        RandomTrainer,
        TestDummy,
        Hotdog,
        CircleRock,
        LollipopLeft,
        LollipopRight,
        LollipopStop,
        TallPillarRock,
    }

    private interface IBalancingStage
    {
        void Update();
        void Start();
        bool OnMouseDown(BalancingObject clickedObject);
        bool OnMouseDrag(BalancingObject objectDragged);
        bool OnMouseUp(BalancingObject unClickedObject);
        void Destroyed(BalancingObject destroyedObject, bool mouseClick);
    }


    #region Old Input

    /// <summary>
    /// Moves the on-screen cursor at 375 units per second, clamped to the screen. All hover states
    /// are cleared, then the piece under a 2D ray of length 50 is highlighted; releasing Select
    /// clicks it.
    /// </summary>
    private void HandleGamepadControl()
    {
        var current = GamepadCursor.instance.anchoredPosition + GameInputManager.GetNormalizedAxisMain() * (375f * Time.deltaTime);
        current = GamepadCursor.instance.ClampToScreen(current);
        GamepadCursor.instance.gamepadCursor.anchoredPosition = current;
        levelBalancingObjects.ForEach(x => { if (x) { x.CursorExit(); } });

        var ray = CameraFinder.main.ScreenPointToRay(GamepadCursor.instance.transform.position);
        var hit = Physics2D.GetRayIntersection(ray, 50f);
        Debug.DrawRay(ray.origin, ray.direction * 50f, Color.red);
        if (hit.rigidbody && hit.rigidbody.gameObject.TryGetComponent<BalancingObject>(out var ballancingObject))
        {
            
            ballancingObject.CursorEnter();
            if (GameInputManager.GetKeyUp(GameInputManager.Control.Select))
            {
                ballancingObject.ObjectClicked();
            }
        }
    }

    protected override void OpenPauseMenu() {
        // While the countdown mask is showing, the base pause menu opens. Otherwise the player is
        // offered an exit prompt with a retry button.
        if (countDownRadialMask.gameObject.activeInHierarchy) {
            base.OpenPauseMenu();
            return;
        }
        PauseMenu.OpenWithRetryButton("Would you like to exit the training game?", "The Flock");
    }
    
    #endregion

    /// <summary>
    /// The dead flag makes this run once. Time is frozen at once, so the dip and the chain that
    /// ends in GameOver run on unscaled time.
    /// </summary>
    public void TrainerHitFloor(Vector3 hitPosition)
    {
        if (dead)
        {
            return;
        }

        dead = true;

        Time.timeScale = 0f;
        var startCamPos = transform.position;
        
        RumbleManager.Regular();
        SFX.PlayClip(recordScratch, false);
        Co.Animate(0.1f, f => { Music.Dip(f.Lerp(1f, 0f)); }, Co.Ease.Linear).Unscaled();
        
        redCircle.transform.SetRotation(Random.value * 360f);
        
        Co.Animate(0.3f, f =>
        {
            // Moves this object from its position to 5 units behind the hit point along z, over
            // 0.3s.
            transform.position = f.Lerp(startCamPos, hitPosition + new Vector3(0f, 0f, -5f));
        }, Co.Ease.InOut).Then(() =>
        {
            // The red circle is placed at the hit point in canvas space, then its fill grows over
            // 0.4s.
            redCircle.transform.localPosition = redCircle.GetComponentInParent<Canvas>().WorldToCanvasPosition(hitPosition);
        }).Animate(0.4f, f =>
        {
            redCircle.fillAmount = f;
        }, Co.Ease.InOut).Then(() =>
        {
            // Time scale and music are restored, then GameOver follows 0.2s later.
            Time.timeScale = 1f;
            Co.Animate(0.1f, f => { Music.Dip(f.Lerp(0f, 1f)); }, Co.Ease.Linear);
        })
            .Wait(0.2f).Then(()=>GameOver(false)).Unscaled();
    }
}
