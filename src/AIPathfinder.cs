/*
 * Finds a route between two grid cells using A* over the neighbour links built by the grid.
 * TryFindPath first snaps the goal to the nearest cell the duck may stand on. It then expands
 * nodes in order of lowest g+h+c and stops when it reaches that cell, when the open list empties,
 * or after 200 expansions, in which case it returns a partial path. CreateChildren fills a shared
 * children list from a node's eight neighbours and leaves out diagonals that would cut past a
 * blocked orthogonal neighbour. That list and the neighbour fields are reused across calls, so one
 * instance runs one search at a time, and Awake must run before the first search.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class AIPathfinder : MonoBehaviour
{
    /// <summary>
    /// A search node. Following its parent links back gives the path, and Compare matches nodes by
    /// grid position only.
    /// </summary>
    private class Node
    {
        public readonly Node parent;
        public readonly GridPosition gridPosition;
        public Vector2Int position;
        public bool usedWeighted;

        public float g { get; set; }
        public float h { get; set; } // Heuristic
        /// <summary>
        /// Penalty for the node's own tile. Ground and Path cost 0. Water costs 4 and FarmingPatch
        /// costs 8, but only when weighting is on. Any other terrain type throws.
        /// </summary>
        public float c { get; set; }
        /// <summary>
        /// c is not folded into g, so a tile's penalty affects only that node's own ranking and
        /// does not carry into the costs of nodes reached through it.
        /// </summary>
        public float f => g + h + c;

        public Node(GridPosition inGridPosition, Node inParent = null, bool useWeightedTiles = true)
        {
            g = 0f;
            h = 0f;

            usedWeighted = useWeightedTiles;
            parent = inParent;
            gridPosition = inGridPosition;

            // A null cell leaves position at (0,0) and c at 0.
            if (inGridPosition == null)
            {
                return;
            }

            position = inGridPosition.position;

            var weightedTileMaxScore = useWeightedTiles ? 8 : 0;
            var weightedTileMinScore = useWeightedTiles ? 4 : 0;

            c = inGridPosition.terrainType switch
            {
                GridPosition.TerrainType.Ground => 0,
                GridPosition.TerrainType.Water => weightedTileMinScore,
                GridPosition.TerrainType.FarmingPatch => weightedTileMaxScore,
                GridPosition.TerrainType.Path => 0,
                _ => throw new ArgumentOutOfRangeException()
            };
        }

        public bool Compare(Node with)
        {
            return position.x == with.position.x && position.y == with.position.y;
        }
    }

    /// <summary>
    /// Failed has the same underlying value as Error, so the two compare equal and a switch cannot
    /// have separate cases for them.
    /// </summary>
    public enum PathFind
    {
        Error,
        RanOutOfSearches,
        Found,
        // the name the duck's movement uses for an error
        Failed = Error
    }

    /// <summary>
    /// Offsets on the grid's x and z axes, where y here stands for z. They must match the
    /// directions the grid used when linking neighbours.
    /// </summary>
    private readonly Vector2Int left = new Vector2Int(-1, 0);
    private readonly Vector2Int right = new Vector2Int(1, 0);
    private readonly Vector2Int down = new Vector2Int(0, -1);
    private readonly Vector2Int up = new Vector2Int(0, 1);
    private readonly Vector2Int topLeft = new Vector2Int(-1, 1);
    private readonly Vector2Int topRight = new Vector2Int(1, 1);
    private readonly Vector2Int bottomLeft = new Vector2Int(-1, -1);
    private readonly Vector2Int bottomRight = new Vector2Int(1, -1);

    /// <summary>
    /// The world position of the most recent goal, drawn as a green sphere.
    /// </summary>
    private Vector3 endPosition;
    /// <summary>
    /// Rebuilt by CreateChildren on each expansion and read by TryFindPath straight after, before
    /// the next expansion clears it.
    /// </summary>
    private List<Node> children;
    private GridPosition leftGrid;
    private GridPosition rightGrid;
    private GridPosition bottomGrid;
    private GridPosition topGrid;
    private GridPosition topLeftGrid;
    private GridPosition topRightGrid;
    private GridPosition bottomLeftGrid;
    private GridPosition bottomRightGrid;

    private void Awake()
    {
        children = new List<Node>(10);
    }

    /// <summary>
    /// Cells held by the given duck count as passable for it. pathScore is replaced on each call
    /// and records c, h, g, f and the weighting flag for the first time each world position is
    /// scored.
    /// </summary>
    public PathFind TryFindPath(GridPosition start, GridPosition end, Duck duck, out List<GridPosition> returnPath,
        GridPosition.InvalidType invalidType, DuckAI duckAI)
    {
        duckAI.pathScore = new Dictionary<Vector3, (float, float, float, float, bool)>();
        
        // A* algorithm
        var useWeightedTiles = !(end.terrainType == GridPosition.TerrainType.FarmingPatch);

        endPosition = end.worldPosition;
        var startNode = new Node(start, null, false);
        // The end node is used only for its position, in the goal test and the heuristic. Its cell
        // is the goal snapped to a spot the duck may stand on.
        var endNode = new Node(FindClosestValidPosition(end, duck), null, false);

        var openList = new List<Node> { startNode };
        var closedList = new List<Node>();

        var searches = 0;

        while (openList.Count > 0)
        {
            searches++;
            var (currentNode, currentIndex) = GetLowestCostNode(openList);

            // The cap is checked before the node is removed. The partial path returned leads to
            // the node that would have been expanded next.
            if (searches > 200)
            {
                returnPath = GetCompletedPath(currentNode);
                Debug.LogWarning("Path ran out of searches");
                return PathFind.RanOutOfSearches;
            }

            openList.RemoveAt(currentIndex);
            closedList.Add(currentNode);

            if (currentNode.Compare(endNode))
            {
                returnPath = GetCompletedPath(currentNode);
                return PathFind.Found;
            }

            CreateChildren(currentNode, duck, invalidType, useWeightedTiles);

            foreach (var child in children)
            {
                // Skips cells already expanded, using a linear search of the closed list by
                // position.
                if (closedList.Any(x => x.gridPosition.position == child.gridPosition.position))
                {
                    continue;
                }

                // Each step costs 1, whether it is orthogonal or diagonal.
                child.g = currentNode.g + 1;
                var yy = child.position[1] - endNode.position[1];
                var xx = child.position[0] - endNode.position[0];
                // Squared straight-line distance. For a child at (2,3) and an end at (5,7), xx is
                // -3, yy is -4 and h is 25. It grows much faster than g, so far from the goal it
                // dominates f and pulls the search toward the end.
                child.h = (xx * xx) + (yy * yy);

                var alreadyFoundFaster = false;

                duckAI.pathScore.TryAdd(child.gridPosition.worldPosition, (child.c, child.h, child.g, child.f, child.usedWeighted));

                // A child is dropped only if the open list already holds its position with a
                // strictly lower g. Equal or higher entries do not stop it, so one cell can appear
                // in the open list more than once.
                foreach (var open in openList)
                {
                    if (child.g <= open.g)
                    {
                        continue;
                    }

                    if (!open.Compare(child))
                    {
                        continue;
                    }

                    alreadyFoundFaster = true;
                    break;
                }

                if (!alreadyFoundFaster)
                {
                    openList.Add(child);
                }
            }
        }

        // Reached when the open list empties, meaning every reachable cell was expanded without
        // meeting the goal.
        Debug.LogWarning($"Path not found start {start.position} end {end.position}");
        returnPath = null;
        return PathFind.Error;
    }

    private void OnDrawGizmos()
    {
        if (!Application.isPlaying)
        {
            return;
        }

        Gizmos.color = Color.green;
        Gizmos.DrawSphere(endPosition, 0.2f);
    }

    /// <summary>
    /// Breadth-first search outward over neighbour links, including gap links, that returns the
    /// first cell which is valid, or which is held by this duck with an invalidType other than All.
    /// For example, a goal under a building yields the nearest free cell around it. After 150
    /// distinct checks, or once the queue empties, it logs an error and returns the last cell it
    /// checked, which may be invalid or null.
    /// </summary>
    public GridPosition FindClosestValidPosition(GridPosition start, Duck duck)
    {
        var allChecks = new Queue<GridPosition>(20);
        var allPreviousChecks = new HashSet<GridPosition>();

        var currentCheck = start;
        allChecks.Enqueue(currentCheck);
        var itterations = 0;

        while (allChecks.Count != 0)
        {
            currentCheck = allChecks.Dequeue();

            // Each cell, null included, is handled once even when several neighbours enqueue it.
            if (allPreviousChecks.Contains(currentCheck))
            {
                continue;
            }

            allPreviousChecks.Add(currentCheck);
            itterations++;

            if (itterations > 150)
            {
                Debug.LogError("No valid position found.");
                return currentCheck;
            }

            if (currentCheck == null)
            {
                continue;
            }

            if (currentCheck.isValid ||
                (currentCheck.duck == duck && currentCheck.invalidType != GridPosition.InvalidType.All))
            {
                return currentCheck;
            }

            currentCheck.GetNeighbours().ForEach(x => { allChecks.Enqueue(x); });
        }

        Debug.LogError($"Ran out of valid positions to search for {itterations}");
        return currentCheck;
    }

    /// <summary>
    /// An orthogonal neighbour is passable if it is valid or held by this duck. A blocked one
    /// vetoes the two diagonals beside it, so a blocked left cell rules out top-left and
    /// bottom-left. A missing orthogonal neighbour vetoes nothing. Children are added left, right,
    /// bottom, top, then the allowed diagonals.
    /// </summary>
    private void CreateChildren(Node node, Duck duck, GridPosition.InvalidType invalidType, bool useWeightedTiles)
    {
        children.Clear();

        leftGrid = node.gridPosition.GetNeighbour(left);
        rightGrid = node.gridPosition.GetNeighbour(right);
        bottomGrid = node.gridPosition.GetNeighbour(down);
        topGrid = node.gridPosition.GetNeighbour(up);

        topLeftGrid = node.gridPosition.GetNeighbour(topLeft);
        topRightGrid = node.gridPosition.GetNeighbour(topRight);
        bottomLeftGrid = node.gridPosition.GetNeighbour(bottomLeft);
        bottomRightGrid = node.gridPosition.GetNeighbour(bottomRight);

        var useTopLeft = true;
        var useTopRight = true;
        var useLeftBottom = true;
        var useBottomRight = true;

        if (leftGrid != null)
        {
            if (!leftGrid.isValid && leftGrid.duck != duck)
            {
                useTopLeft = false;
                useLeftBottom = false;
            }
            else
            {
                children.Add(new Node(leftGrid, node, useWeightedTiles));
            }
        }

        if (rightGrid != null)
        {
            if (!rightGrid.isValid && rightGrid.duck != duck)
            {
                useBottomRight = false;
                useTopRight = false;
            }
            else
            {
                children.Add(new Node(rightGrid, node, useWeightedTiles));
            }
        }

        if (bottomGrid != null)
        {
            if (!bottomGrid.isValid && bottomGrid.duck != duck)
            {
                useLeftBottom = false;
                useBottomRight = false;
            }
            else
            {
                children.Add(new Node(bottomGrid, node, useWeightedTiles));
            }
        }

        if (topGrid != null)
        {
            if (!topGrid.isValid && topGrid.duck != duck)
            {
                useTopLeft = false;
                useTopRight = false;
            }
            else
            {
                children.Add(new Node(topGrid, node, useWeightedTiles));
            }
        }

        if (useTopLeft)
        {
            AddToChildren(topLeftGrid, duck, node, useWeightedTiles);
        }

        if (useTopRight)
        {
            AddToChildren(topRightGrid, duck, node, useWeightedTiles);
        }

        if (useLeftBottom)
        {
            AddToChildren(bottomLeftGrid, duck, node, useWeightedTiles);
        }

        if (useBottomRight)
        {
            AddToChildren(bottomRightGrid, duck, node, useWeightedTiles);
        }
    }

    /// <summary>
    /// Applies the same passability test to a diagonal, and skips it when the cell does not exist.
    /// </summary>
    private void AddToChildren(GridPosition gridPosition, Duck duck, Node parent, bool useWeightedTiles)
    {
        if (gridPosition == null || (!gridPosition.isValid && gridPosition.duck != duck))
        {
            return;
        }

        children.Add(new Node(gridPosition, parent, useWeightedTiles));
    }

    /// <summary>
    /// Linear scan that returns the node with the lowest f and its index. On a tie the earliest
    /// node wins, because the comparison is &gt;=. The caller passes only non-empty lists.
    /// </summary>
    private (Node, int) GetLowestCostNode(List<Node> nodes)
    {
        var lowestCost = nodes[0];
        var index = 0;

        // Choose the node with the least cost
        for (var i = 0; i < nodes.Count; i++)
        {
            if (nodes[i].f >= lowestCost.f)
            {
                continue;
            }

            lowestCost = nodes[i];
            index = i;
        }

        return (lowestCost, index);
    }

    /// <summary>
    /// Walks parent links back from the node, then reverses the list so the start comes first. It
    /// stops after 151 cells, so a longer chain keeps only the 151 cells nearest the node and loses
    /// its start.
    /// </summary>
    private List<GridPosition> GetCompletedPath(Node currentNode)
    {
        var returnList = new List<GridPosition>();
        var parent = currentNode;
        var count = 0;

        while (parent != null)
        {
            count++;
            returnList.Add(parent.gridPosition);
            parent = parent.parent;

            if (count <= 150)
            {
                continue;
            }

            Debug.LogWarning("Completed path above 150");
            parent = null;
        }

        returnList.Reverse();
        return returnList;
    }
}
