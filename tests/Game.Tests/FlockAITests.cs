/*
 * Tests duck decision-making, pathfinding and needs on a hand-built flock. The constructor resets
 * the engine, profile and inventory, switches the tutorial off and sets up a main camera plus an
 * inactive manager object, enabled only once TheFlockManager's fields are set. Grid reads a
 * walkable tile grid from a box collider and hooks it to spawnedFlockObjects and duckAIs, the
 * lists Place and SpawnDuck add to, and Wall blocks a whole column of tiles.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using StandIn;
using UnityEngine;
using Xunit;

public class FlockAITests
{
    public FlockAITests()
    {
        Engine.Reset(Path.Combine(Path.GetTempPath(), "flockai-" + Path.GetRandomFileName()));
        SaveData.profile = new SaveData.Profile();
        Inventory.ForceLoad();
        Tutorial.showTutorial = false;
        new GameObject("Camera") { tag = "MainCamera" }.AddComponent<Camera>();
        var manager = new GameObject("The Flock Manager");
        manager.SetActive(false);
        manager.AddComponent<ConstructionManager>();
        var flockManager = manager.AddComponent<TheFlockManager>();
        flockManager.directFlag = new GameObject("Direct Flag");
        flockManager.jellyCoinMachineAlert = new GameObject("Alert");
        flockManager.duckAIs = new List<DuckAI>();
        manager.SetActive(true);
    }

    // A walkable ground grid of width x depth tiles, from (0,0), read from a box collider.
    static AIGrid Grid(int width, int depth)
    {
        var ground = new GameObject("Ground");
        var box = ground.AddComponent<BoxCollider>();
        // Centring the box at half the width and depth makes it cover 0 to width and 0 to depth;
        // Grid(10, 10) gives centre (5, 0, 5) and size 10 by 10.
        box.center = new Vector3(width / 2f, 0, depth / 2f);
        box.size = new Vector3(width, 1, depth);
        var grid = new GameObject("Grid").AddComponent<AIGrid>();
        grid.AddGrid(new[] { ground }, 1, GridPosition.TerrainType.Ground);
        // The lists are passed as lambdas that read them when called, so objects and ducks added
        // after the grid exists still show up.
        grid.CreateEverything(() => ConstructionManager.instance.spawnedFlockObjects, () => TheFlockManager.instance.duckAIs);
        return grid;
    }

    static void Wall(AIGrid grid, int x)
    {
        // Every tile in column x, over all rows, becomes invalid with the Building type, so a wall
        // splits the grid in two with no way round.
        foreach (var tile in grid.GetGrid().Where(t => t.position.x == x))
        {
            tile.isValid = false;
            tile.invalidType = GridPosition.InvalidType.Building;
        }
    }

    static UtilityItem Urge(FlockNeed need) =>
        new UtilityItem { need = need, maxValue = 1, curve = new AnimationCurve(new Keyframe(0, 1, -1, -1), new Keyframe(1, 0, -1, -1)) };

    static UtilityBlock Block(float influence, params UtilityItem[] items)
    {
        var block = ScriptableObject.CreateInstance<UtilityBlock>();
        block.blockInfluence = influence;
        block.utilityItems = items.ToList();
        return block;
    }

    /// <summary>
    /// Of the personality's blocks only core holds scored needs, toilet and hunger, at influence 1;
    /// distance has influence 0 and the rest have no items.
    /// </summary>
    static DuckAI SpawnDuck(AIGrid grid, Duck duck, Vector2Int at)
    {
        var personality = ScriptableObject.CreateInstance<UtilityPersonality>();
        personality.distanceUtility = Block(0, Urge(FlockNeed.Other));
        personality.coreUtility = Block(1, Urge(FlockNeed.Toilet), Urge(FlockNeed.Hunger));
        personality.resourceUtility = Block(1);
        personality.trainingUtility = Block(1);
        personality.constructionUtility = Block(1);

        var go = new GameObject("Duck");
        go.SetActive(false);
        var body = new GameObject("Body");
        body.transform.SetParent(go.transform);
        body.AddComponent<Rigidbody>();
        body.AddComponent<CapsuleCollider>();
        var avatar = new GameObject("Avatar");
        avatar.transform.SetParent(go.transform);
        var look = avatar.AddComponent<Avatar>();
        look.front = new Avatar.RendererGroup();
        look.back = new Avatar.RendererGroup();
        look.forwards = new Avatar.RendererGroup();
        look.backwards = new Avatar.RendererGroup();
        go.AddComponent<AIPathfinder>();
        go.AddComponent<NeedsManager>();
        go.AddComponent<DuckAIAnimationControl>();
        go.AddComponent<DuckAIMovementControl>();
        var ai = go.AddComponent<DuckAI>();
        ai.decisionMaking = new DecisionMaking { utilityPersonality = personality };
        go.SetActive(true);
        TheFlockManager.instance.duckAIs.Add(ai);
        ai.SpawnDuck(new Vector3(at.x, 0, at.y), duck, grid, true);
        return ai;
    }

    static T Place<T>(AIGrid grid, Vector2Int at) where T : FlockObject
    {
        var go = new GameObject(typeof(T).Name);
        go.SetActive(false);
        go.transform.position = new Vector3(at.x, 0, at.y);
        var flockObject = go.AddComponent<T>();
        flockObject.mainGraphic = new GameObject("Graphic");
        flockObject.mainGraphic.transform.SetParent(go.transform);
        flockObject.workPositions = new[] { new Vector2Int(0, 0) };
        flockObject.currentGrid = grid;
        go.SetActive(true);
        // Adding it to spawnedFlockObjects puts it in the list the grid's lambda reads.
        ConstructionManager.instance.spawnedFlockObjects.Add(flockObject);
        return flockObject;
    }

    [Fact]
    public void ADuckWithNeedsPicksTheBestScoredInteractableAndPathsToIt()
    {
        var grid = Grid(10, 10);
        var toilet = Place<ToiletFlockObject>(grid, new Vector2Int(8, 2));
        var pipe = Place<FoodPipe>(grid, new Vector2Int(2, 8));
        SaveData.profile.basicSeedCount = 5;
        var duck = new Duck { id = 1 };
        // Through Urge's falling line toilet 0.1 maps to 0.9 and hunger 0.6 to 0.4, the order the
        // toilet-over-pipe assertion below expects.
        duck.attributes.toilet = 0.1f;
        duck.attributes.hunger = 0.6f;
        var ai = SpawnDuck(grid, duck, new Vector2Int(1, 1));

        ai.decisionMaking.CalculateUtilities(false);
        var best = ai.decisionMaking.GetBestInteractable();
        Assert.Same(toilet, best.flockObject);
        Assert.True(best.score > ai.decisionMaking.utilityItems.Single(u => u.flockObject == pipe).score);

        var start = grid.FindClosestGridPosition(new Vector2Int(1, 1));
        var goal = toilet.GetWorkPositions();
        var pathfinder = ai.GetComponent<AIPathfinder>();
        Assert.Equal(AIPathfinder.PathFind.Found, DuckAIMovementControl.CalculatePath(goal, pathfinder, start, ai, out var path));
        Assert.Same(start, path.First());
        Assert.Same(goal[0], path.Last());

        // Taking it as its task assigns the toilet to the duck, which sets off towards it.
        best.flockObject.AIDuckInteract(ai, false, best.extraData);
        Assert.Same(ai, toilet.GetAssignedDuck());
        Assert.Equal(DuckAI.State.Roaming, ai.state);
        Assert.Equal(Movement.MoveState.Walking, ai.movement.state);

        // Column 3 runs through every row of the 10-wide grid, cutting the duck's side at x 1 off
        // from the toilet at x 8, so the same search now gives Error and a null path.
        Wall(grid, 3);
        Assert.Equal(AIPathfinder.PathFind.Error, DuckAIMovementControl.CalculatePath(goal, pathfinder, start, ai, out path));
        Assert.Null(path);
    }

    [Fact]
    public void ASearchPastTheNodeCapReturnsThePartialPathFoundSoFar()
    {
        var grid = Grid(40, 20);
        // The wall at x 20 leaves the goal at x 35 unreachable; this search stops at the node cap
        // and reports RanOutOfSearches, returning the part explored so far.
        Wall(grid, 20);
        var ai = SpawnDuck(grid, new Duck { id = 1 }, new Vector2Int(2, 10));
        var start = grid.FindClosestGridPosition(new Vector2Int(2, 10));
        var goal = grid.FindClosestGridPosition(new Vector2Int(35, 10));

        var result = ai.GetComponent<AIPathfinder>().TryFindPath(start, goal, ai.GetDuck(), out var path, GridPosition.InvalidType.All, ai);

        Assert.Equal(AIPathfinder.PathFind.RanOutOfSearches, result);
        Assert.Same(start, path.First());
        Assert.All(path, tile => Assert.True(tile.position.x < 20));
    }

    [Fact]
    public void NeedsStayBetweenEmptyAndFull()
    {
        var duck = new Duck { id = 1 };
        var ai = SpawnDuck(Grid(4, 4), duck, new Vector2Int(1, 1));

        // Toilet up by 5 must stop at 1 and sleep down by 3 at 0, while hunger down by a quarter
        // lands at 0.75.
        ai.AddNeedData(FlockNeed.Toilet, 5f);
        ai.AddNeedData(FlockNeed.Sleep, -3f);
        ai.AddNeedData(FlockNeed.Hunger, -0.25f);

        Assert.Equal(1f, duck.attributes.toilet);
        Assert.Equal(0f, duck.attributes.sleepiness);
        Assert.Equal(0.75f, duck.attributes.hunger, 4);
    }
}
