/*
 * Builds the climbing course as stacks of three-wide tile rows, spawning a new group of rows
 * whenever the duck climbs within 15 units of the current top (startY). SpawnObstacle picks an
 * unused group for the current game level, creates each tile through SpawnTileType, adds coins,
 * trims edges next to Empty tiles, then traces paths for spider and moving tiles through
 * CreatePath, which can also lay web covers. Tile kinds and directions are stored in enum names as
 * "Kind_Direction" and parsed by splitting strings, so the enum names, the ExtraTileData names and
 * the prefab names must agree. Start must reverse every group's rows before the first spawn, and
 * Update destroys tiles that fall more than 20 units below the duck.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Mivoza;

namespace ClimbingPro {
    public class ObstacleSpawner : MonoBehaviour {
        /// <summary>
        /// Names carry meaning: the part before "_" picks the prefab and kind, and the part after
        /// it is a direction read by CreatePath, so renaming a member changes prefab lookup and
        /// path building.
        /// </summary>
        public enum TileType {
            Normal,
            Empty,
            PunchCannon,
            BladeGun,
            BombCannon,
            Saw,
            Spider_Up,
            Spider_Left,
            Spider_Right,
            Spider_Down,
            SpiderPath_Up,
            SpiderPath_Left,
            SpiderPath_Right,
            SpiderPath_Down,
            Swap,
            Moving_Up,
            Moving_Left,
            Moving_Right,
            Moving_Down,
            MovingPath_Up,
            MovingPath_Left,
            MovingPath_Right,
            MovingPath_Down,
            TileFlip,
        }

        /// <summary>
        /// Values are also used as the lane index 0 to 2 (Obstacle.row) and appended to prefab
        /// names, for example "SawLeft".
        /// </summary>
        public enum Location {
            Left,
            Middle,
            Right
        }

        public enum CoinPlacement {
            None,
            Front,
            Back,
        }

        /// <summary>
        /// Member names are compared as text with the parts of TileType names, both the prefix
        /// (Spider, SpiderPath, Moving, MovingPath) and the direction suffix (Up, Left, Right,
        /// Down).
        /// </summary>
        public enum ExtraTileData {
            Spider,
            SpiderPath,
            Up,
            Left,
            Right,
            Down,
            Moving,
            MovingPath,
            None,
            Empty
        }

        public GameObject meshParent;
        public List<ObstacleGroup> obstacles;
        public List<GameObject> prefabs;
        /// <summary>
        /// Index of the row being built inside the current group; reset to 0 per group and stored
        /// as Obstacle.column, so it doubles as the vertical grid coordinate.
        /// </summary>
        private int rowCount;
        /// <summary>
        /// World height where the next row is placed; starts at the mesh parent's height and rises
        /// 2.5 per spawned row.
        /// </summary>
        internal float startY { get; private set; }

        public GameObject trim;
        public DuckControl duckControl;
        public static ObstacleSpawner instance;
        /// <summary>
        /// Groups already spawned in the current cycle; cleared once every group of the current
        /// level has been used, so groups repeat only after all of them have appeared.
        /// </summary>
        private HashSet<ObstacleGroup> alreadyUsedObstacles;
        public GameObject particleCollisionPlane;
        public TileCover webTileCover;

        [System.Serializable]
        public class TileCover {
            public GameObject straight;
            public GameObject corner;
            public GameObject end;
        }

        [System.Serializable]
        public class Row {
            /// <summary>
            /// When true, weapons, ammo, spiders and the tile scale are mirrored to the back face,
            /// and coins on the same face as a saw are skipped.
            /// </summary>
            public bool backSide;
            public TileType leftTileType;
            public CoinPlacement coinLeft;
            public TileType middleTileType;
            public CoinPlacement coinMiddle;
            public TileType rightTileType;
            public CoinPlacement coinRight;

            public bool AllSame() {
                return leftTileType == rightTileType && leftTileType == middleTileType;
            }

            public bool ContainsSaw() {
                return leftTileType == TileType.Saw || middleTileType == TileType.Saw || rightTileType == TileType.Saw;
            }

            public Color GetButtonColourLeft() {
                return GetColour(leftTileType);
            }

            public Color GetButtonColourMiddle() {
                return GetColour(middleTileType);
            }

            public Color GetButtonColourRight() {
                return GetColour(rightTileType);
            }

            /// <summary>
            /// Returns grey for Normal, light blue for path tiles, reddish for spider or moving
            /// starts, and cyan for all other kinds.
            /// </summary>
            public Color GetColour(TileType tileType) {
                if (tileType == TileType.Normal) {
                    return Color.grey;
                }
                // EnumMatches compares only the prefix exactly, so SpiderPath_Up matches
                // SpiderPath here but would not match Spider.
                if (EnumMatches(tileType, new ExtraTileData[] { ExtraTileData.MovingPath, ExtraTileData.SpiderPath }, out _)) {
                    return new Color(0.5f, 0.5f, 1);
                }
                if (EnumMatches(tileType, new ExtraTileData[] { ExtraTileData.Moving, ExtraTileData.Spider }, out _)) {
                    return new Color(0.75f, 0.36f, 0.36f);
                }
                return Color.cyan;
            }

            public Color GetCoinColourLeft() {
                return GetCoin(coinLeft);
            }

            public Color GetCoinColourMiddle() {
                return GetCoin(coinMiddle);
            }

            public Color GetCoinColourRight() {
                return GetCoin(coinRight);
            }

            /// <summary>
            /// Front is yellow, Back is green, and None (or any other value) is grey.
            /// </summary>
            public Color GetCoin(CoinPlacement coinPlacement) {
                if (coinPlacement == CoinPlacement.Front) {
                    return Color.yellow;
                }
                if (coinPlacement == CoinPlacement.Back) {
                    return Color.green;
                }
                return Color.grey;
            }
        }

        /// <summary>
        /// Sorts groups by minLevel, renumbers their labels to the new order, tallies how many
        /// groups exist per level and counts groups that are unusable.
        /// </summary>
        public void RefreshInfo() {
            // Because count is reassigned after this sort, labels, spawned group names and
            // debugLevel all refer to positions in the sorted list.
            obstacles = obstacles.OrderBy(x => x.minLevel).ToList();
            level0 = 0;
            level1 = 0;
            level2 = 0;
            level3 = 0;
            level4 = 0;
            none = 0;
            int index = 0;
            foreach (var o in obstacles) {
                o.count = index;
                // A group is flagged when it has no row list, fewer than two rows, or only rows
                // made of three Normal tiles.
                if (o.obstacle == null || o.obstacle.Count < 2 || o.obstacle.All(x => x.AllSame() && x.leftTileType == TileType.Normal)) {
                    none++;
                    Debug.LogError($"Obstacle error at {index}");
                }
                if (o.minLevel == 0) {
                    level0++;
                }
                if (o.minLevel == 1) {
                    level1++;
                }
                if (o.minLevel == 2) {
                    level2++;
                }
                if (o.minLevel == 3) {
                    level3++;
                }
                if (o.minLevel == 4) {
                    level4++;
                }
                index++;
            }
        }

        /// <summary>
        /// A hand-authored block of rows spawned together; minLevel must equal the game level
        /// exactly for the group to be chosen.
        /// </summary>
        [System.Serializable]
        public class ObstacleGroup {
            public List<Row> obstacle;
            [Range(0, 4)]
            public int minLevel;
            /// <summary>
            /// Position of the group after RefreshInfo sorting, shown as its label and used in the
            /// spawned group object's name.
            /// </summary>
            [SerializeField]
            internal int count;

            public string GetLabel() {
                return this.count.ToString();
            }
        }

        /// <summary>
        /// Sets the shared instance and the used-group set before any Start or Update can spawn.
        /// </summary>
        private void Awake() {
            instance = this;
            alreadyUsedObstacles = new HashSet<ObstacleGroup>();
        }

        private void Start() {
            startY = meshParent.transform.position.y;
            foreach (var o in obstacles) {
                // Reverses each row list in place so rows are spawned bottom-up in reverse of
                // their stored order; the lists are shared, so this runs once per list per Start.
                o.obstacle.Reverse();
            }
        }

        private void Update() {
            // Spawns a whole group whenever the duck is less than 15 units below the top of the
            // built course.
            if (startY - duckControl.rigidbody.position.y < 15) {
                int amountSpawned = SpawnObstacle();
                // Difficulty grows by 0.05 for every three rows spawned; a six-row group adds 0.1.
                TrainingGame.GetInstance<ClimbingProTraining>().difficulty += ((float)amountSpawned / 3) * 0.05f;
            }
            // Tiles more than 20 units below the duck are destroyed; removal from the list is
            // deferred because changing a list while iterating it with foreach throws.
            foreach (Obstacle o in spawnedObstacles) {
                if (duckControl.rigidbody.position.y - o.gameObject.transform.position.y > 20) {
                    Destroy(o.gameObject);
                    removeList.Add(o);
                }
            }

            removeList.ForEach(x => spawnedObstacles.Remove(x));
            removeList.Clear();
        }

        internal List<Obstacle> spawnedObstacles = new();
        private List<Obstacle> removeList = new();
        public int level0;
        public int level1;
        public int level2;
        public int level3;
        public int level4;
        public int none;
        public int debugLevel = -1;

        /// <summary>
        /// Spawns one group and returns how many rows it built.
        /// </summary>
        public int SpawnObstacle() {
            Debug.Log($"Spawn level {TrainingGame.instance.gameLevel}");
            List<ObstacleGroup> filtered =
                obstacles.Where(x => x.minLevel == TrainingGame.instance.gameLevel && !alreadyUsedObstacles.Contains(x)).ToList();
            // When every group of this level has been used, the set is emptied and the filter
            // rerun, which restarts the cycle.
            if (filtered.Count == 0) {
                alreadyUsedObstacles.Clear();
                filtered = obstacles.Where(x => x.minLevel == TrainingGame.instance.gameLevel && !alreadyUsedObstacles.Contains(x)).ToList();
            }
            ObstacleGroup selected = filtered.Random();
            alreadyUsedObstacles.Add(selected);
            // The debug override replaces the choice after the random pick was already marked as
            // used.
            if (debugLevel != -1) {
                selected = obstacles[debugLevel];
            }

            List<Obstacle> tiles = new();
            List<(Obstacle, ExtraTileData, bool)> extraTiles = new();

            GameObject group = new GameObject($"obstacle {selected.count}");
            group.transform.parent = meshParent.transform;
            group.transform.localPosition = new Vector3(0, 0, 0);
            rowCount = 0;
            foreach (var row in selected.obstacle) {
                // Cycles 0 to 3 once per row and continues across groups; SpawnTileType hands it
                // to each tile's highlight.
                drawGroup = (drawGroup + 1) % 4;
                // Rows holding a saw get bomb cannons in place of blade guns on the outer lanes;
                // the Row objects are shared, so the change stays for later spawns of the group.
                if (row.ContainsSaw()) {
                    if (row.leftTileType == TileType.BladeGun) {
                        row.leftTileType = TileType.BombCannon;
                    }
                    if (row.rightTileType == TileType.BladeGun) {
                        row.rightTileType = TileType.BombCannon;
                    }
                }
                // All three tiles are appended to tiles in lane order, so each row adds indices
                // column*3 + 0, 1, 2, which GetPosition and GetGrid rely on.
                Obstacle tileLeft = this.SpawnTileType(row.leftTileType, Location.Left, ref tiles, row.backSide, group.transform);
                Obstacle tileMiddle = this.SpawnTileType(row.middleTileType, Location.Middle, ref tiles, row.backSide, group.transform);
                Obstacle tileRight = this.SpawnTileType(row.rightTileType, Location.Right, ref tiles, row.backSide, group.transform);
                // A coin on a saw tile is skipped only when it sits on the saw's face: Back on a
                // backside row or Front on a front row; any other placement is spawned.
                if (row.leftTileType != TileType.Saw || ((!row.backSide || row.coinLeft != CoinPlacement.Back) && (row.backSide || row.coinLeft != CoinPlacement.Front))) {
                    SpawnCoin(row.coinLeft, tileLeft);
                }
                if (row.middleTileType != TileType.Saw || ((!row.backSide || row.coinMiddle != CoinPlacement.Back) && (row.backSide || row.coinMiddle != CoinPlacement.Front))) {
                    SpawnCoin(row.coinMiddle, tileMiddle);
                }
                if (row.rightTileType != TileType.Saw || ((!row.backSide || row.coinRight != CoinPlacement.Back) && (row.backSide || row.coinRight != CoinPlacement.Front))) {
                    SpawnCoin(row.coinRight, tileRight);
                }
                // Only spider and moving start tiles (exact prefix Spider or Moving) are queued;
                // paths are built after all rows exist because a path can lead into later rows.
                if (EnumMatches(row.leftTileType, new ExtraTileData[] { ExtraTileData.Spider, ExtraTileData.Moving }, out var extraTileDataLeft)) {
                    extraTiles.Add((tileLeft, extraTileDataLeft, row.backSide));
                }
                if (EnumMatches(row.middleTileType, new ExtraTileData[] { ExtraTileData.Spider, ExtraTileData.Moving }, out var extraTileDataMiddle)) {
                    extraTiles.Add((tileMiddle, extraTileDataMiddle, row.backSide));
                }
                if (EnumMatches(row.rightTileType, new ExtraTileData[] { ExtraTileData.Spider, ExtraTileData.Moving }, out var extraTileDataRight)) {
                    extraTiles.Add((tileRight, extraTileDataRight, row.backSide));
                }
                // Each row is 2.5 units above the last; the next group continues from this height.
                startY += 2.5f;
                rowCount++;
            }

            // Trims need the full grid of the group, so they are added after all rows are placed.
            CleanUpHoles(tiles);

            // Each start tile follows its matching path kind, SpiderPath for spiders and
            // MovingPath for moving tiles.
            foreach (var extra in extraTiles) {
                var firstTile = extra.Item2 switch {
                    ExtraTileData.Spider => ExtraTileData.SpiderPath,
                    ExtraTileData.Moving => ExtraTileData.MovingPath,
                    _ => ExtraTileData.None
                };
                // The path kind is passed as expectedTileType and the start kind as
                // expectedFirstTile, so only the start tile's own direction picks the first step.
                List<Vector3> path = CreatePath(tiles, extra.Item1, firstTile, extra.Item2, extra.Item3);
                // Path followers move at 80 percent of the duck's movement speed.
                extra.Item1.gameObject.GetComponentInChildren<PathFollow>().Init(path, duckControl.movementSpeed * 0.8f);
            }

            return rowCount;
        }

        /// <summary>
        /// Spawns coins on the chosen face: z is -1 for Front and +1 for Back, relative to the
        /// tile.
        /// </summary>
        private void SpawnCoin(CoinPlacement coinPlacement, Obstacle tile) {
            if (coinPlacement == CoinPlacement.None) {
                return;
            }
            // Half the time three coins form a small wave; otherwise one coin is centred at height
            // 1.25.
            if (RandomExtended.RandomBool()) {
                int waveDirection = Random.value > 0.5f ? 1 : -1;
                const float offsetY = 1f;
                // The two outer coins sit at 1.25 - 0.4*d and the middle one at 1.25 + 0.4*d; with
                // d = 1 that is 0.85, 0.85 and 1.65, with d = -1 the shape is inverted.
                TrainingCoin.Create(new Vector3(-0.5f, 1.25f - 0.4f*waveDirection, coinPlacement == CoinPlacement.Front ? -offsetY : offsetY), tile.gameObject.transform, 1,2);
                TrainingCoin.Create(new Vector3(0.5f, 1.25f - 0.4f*waveDirection, coinPlacement == CoinPlacement.Front ? -offsetY : offsetY), tile.gameObject.transform, 1,2);
                TrainingCoin.Create(new Vector3(0f, 1.25f + 0.4f*waveDirection, coinPlacement == CoinPlacement.Front ? -offsetY : offsetY), tile.gameObject.transform, 1,2);
            }
            else {
                TrainingCoin.Create(new Vector3(0, 1.25f, coinPlacement == CoinPlacement.Front ? -1 : 1), tile.gameObject.transform, 1,2);
            }
        }

        /// <summary>
        /// Returns the first entry in the array whose name equals the part of the tile name before
        /// "_"; foundData stays None on no match.
        /// </summary>
        public static bool EnumMatches(TileType tileType, ExtraTileData[] extraTileDatas, out ExtraTileData foundData) {
            foundData = ExtraTileData.None;
            foreach (var extraTileData in extraTileDatas) {
                // Spider_Left splits to "Spider" and matches Spider; Normal has no "_" so its
                // whole name is compared and matches nothing in these arrays.
                if (tileType.ToString().Split("_")[0] == extraTileData.ToString()) {
                    foundData = extraTileData;
                    return true;
                }
            }
            return false;
        }
        
        /// <summary>
        /// True only for two-part names with the expected prefix and the given direction suffix,
        /// for example SpiderPath_Left with Left and SpiderPath.
        /// </summary>
        private bool EnumExtraDataMatches(TileType tileType, ExtraTileData extraTileData, ExtraTileData expectedTileType) {
            var split = tileType.ToString().Split("_");
            if (split.Length != 2) {
                return false;
            }
            if (split[0] != expectedTileType.ToString()) {
                return false;
            }
            return split[1] == extraTileData.ToString();
        }
        
        /// <summary>
        /// Drops the direction suffix, so all four directions of a kind share one prefab.
        /// </summary>
        private string RemoveEnumExtraData(TileType tileType) {
            return tileType.ToString().Split("_")[0];
        }

        /// <summary>
        /// Builds the prefab name as kind plus lane, for example Moving_Up in the right lane gives
        /// "MovingRight"; prefabs must be named exactly this way.
        /// </summary>
        private string GetObstacleName(TileType tileType, Location location) {
            return RemoveEnumExtraData(tileType)+location;
        }

        /// <summary>
        /// Walks from the start tile by following the direction stored in each tile's name,
        /// collecting a point 1.25 above each visited tile, until no direction leads on, the walk
        /// returns to the start or the next tile is of another kind.
        /// </summary>
        private List<Vector3> CreatePath(List<Obstacle> obstacleGroup, Obstacle startPosition, ExtraTileData expectedTileType, ExtraTileData expectedFirstTile, bool flip) {
            List<Vector3> path = new();
            TileCover tileCover = null;
            // Only spider paths get cover pieces (web covers); moving paths leave cover mode off.
            if (expectedFirstTile == ExtraTileData.Spider) {
                tileCover = webTileCover;
            }
            Obstacle cell = startPosition;
            Tile tileComponent = cell.gameObject.GetComponent<Tile>();
            Tile startTile = tileComponent;
            ExtraTileData expectedData = expectedFirstTile;
            
            // Highest column index in the group; with 12 tiles this is floor(11 / 3) = 3, so
            // columns 0 to 3 exist.
            float flippedOver = Mathf.FloorToInt((obstacleGroup.Count - 1) / 3f);
            bool tileCoverMode = tileCover != null;
            ExtraTileData extraData = ExtraTileData.None;
            // Each pass handles the cell reached in the previous pass; lastCell and
            // directionWentLast keep the entry direction for choosing the cover shape.
            do {
                Obstacle lastCell = cell;
                ExtraTileData directionWentLast = extraData;
                extraData = ExtraTileData.None;
                int row = cell.row;
                int column = cell.column;

                // Marks every tile on the path with the start tile it belongs to.
                tileComponent.startPath = startPosition;
                path.Add(cell.gameObject.transform.position+(Vector3.up*1.25f));
                // Directions are tested in the order Up, Right, Left, Down, each guarded so the
                // step stays inside the grid; Up moves to the next row (column + 1) and Right to
                // the next lane (row + 1).
                if ((column < flippedOver) && EnumExtraDataMatches(cell.tileType, ExtraTileData.Up, expectedData)) {
                    extraData = ExtraTileData.Up;
                    cell = obstacleGroup[GetPosition(row, column+1)];
                } else if ((row < 2) && EnumExtraDataMatches(cell.tileType, ExtraTileData.Right, expectedData)) {
                    extraData = ExtraTileData.Right;
                    cell = obstacleGroup[GetPosition(row+1, column)];
                } else if ((row > 0) && EnumExtraDataMatches(cell.tileType, ExtraTileData.Left, expectedData)) {
                    extraData = ExtraTileData.Left;
                    cell = obstacleGroup[GetPosition(row-1, column)];
                } else if ((column > 0) && EnumExtraDataMatches(cell.tileType, ExtraTileData.Down, expectedData)) {
                    extraData = ExtraTileData.Down;
                    cell = obstacleGroup[GetPosition(row, column-1)];
                } else {
                    cell = null;
                }

                // Reaching the start again closes a loop; the walk stops without adding the start
                // a second time.
                if (startPosition == cell)
                {
                    cell = null;
                }
                // After the first step every further tile must be of the path kind, not the start
                // kind.
                expectedData = expectedTileType;
                tileComponent = cell != null ? cell.gameObject.GetComponent<Tile>() : null;
                // A step into a tile of another kind ends the walk before that tile's point is
                // added, and in cover mode the current tile gets an end cover.
                if (cell != null && tileComponent != startTile && !EnumMatches(cell.tileType, new [] { expectedData }, out _)) {
                    if (!tileCoverMode) {
                        break;
                    }
                    SpawnTileCover(lastCell, tileCover, directionWentLast, ExtraTileData.None, flip);
                    break;
                }
                // The cover shape for the current tile uses the direction it was entered from and
                // the direction it leaves by; a None on either side gives an end piece.
                if (tileCoverMode) {
                    SpawnTileCover(lastCell, tileCover, directionWentLast, extraData, flip);
                }
            } while (cell != null);

            return path;
        }

        /// <summary>
        /// Picks end, corner or straight pieces from the entry and exit directions; the first tile
        /// of a path has no entry direction and the last has no exit.
        /// </summary>
        private void SpawnTileCover(Obstacle currentObstacle, TileCover tileCover, ExtraTileData previousDirection, ExtraTileData nextDirection, bool flip) {
            // If both directions are None, as for a one-tile path, both switches fall to 0 and an
            // unrotated end piece is used.
            if (previousDirection == ExtraTileData.None || nextDirection == ExtraTileData.None) {
                //end
                //  \__
                //    /
                //   //
                float rotation = 0;
                if (previousDirection == ExtraTileData.None)
                {
                    rotation = nextDirection switch {
                        ExtraTileData.Left => 0,
                        ExtraTileData.Right => 180,
                        ExtraTileData.Up => -90,
                        ExtraTileData.Down => 90,
                        _ => 0
                    };
                }
                if (nextDirection == ExtraTileData.None)
                {
                    rotation = previousDirection switch {
                        ExtraTileData.Left => 180,
                        ExtraTileData.Right => 0,
                        ExtraTileData.Up => 90,
                        ExtraTileData.Down => -90,
                        _ => 0
                    };
                }
                SpawnTileCover(currentObstacle, tileCover.end, rotation, flip);
                return;
            }
            // Only perpendicular turns reach the corner rotation, so the switches there never meet
            // an unlisted pair.
            if (IsCorner(previousDirection, nextDirection)) {
                SpawnTileCover(currentObstacle, tileCover.corner, CalculateTileCoverRotation(previousDirection, nextDirection), flip);
                return;
            }
            // Same or opposite directions give a straight piece, turned 90 degrees when the entry
            // was vertical.
            SpawnTileCover(currentObstacle, tileCover.straight, (previousDirection == ExtraTileData.Down || previousDirection == ExtraTileData.Up) ? 90 : 0, flip);
        }

        /// <summary>
        /// Maps an entry and exit pair to a z rotation for the corner piece; only perpendicular
        /// pairs are listed, and a switch expression with no matching arm throws.
        /// </summary>
        private float CalculateTileCoverRotation(ExtraTileData previousDirection, ExtraTileData nextDirection) {
            float rotation = 0;
            //    /
            //  _/
            if (previousDirection == ExtraTileData.Left) {
                rotation = nextDirection switch {
                    ExtraTileData.Up => -90,
                    ExtraTileData.Down => 180
                };
            }
            //    \
            //  _ _
            if (previousDirection == ExtraTileData.Up) {
                rotation = nextDirection switch {
                    ExtraTileData.Left => 90,
                    ExtraTileData.Right => 180
                };
            }
            //    \
            // _ _/
            if (previousDirection == ExtraTileData.Right) {
                rotation = nextDirection switch {
                    ExtraTileData.Up => 0,
                    ExtraTileData.Down => 90
                };
            }
            //   _ _
            //    /
            if (previousDirection == ExtraTileData.Down) {
                rotation = nextDirection switch {
                    ExtraTileData.Left => 0,
                    ExtraTileData.Right => -90
                };
            }
            return rotation;
        }

        /// <summary>
        /// True when both directions are set, differ and are not opposite; for example Left then Up
        /// is a corner while Left then Right or Left then Left is not.
        /// </summary>
        private bool IsCorner(ExtraTileData previousDirection, ExtraTileData nextDirection) {
            return ((previousDirection == ExtraTileData.Left &&  nextDirection != ExtraTileData.Right) |
                    (previousDirection == ExtraTileData.Right &&  nextDirection != ExtraTileData.Left) |
                    (previousDirection == ExtraTileData.Up &&  nextDirection != ExtraTileData.Down) |
                    (previousDirection == ExtraTileData.Down &&  nextDirection != ExtraTileData.Up)) & 
                    (nextDirection != ExtraTileData.None && previousDirection != ExtraTileData.None) & nextDirection != previousDirection;
        }

        /// <summary>
        /// Places a cover piece as a child of the tile, 1.25 up and slightly in front of or behind
        /// the face.
        /// </summary>
        private void SpawnTileCover(Obstacle currentObstacle, GameObject tileToSpawn, float rotation, bool flip) {
            bool isBack = currentObstacle.gameObject.transform.localScale.z < 0;
            GameObject b = Instantiate(tileToSpawn, currentObstacle.gameObject.transform);
            // The tile counts as back when its z scale is negative; the cover sits at +0.1 when
            // that disagrees with the path's side and at -0.1 otherwise.
            b.transform.localPosition = new Vector3(0, 1.25f, (isBack != flip) ? 0.1f : -0.1f);
            b.transform.localEulerAngles = new Vector3(0,0,rotation);
        }

        /// <summary>
        /// Maps lane and row-in-group to the list index; lane 1 of row 2 gives 2*3 + 1 = 7.
        /// </summary>
        private int GetPosition(int row, int column) {
            return (column * 3) + row;
        }

        /// <summary>
        /// Inverse of GetPosition; index 7 gives lane 7 % 3 = 1 and row floor(7 / 3) = 2.
        /// </summary>
        private (int row, int column) GetGrid(int position) {
            return (position % 3, Mathf.FloorToInt(position / 3f));
        }


        /// <summary>
        /// Adds a trim piece on each side of a non-Empty tile that borders an Empty tile inside the
        /// group.
        /// </summary>
        private void CleanUpHoles(List<Obstacle> obstacleGroup) {
            Vector3 placementLeft = new(-1.248f, 0.007f, 0);
            Vector3 placementRight = new(1.29f, 0.007f, 0);
            Vector3 placementDown = new(1.286f, 0.007f, 0);
            //yes there is a small difference, just move on.
            Vector3 placementUp = new(1.286f, 2.502f, 0);
            // Highest row index of the group, the same bound CreatePath uses, so the upward check
            // never reads past the list.
            float flippedOver = Mathf.FloorToInt((obstacleGroup.Count - 1) / 3f);
            // Empty tiles themselves get no trim; only their filled neighbours do.
            for (int index = 0; index < obstacleGroup.Count; index++) {
                if (obstacleGroup[index].tileType == TileType.Empty) {
                    continue;
                }
                (int row, int column) = GetGrid(index);
                // Lane 0 has no left neighbour and lane 2 no right one, so the bounds checks keep
                // reads inside the row.
                if (row > 0 && obstacleGroup[GetPosition(row - 1, column)].tileType == TileType.Empty) {
                    GameObject cover = Instantiate(trim, obstacleGroup[index].gameObject.transform);
                    cover.transform.localPosition = placementLeft;
                }

                if (row < 2 && obstacleGroup[GetPosition(row + 1, column)].tileType == TileType.Empty) {
                    GameObject cover = Instantiate(trim, obstacleGroup[index].gameObject.transform);
                    cover.transform.localPosition = placementRight;
                }
                // Vertical neighbours are three indices apart; top and bottom trims are the same
                // piece turned 90 degrees and set about one row height apart.
                if (column < flippedOver && obstacleGroup[GetPosition(row, column + 1)].tileType == TileType.Empty) {
                    GameObject cover = Instantiate(trim, obstacleGroup[index].gameObject.transform);
                    cover.transform.localPosition = placementUp;
                    // World rotation is set here, unlike the local position, so the tile's own
                    // rotation is replaced rather than added to.
                    cover.transform.eulerAngles = new Vector3(0, 0, 90);
                }
                if (column > 0 && obstacleGroup[GetPosition(row, column - 1)].tileType == TileType.Empty) {
                    GameObject cover = Instantiate(trim, obstacleGroup[index].gameObject.transform);
                    cover.transform.localPosition = placementDown;
                    cover.transform.eulerAngles = new Vector3(0, 0, 90);
                }
            }
        }

        /// <summary>
        /// Stores each tile's left, right, up and down neighbours on its Tile component, using the
        /// same index layout and bounds as CleanUpHoles.
        /// </summary>
        private void LinkUpTiles(List<Obstacle> obstacleGroup) {
            float flippedOver = Mathf.FloorToInt((obstacleGroup.Count - 1) / 3f);
            for (int index = 0; index < obstacleGroup.Count; index++) {
                (int row, int column) = GetGrid(index);
                Tile component = obstacleGroup[index].gameObject.GetComponent<Tile>();
                if (row > 0) {
                    component.left = obstacleGroup[GetPosition(row - 1, column)];
                }
                if (row < 2) {
                    component.right = obstacleGroup[GetPosition(row + 1, column)];
                }
                if (column < flippedOver) {
                    component.up = obstacleGroup[GetPosition(row, column + 1)];
                }
                if (column > 0) {
                    component.down = obstacleGroup[GetPosition(row, column - 1)];
                }
            }
        }

        /// <summary>
        /// Highlight group shared by the three tiles of a row, cycling through four values.
        /// </summary>
        int drawGroup = 0;

        /// <summary>
        /// Creates one tile prefab in a lane at height startY under the group, sets up any weapon,
        /// ammo or spider on it, mirrors it for back rows and records it in both the group list and
        /// the live list.
        /// </summary>
        private Obstacle SpawnTileType(TileType tileType, Location location, ref List<Obstacle> groupObstacle, bool reverse, Transform obstacleParent) {
            string name = GetObstacleName(tileType, location);
            // Find returns null when no prefab carries the built name.
            GameObject prefab = prefabs.Find(x => x.name == name);
            float positionXOffset = 0;
            if (location == Location.Left) {
                positionXOffset = -2.5f;
            }
            if (location == Location.Right) {
                positionXOffset = 2.5f;
            }
            // Instantiated at world height startY, then parented; Unity keeps the world position
            // when the parent is assigned, and only local x is then set to the lane offset.
            Vector3 position = meshParent.transform.position.WithY(startY);
            GameObject spawned = Instantiate(prefab, position, Quaternion.identity);
            spawned.transform.parent = obstacleParent;
            spawned.transform.localPosition = spawned.transform.localPosition.WithX(positionXOffset);
            DrawHighlight highlight = spawned.GetComponentInChildren<DrawHighlight>();
            // Highlights that do not subscribe on enable are tied to the row's draw group here.
            if (highlight && !highlight.subscribeOnEnable) {
                highlight.id = drawGroup;
                highlight.Subscribe();
            }
            // Lane becomes row and the row index within the group becomes column, matching the
            // GetPosition layout.
            Obstacle obstacle = new Obstacle() {
                row = (int)location,
                column = rowCount,
                gameObject = spawned,
                tileType = tileType
            };
            if (obstacle.gameObject.GetComponentInChildren(out Weapon weapon)) {
                weapon.Init(particleCollisionPlane.transform);
                // Fire frequency is derived from the current training difficulty through Lerp with
                // the bounds 3.5 and 0.75.
                weapon.fireFrequency = TrainingGame.GetInstance<ClimbingProTraining>().difficulty.Lerp(3.5f, 0.75f);
                weapon.backSide = reverse;
                if (weapon.smoke) {
                    var collision = weapon.smoke.collision;
                    collision.enabled = true;
                    collision.type = ParticleSystemCollisionType.Planes;
                    collision.AddPlane(particleCollisionPlane.transform);
                }
            }
            if (obstacle.gameObject.GetComponentInChildren(out Ammo ammo)) {
                ammo.backSide = reverse;
                if (ammo.particleSystem) {
                    var collision = ammo.particleSystem.collision;
                    collision.enabled = true;
                    collision.type = ParticleSystemCollisionType.Planes;
                    collision.AddPlane(particleCollisionPlane.transform);
                }
                if ((ammo as Blades) is
                        { } blades && reverse && blades.screw) {
                    blades.screw.transform.SetScaleZ(blades.screw.transform.localScale.z*-1);
                }
            }
            if (obstacle.gameObject.GetComponentInChildren(out Spider spider)) {
                spider.behind = reverse;
            }
            obstacle.gameObject.AddComponent<Tile>();
            // Back rows negate the tile's z scale, mirroring it to the other face.
            obstacle.gameObject.transform.SetScaleZ(obstacle.gameObject.transform.localScale.z*(reverse?-1:1));
            // The first child is negated as well, so its combined z scale keeps its original sign
            // while the root and other children are mirrored.
            if (obstacle.gameObject.transform.childCount > 0) {
                obstacle.gameObject.transform.GetChild(0).SetScaleZ(obstacle.gameObject.transform.GetChild(0).transform.localScale.z*(reverse?-1:1));
            }
            // Tracked in the live list for cleanup in Update and in the group list for trims and
            // paths.
            spawnedObstacles.Add(obstacle);
            groupObstacle.Add(obstacle);
            return obstacle;
        }

        /// <summary>
        /// Plain record of a spawned tile: row is the lane (0 to 2), column the row index inside
        /// its group, plus its object and kind.
        /// </summary>
        public class Obstacle {
            public int row;
            public int column;
            public GameObject gameObject;
            public TileType tileType;
        }
    }
}
