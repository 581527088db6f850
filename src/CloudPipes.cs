/*
 * Runs a pipe-rotation puzzle: each pixel of a level texture becomes a pipe segment whose shape is
 * looked up by colour, placed on a grid centred on the origin and given a random quarter-turn.
 * Every frame, Update moves a keyboard cursor and forwards Select to PipeSegment.Click. It then
 * clears every segment's isFilled flag, flood-fills from the pump through openings that match on
 * both sides, and lets each segment animate and show its fill. Segments reach the controller
 * through the static instance set in Awake. When every segment is filled, the next texture is
 * built; after the third level the reward is granted and the scene changes.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Mivoza;

public class CloudPipes : MonoBehaviour
{
    public class PipeSegment
    {
        public GameObject gameObject;
        public PipeShape pipeShape;
        public float rotation;
        public Vector2Int gridPosition;
        public bool isFilled;
        /// <summary>
        /// Angular velocity carried between SmoothDampAngle calls; it has to persist across frames
        /// for the damping to stay smooth.
        /// </summary>
        private float velocity;
        public Vector2Int[] GetConnections()
        {
            var connections = instance.GetPipeSegmentInfo(pipeShape).connections;
            
            // Rotates each base opening counter-clockwise by rotation and rounds away float error;
            // for rotation 90, (1, 0) becomes (0, 1) and (0, 1) becomes (-1, 0).
            var angleRad = -rotation * Mathf.Deg2Rad;
            return connections.Select(c => new Vector2Int(
                Mathf.RoundToInt(Mathf.Cos(angleRad) * c.x + Mathf.Sin(angleRad) * c.y),
                Mathf.RoundToInt(-Mathf.Sin(angleRad) * c.x + Mathf.Cos(angleRad) * c.y))).ToArray();
        }
        public void Update()
        {
            // Eases the visible angle toward rotation over about 0.1 s of unscaled time; the
            // angle-aware damping takes the short way when rotation wraps from 270 to 0.
            gameObject.transform.SetRotation(Mathf.SmoothDampAngle(gameObject.transform.eulerAngles.z, rotation, ref velocity, 0.1f, 9999, Time.unscaledDeltaTime));
            
            // The enum value is used as the prefab child index; that child's first child is shown
            // while the segment is filled.
            gameObject.transform.GetChild((int)pipeShape).GetChild(0).gameObject.SetActive(isFilled);

            // The cursor highlight is handled only in keyboard mode, leaving hover highlighting to
            // the mouse handlers.
            if (!instance.mouseMode)
            {
                if (instance.selectedPipeLocation == gridPosition)
                    gameObject.GetComponentInChildren<DrawHighlight>().WhiteHighlight();
                else
                    gameObject.GetComponentInChildren<DrawHighlight>().RemoveWhiteHighlight();
            }
        }
        public void Click()
        {
            if (PopupManager.popupShowing)
                return;
            
            // Steps a quarter turn, cycling 0, 90, 180, 270 and back to 0; only the target changes
            // here, and Update animates toward it.
            rotation = (rotation + 90) % 360;

            var audioSource = SFX.PlayClip(instance.rotateSound, gameObject.transform.position);
            audioSource.pitch = Random.Range(0.9f, 1.1f);
            audioSource.volume = Random.Range(0.4f, 0.6f);
        }
    }
    /// <summary>
    /// Order matters: GenerateLevel and PipeSegment.Update index the prefab's children by these
    /// values.
    /// </summary>
    public enum PipeShape { Straight, Corner, TShape, End, Pump }

    /// <summary>
    /// Inspector data per shape: connections are the unrotated grid offsets of the openings, and
    /// colour is matched against level pixels.
    /// </summary>
    [System.Serializable]
    public class PipeSegmentInfo
    {
        public PipeShape pipeShape;
        public Sprite filled;
        public Sprite empty;
        public Vector2Int[] connections;
        public Color colour;
    }


    public PipeSegmentInfo[] pipeSegmentInfos;
    public GameObject pipePrefab;
    public Texture2D level3;
    public Texture2D level4;
    public Texture2D level5;
    public Texture2D level7;
    /// <summary>
    /// Indexed by levelId, so it needs an entry for each level.
    /// </summary>
    public GameObject[] backgrounds;
    static CloudPipes instance;
    public AudioClip rotateSound;
    public AudioClip completeSound;
    private List<PipeSegment> pipeSegments = new List<PipeSegment>();
    
    /// <summary>
    /// True after the mouse hovers a pipe, false once a direction is held; it chooses the highlight
    /// style and gates the Select key.
    /// </summary>
    private bool mouseMode = false;
    private int levelId = 0;
    private bool beaten = false;
    private Vector2Int selectedPipeLocation;
    /// <summary>
    /// Time of the last cursor step, for the 0.1 s repeat delay; reset to zero while no direction
    /// is held.
    /// </summary>
    private float timeChangedSelection;
    /// <summary>
    /// Keeps the completion sequence from starting again during the one-second wait and the
    /// rebuild.
    /// </summary>
    private bool justBeaten;

    private void GenerateLevel(Texture2D texture2D)
    {
        foreach (var background in backgrounds)
            background.Deactivate();
        backgrounds[levelId].Activate();
        
        for(var y = 0; y < texture2D.height; y++)
        {
            for (var x = 0; x < texture2D.width; x++)
            {
                // Every pixel must match a PipeSegmentInfo colour, or ColourToShape throws from
                // First.
                var colour = texture2D.GetPixel(x, y);

                PipeSegment pipeSegment = new PipeSegment
                {
                    gameObject = Instantiate(pipePrefab),
                    pipeShape = ColourToShape(colour),
                    rotation = new[]{0, 90, 180, 270}.Random(),
                    gridPosition = new Vector2Int(x, y)
                };
                // Centres the grid: for a width of 5, centerX is 2, so columns 0 to 4 sit at x -2
                // to 2.
                var centerX = texture2D.width / 2f - 0.5f;
                var centerY = texture2D.height / 2f - 0.5f;
                pipeSegment.gameObject.transform.position = (Vector2)pipeSegment.gridPosition + new Vector2(-centerX, -centerY);

                var activePipe = pipeSegment.gameObject.transform.GetChild((int)pipeSegment.pipeShape).gameObject;
                activePipe.Activate();

                var clickCollider = pipeSegment.gameObject.GetComponentInChildren<Collider>();

                clickCollider.OnMouseUpAsAButton(pipeSegment.Click);
                // Hovering highlights the pipe and switches to mouse mode, which stops cursor
                // highlighting in PipeSegment.Update.
                clickCollider.OnMouseEnter(()=>
                {
                    activePipe.GetComponentInChildren<DrawHighlight>().WhiteHighlight();
                    mouseMode = true;
                });
                clickCollider.OnMouseExit(activePipe.GetComponentInChildren<DrawHighlight>().RemoveWhiteHighlight);

                pipeSegments.Add(pipeSegment);
            }
        }

        // The cursor starts on the pump; with no pump pixel, Find returns null and this line
        // throws.
        selectedPipeLocation = pipeSegments.Find(p => p.pipeShape == PipeShape.Pump).gridPosition;
    }
    
    private PipeSegmentInfo GetPipeSegmentInfo(PipeShape pipeShape)
    {
        return pipeSegmentInfos.First(p => p.pipeShape == pipeShape);
    }
    private PipeShape ColourToShape(Color colour)
    {
        return pipeSegmentInfos.First(p => IsSameColour(p.colour, colour)).pipeShape;
    }
    private bool IsSameColour(Color colourA, Color colourB)
    {
        // Only red, green and blue are compared, each after RoundToInt, so alpha is ignored.
        if (colourA.r.RoundToInt() != colourB.r.RoundToInt()) 
            return false;
        if (colourA.g.RoundToInt() != colourB.g.RoundToInt()) 
            return false;
        if (colourA.b.RoundToInt() != colourB.b.RoundToInt()) 
            return false;

        return true;
    }

    private void Awake()
    {
        instance = this;
    }
    
    // Start is called before the first frame update
    void Start()
    {
        PopupManager.AddToQueue(new MiniGameIntro
        {
            showCountDown = true,
            title = "CLOUD PIPES",
            controls = "Click on a pipe segment to rotate it",
            instructions = "Fix the plumbing!",
        });
        
        GenerateLevel(level3);
    }

    // Update is called once per frame
    void Update()
    {
        // After the last level is won, input and fill updates stop while the reward popup and
        // scene change play out.
        if (beaten)
            return;
        
        if (GameInputManager.GetKeyDown(GameInputManager.Control.Menu) || GameInputManager.GetKeyDown(GameInputManager.Control.Cancel) || GameInputManager.GetKeyDown(GameInputManager.Control.Pause) || GameInputManager.GetKeyDown(GameInputManager.Control.Quit))
        {
            PauseMenu.OpenWithExitAction("Would you like to exit the mini game?", "Cloud Kingdom", () =>
            {
                SaveData.LoseTournamentTicket("Laura");
            });
        }
        
        var input = GameInputManager.vector;
        // A direction past 0.1 switches to keyboard mode; releasing it clears the repeat timer so
        // the next press moves at once.
        if (input.magnitude > 0.1f)
        {
            
            mouseMode = false;
        }
        else
        {
            timeChangedSelection = 0;
        }
        
        var inputDirection = new Vector2Int(GameInputManager.HorizontalMain().RoundToInt(), GameInputManager.VerticalMain().RoundToInt());
        // The cursor moves only onto an existing cell and, while a direction is held, at most once
        // every 0.1 s.
        if (Time.time >  timeChangedSelection + 0.1f && pipeSegments.Any(p => p.gridPosition == selectedPipeLocation + inputDirection))
        {
            selectedPipeLocation += inputDirection;
            timeChangedSelection = Time.time;
        }
        
        if (GameInputManager.GetKeyDown(GameInputManager.Control.Select) && !mouseMode)
        {
            pipeSegments.Find(p => p.gridPosition == selectedPipeLocation).Click();
        }

        // Fill is recomputed from scratch each frame, so turning a pipe off a path empties the
        // cells beyond it at once.
        foreach (var pipeSegment in pipeSegments)
            pipeSegment.isFilled = false;

        var pump = pipeSegments.Find(p => p.pipeShape == PipeShape.Pump);
        ProcessSegment(pump);

        foreach (var pipeSegment in pipeSegments)
            pipeSegment.Update();

        // Every segment must be filled, not just a path, so each pipe has to join the pump's
        // network.
        if (pipeSegments.All(p => p.isFilled) && !justBeaten)
        {
            justBeaten = true;
            Co.Wait(0.2f).Then(() =>
            {
                SFX.PlayClip(completeSound);
            });
            Co.Wait(1).Then(() =>
            {
                // levelId 2 is the third and last level.
                if (levelId == 2)
                {
                    beaten = true;
                    Inventory.AddItem(new SpecialItem(12));
                    SaveData.GetOverworldArea(WorldMap.Area.CloudRepublic).beatenMiniGame = true;
                    PopupManager.AddToQueue(new NewThing().InitItem(SpecialItem.TournamentTicketForArea(WorldMap.Area.CloudRepublic)));
                    // Waits for the reward popup to appear and then close before leaving the
                    // scene.
                    Co.WaitUntil(() => PopupManager.popupShowing).WaitUntil(() => !PopupManager.popupShowing).Then(() =>
                    {
                        Transition.ToScene("Cloud Kingdom");
                    });
                }
                else
                {
                    Transition.targetScene = Game.sceneName;
                    Transition.ToAction(() =>
                    {
                        foreach (var pipeSegment in pipeSegments)
                            Destroy(pipeSegment.gameObject);
                        pipeSegments.Clear();
                        levelId += 1;
                        Texture2D[] textures = new[] {level4, level5};
                        // levelId has already been increased, so 1 picks level4 and 2 picks
                        // level5.
                        GenerateLevel(textures[levelId - 1]);
                        
                        // Stays true until the new grid exists, so the finished grid can't trigger
                        // the win sequence again.
                        justBeaten = false;
                    });
                }
            });
        }

        // Moves this object's z with the level: -6, -7 and -8 for levelId 0, 1 and 2.
        transform.SetPosZ(-6 -levelId);
    }

    /// <summary>
    /// Depth-first flood fill; isFilled doubles as the visited mark, which stops recursion around
    /// pipe loops. Recursion depth can reach the segment count.
    /// </summary>
    private void ProcessSegment(PipeSegment segment)
    {
        if (segment.isFilled)
            return;
        
        segment.isFilled = true;
        var connectedSegments = GetConnectedSegments(segment);
        foreach (var pipeSegment in connectedSegments)
        {
            ProcessSegment(pipeSegment);
        }
    }
    
    private List<PipeSegment> GetConnectedSegments(PipeSegment pipeSegment)
    {
        var connections = pipeSegment.GetConnections();

        var connectedSegments = new List<PipeSegment>();

        foreach (var connection in connections)
        {
            // Openings that point off the grid are skipped.
            if (pipeSegments.All(p => p.gridPosition != pipeSegment.gridPosition + connection))
                continue;
            
            var connectedPipeSegment =
                pipeSegments.Find(p => p.gridPosition == pipeSegment.gridPosition + connection);
            // A link counts only if the neighbour opens back: a pipe at (2, 3) with opening (1, 0)
            // joins (3, 3) only if that one has (-1, 0).
            if (connectedPipeSegment.GetConnections().Any(c => c == -connection))
                connectedSegments.Add(connectedPipeSegment);
        }
        
        return connectedSegments;
    }
}
