/*
 * Streams a level built from segment prefabs and places background and hill scenery along it as
 * the camera moves right. Start sets up a drop table whose smashable-door and alpine weights are
 * zero below game levels 2 and 4, seeds the chain with the initial segment and calls LoadSegment
 * twice. Each LoadSegment call rolls a type, picks a prefab index not yet used in that type's
 * cycle, attaches the new instance to the last segment's end connection point and drops the oldest
 * segment when more than five are held. Update reads the same segment list to set the height of
 * each new scenery piece, and GetCurrentSegment finds the segment under the duck.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using Mivoza;

public class FlyingProSegmentLoader:MonoBehaviour
{
    public bool debug = false;
    public SegmentType debugSegmentType = SegmentType.Regular;
    public int debugSegmentIndex = 0;
    public GameObject initialSegment;
    public List<GameObject> regularSegments;
    public List<GameObject> smashableDoorSegments;
    public List<GameObject> alpineSegments;
    public List<GameObject> backgrounds;
    public List<GameObject> hills;
    public List<GameObject> initialBackgrounds;

    /// <summary>
    /// World x distance between successive backgrounds and hills; the nth piece is placed at n
    /// times its spacing.
    /// </summary>
    private float bgSpacing = 137;
    private float hillSpacing = 178;
    private DropTable<SegmentType> segmentDropTable;
    private List<FlyingProSegment> segments;
    /// <summary>
    /// Prefab indices already used in the current cycle, one list per type; each is cleared once
    /// every index is used, so a prefab repeats only after all others of its type have appeared.
    /// </summary>
    private List<int> regularSegmentsAlreadyShown;
    private List<int> smashableSegmentsAlreadyShown;
    private List<int> alpineSegmentsAlreadyShown;
    private List<GameObject> hillObjects = new List<GameObject>();
    private List<GameObject> backgroundObjects = new List<GameObject>();
    private int bgCount;
    private int hillCount;
    
    void Update()
    {
        // Background n spawns once the camera passes n * 137 - 180; with bgCount 2 that is x 94.
        // At most one spawns per frame, so a large camera jump is caught up over several frames.
        if ((CameraFinder.position.x > bgCount * bgSpacing - 180))
        {
            var newBG = Instantiate(backgrounds.Random());
            float x = bgSpacing * bgCount;
            
            // With both points at the same y the distance is just the x gap, so this takes the
            // height of the segment whose position is nearest in x.
            float y = segments
                .OrderBy(s => Vector2.Distance(s.transform.position, new Vector2(x, s.transform.position.y)))
                .First().transform.position.y;

            // Past the last segment's position, the height is extrapolated along the line from the
            // second-last to the last segment position; this needs at least two segments, which
            // Start provides.
            if (x > segments[segments.Count - 1].transform.position.x)
            {
                y = 
                    FindIntersectionPoint(segments[segments.Count - 1].transform.position,
                        segments[segments.Count - 1].transform.position - segments[segments.Count - 2].transform.position,
                        x).y;
            }
            
            // Backgrounds sit one unit above the derived height; hills below use it unchanged.
            newBG.transform.position = new Vector3(x, y + 1);
            bgCount += 1;
            backgroundObjects.Add(newBG);
            
            if (TrainingGame.instance.gameLevel >= 4)
            {
                FlyingProSegment.AlpineMode(newBG);
            }
        }

        // Hills spawn further ahead of the camera than backgrounds, 400 units instead of 180.
        if ((CameraFinder.position.x > hillCount * hillSpacing - 400))
        {
            var newHill = Instantiate(hills.Random());
            float x = hillSpacing * hillCount;
            
            float y = segments
                .OrderBy(s => Vector2.Distance(s.transform.position, new Vector2(x, s.transform.position.y)))
                .First().transform.position.y;

            if (x > segments[segments.Count - 1].transform.position.x)
            {
                y = 
                    FindIntersectionPoint(segments[segments.Count - 1].transform.position,
                        segments[segments.Count - 1].transform.position - segments[segments.Count - 2].transform.position,
                        x).y;
            }
            
            newHill.transform.position = new Vector3(x, y);
            hillCount += 1;
            hillObjects.Add(newHill);
            
            if (TrainingGame.instance.gameLevel >= 4)
            {
                FlyingProSegment.AlpineMode(newHill);
            }
        }
    }

    /// <summary>
    /// Returns the point at x on the line through initialPoint along direction. Example:
    /// initialPoint (10, 2), direction (5, 1), x 20 gives y = 2 + 10 / 5 * 1 = 4.
    /// </summary>
    public Vector2 FindIntersectionPoint(Vector2 initialPoint, Vector2 direction, float x)
    {
        float y = initialPoint.y + (x - initialPoint.x) / direction.x * direction.y;
        return new Vector2(x, y);
    }

    void Start()
    {
        // Weights are regular 10, smashable door 3 from level 2 and alpine 3 from level 4; below
        // those levels the type gets weight zero.
        segmentDropTable = new DropTable<SegmentType>(
            (SegmentType.Regular, 10), 
            (SegmentType.SmashableDoor, TrainingGame.instance.gameLevel < 2 ? 0 : 3), 
            (SegmentType.Alpine, TrainingGame.instance.gameLevel < 4 ? 0 : 3)
        );
        
        segments = new List<FlyingProSegment>() { initialSegment.GetComponent<FlyingProSegment>() };
        // Regular index 0 is marked as shown from the start, so the first regular cycle does not
        // pick it.
        regularSegmentsAlreadyShown = new List<int>() { 0 };
        smashableSegmentsAlreadyShown = new List<int>() ;
        alpineSegmentsAlreadyShown = new List<int>() ;
        
        // Two loads put two segments ahead of the initial one, which also gives Update the two
        // segments it needs for extrapolation.
        LoadSegment();
        LoadSegment();
        
        // Initial backgrounds are switched to alpine only when the level is exactly 4.
        if (TrainingGame.instance.gameLevel == 4)
        {
            foreach (var alpineBg in initialBackgrounds)
            {
                FlyingProSegment.AlpineMode(alpineBg);
            }
        }
    }

    public void LoadSegment()
    {
        // Clearing a full list guarantees the retry loop below has at least one unused index to
        // find.
        if (regularSegmentsAlreadyShown.Count >= regularSegments.Count)
        {
            regularSegmentsAlreadyShown.Clear();
        }

        if (smashableSegmentsAlreadyShown.Count >= smashableDoorSegments.Count)
        {
            smashableSegmentsAlreadyShown.Clear();
        }
        
        if (alpineSegmentsAlreadyShown.Count >= alpineSegments.Count)
        {
            alpineSegmentsAlreadyShown.Clear();
        }

        var segmentType = segmentDropTable.Roll();
        List<int> segmentList = segmentType switch
        {
            SegmentType.SmashableDoor => smashableSegmentsAlreadyShown,
            SegmentType.Alpine => alpineSegmentsAlreadyShown,
            _ => regularSegmentsAlreadyShown
        };
        // Despite its name, this is just the first random candidate index.
        var max = segmentType switch
        {
            SegmentType.SmashableDoor => Random.Range(0, smashableDoorSegments.Count),
            SegmentType.Alpine => Random.Range(0, alpineSegments.Count),
            _ => Random.Range(0, regularSegments.Count)
        };
        int randomIndex = max;
        // Re-rolls until the index is unused in this cycle; it ends because the clearing above
        // leaves at least one free index.
        while (segmentList.Contains(randomIndex))
        {
            randomIndex = segmentType switch
            {
                SegmentType.SmashableDoor => Random.Range(0, smashableDoorSegments.Count),
                SegmentType.Alpine => Random.Range(0, alpineSegments.Count),
                _ => Random.Range(0, regularSegments.Count)
            };
        }

        GameObject newSegmentPrefab = segmentType switch
        {
            SegmentType.SmashableDoor => smashableDoorSegments[randomIndex],
            SegmentType.Alpine => alpineSegments[randomIndex],
            _ => regularSegments[randomIndex]
        };
        // Recorded before the debug override, so debug runs still advance the cycle.
        segmentList.Add(randomIndex);
        
        // In debug mode the chosen type and index replace the rolled prefab.
        if (debug)
        {
            newSegmentPrefab = debugSegmentType switch
            {
                SegmentType.SmashableDoor => smashableDoorSegments[debugSegmentIndex],
                SegmentType.Alpine => alpineSegments[debugSegmentIndex],
                _ => regularSegments[debugSegmentIndex]
            };
        }

        // The trim happens before the add, so after each call at most six segments stay alive.
        if (segments.Count > 5)
        {
            var segmentToRemove = segments[0];
            segments.RemoveAt(0);
            Destroy(segmentToRemove.gameObject);
        }
        
        var newSegment = Instantiate(newSegmentPrefab);
        // Connected before being added, so the last list entry is still the previous segment and
        // the chain stays continuous.
        newSegment.GetComponent<FlyingProSegment>().Connect(segments[segments.Count - 1].endConnectionPoint);
        segments.Add(newSegment.GetComponent<FlyingProSegment>());
    }

    public FlyingProSegment GetCurrentSegment()
    {
        float duckX = (TrainingGame.instance as FlyingPro).duckTransform.position.x;
        // First throws if the duck's x lies outside every segment; where two segments share a
        // boundary x, the older one wins.
        return segments.First(segment => duckX >= segment.startConnectionPoint.x && duckX <= segment.endConnectionPoint.x);
    }
    
    public enum SegmentType
    {
        Regular,
        SmashableDoor,
        Alpine
    }
}
