/*
 * Builds a track of three-lane rows, with lanes at local x -3, 0 and 3. Rows with and without a
 * pendulum alternate, and each is drawn from the segments array. Init sets the row count and the
 * difficulty gates for thin and single-plank bridges, then calls AddSegment once per row. The
 * calls share three fields: the last placed segment, the tracked lane x (-1, 0 or 1) and the z of
 * the next row, which rises 3 per row. IsSuitableSegment filters candidates against that state,
 * and SpawnObject turns each slot's ObjectType into prefab instances and coins.
 */
using System.Linq;
using UnityEngine;
using Mivoza;

public class SwingingBallsObstacle : RunningBeginnerTraining.Obstacle {
    public GameObject pendulumPrefab;
    public GameObject bridgePrefab;
    public GameObject thinBridgePrefab;
    public GameObject singlePlankBridgePrefab;
    public GameObject wideBridgePrefab;
    public GameObject wideBridgeBrokenLeftPrefab;
    public GameObject wideBridgeBrokenRightPrefab;

    public Segment[] segments;

    /// <summary>
    /// Most recently placed row. It is null before the first row, which is why the first row has no
    /// pendulum.
    /// </summary>
    Segment segment;

    int segmentCount = 0;
    
    bool allowThinBridges;
    bool allowSinglePlankBridges;
    /// <summary>
    /// Tracked lane index: -1 left, 0 middle, 1 right. IsSuitableSegment reads it and AddSegment
    /// moves it across wide bridges.
    /// </summary>
    int x = 0;
    int z = 0;

    public override void Init(float difficulty, out float length) {
        // The cast truncates the sum toward zero.
        segmentCount = (int)(4  + ExtensionMethods.Lerp(difficulty, 0, 8) + Random.value.RoundToInt(1));
        // Three per row, matching the z step in AddSegment.
        length = segmentCount * 3;
        // With int arguments the upper bound is excluded, so the starting lane is -1 or 0, never
        // 1.
        x = Random.Range(-1, 1);
        // Thin bridges unlock above 0.33 and single planks above 0.66. IsSuitableSegment checks
        // both flags.
        allowThinBridges = difficulty > 0.33f;
        allowSinglePlankBridges = difficulty > 0.66f;
        for (int i = 0; i < segmentCount; i++) {
            AddSegment();
        }
    }

    void AddSegment() {
        // After a row without a pendulum the next one must contain a pendulum, and after a
        // pendulum row (or at the start) it must not. Together these make the rows alternate. The
        // filter runs before the assignment, so IsSuitableSegment still sees the previous row.
        if (segment is not null && !segment.ContainsPendulum()) {
            segment = segments.Where(s => s.ContainsPendulum()).Where(IsSuitableSegment).Random();
        } else {
            segment = segments.Where(s => !s.ContainsPendulum()).Where(IsSuitableSegment).Random();
        }
        
        var type = ObjectType.Empty;
        // From -1, a WideBridge or WideBridgeBrokenRight in the middle slot moves the lane to 0.
        // From 1, a WideBridge or WideBridgeBrokenLeft in the right slot moves it to 0. From 0, a
        // WideBridge or WideBridgeBrokenLeft in the middle slot moves it to -1, then a WideBridge
        // or WideBridgeBrokenRight in the right slot moves it to 1. The right-slot check runs
        // second, so it wins when both match.
        if (x == -1) {
            type = segment.middle;
            if (type == ObjectType.WideBridge || type == ObjectType.WideBridgeBrokenRight) {
                x = 0;
            }
        } else if (x == 0) {
            type = segment.middle;
            if (type == ObjectType.WideBridge || type == ObjectType.WideBridgeBrokenLeft) {
                x = -1;
            }
            type = segment.right;
            if (type == ObjectType.WideBridge || type == ObjectType.WideBridgeBrokenRight) {
                x = 1;
            }
        } else if (x == 1) {
            type = segment.right;
            if (type == ObjectType.WideBridge || type == ObjectType.WideBridgeBrokenLeft) {
                x = 0;
            }
        }
        
        // The lane index is not used here: all three slots are spawned at -3, 0 and 3.
        SpawnObject(segment.left, -3);
        SpawnObject(segment.middle, 0);
        SpawnObject(segment.right, 3);
        z += 3;
    }

    /// <summary>
    /// The parameter x hides the field. It is the local x position of the slot, not the tracked
    /// lane index.
    /// </summary>
    void SpawnObject(ObjectType objectType, int x) {
        // Each Pendulum value spawns the pendulum without a coin, plus the bridge it names below.
        // Empty spawns nothing.
        if (objectType is ObjectType.Pendulum or ObjectType.PendulumThin or ObjectType.PendulumSinglePlank) {
            CreateSwingPart(pendulumPrefab, x, false);
        }

        if (objectType is ObjectType.Bridge or ObjectType.Pendulum) {
            CreateSwingPart(bridgePrefab, x);
        }

        if (objectType == ObjectType.WideBridge) {
            CreateSwingPart(wideBridgePrefab, x);
        }
        
        if (objectType == ObjectType.WideBridgeBrokenRight) {
            CreateSwingPart(wideBridgeBrokenRightPrefab, x);
        }
        
        if (objectType == ObjectType.WideBridgeBrokenLeft) {
            CreateSwingPart(wideBridgeBrokenLeftPrefab, x);
        }

        if (objectType is ObjectType.ThinBridge or ObjectType.PendulumThin) {
            CreateSwingPart(thinBridgePrefab, x, false);
        }
        
        if (objectType is ObjectType.SinglePlankBridge or ObjectType.PendulumSinglePlank) {
            var plank = Instantiate(singlePlankBridgePrefab, transform, false);
            plank.transform.localPosition = new Vector3(x, 0, z);
            // Mirrors the plank at random by flipping its x scale. Single planks get no coin.
            plank.transform.SetScaleX(Random.value > 0.5f ? 1 : -1);
        }
    }

    void CreateSwingPart(GameObject prefab, int x, bool createCoin = true) {
        var instance = Instantiate(prefab, transform, false);
        instance.transform.localPosition = new Vector3(x, 0, z);
        
        if (createCoin) {
            // The coin is parented to the part, at local (0, 0.5, 1.5).
            TrainingCoin.Create(new Vector3(0, 0.5f, 1.5f), instance.transform);
        }
    }

    bool IsFirstOrLastSegment() {
        // Checks z before AddSegment advances it. The first row is at z 0, and with 5 rows the
        // last is at z 12.
        return z == 0 || z == 3 * (segmentCount - 1);
    }

    
    bool IsSuitableSegment(Segment segment) {
        // A WideBridge in the previous row's middle or right slot, or being on the first or last
        // row, rules out the wide options below. The broken variants also need thin bridges to be
        // allowed.
        var wideAlready = this.segment is not null  && (this.segment.middle == ObjectType.WideBridge || this.segment.right == ObjectType.WideBridge);
        if (IsFirstOrLastSegment()) {
            wideAlready = true;
        }
        // Only slots reachable from the tracked lane are checked: left and middle from -1, middle
        // and right from 0, and right alone from 1.
        if (x == -1) {
            if (segment.left is ObjectType.Bridge or ObjectType.Pendulum) {
                return true;
            }
            if (segment.left is ObjectType.ThinBridge or ObjectType.PendulumThin) {
                if (allowThinBridges) {
                    return true;
                }
            }
            if (segment.left is ObjectType.SinglePlankBridge or ObjectType.PendulumSinglePlank) {
                if (allowSinglePlankBridges) {
                    return true;
                }
            }
            if (segment.middle == ObjectType.WideBridge && !wideAlready) {
                return true;
            }
            if (segment.middle == ObjectType.WideBridgeBrokenRight && !wideAlready && allowThinBridges) {
                return true;
            }
        }
        if (x == 0) {
            if (segment.middle is ObjectType.Bridge or ObjectType.Pendulum) {
                return true;
            }
            if (segment.middle is ObjectType.ThinBridge or ObjectType.PendulumThin) {
                if (allowThinBridges) {
                    return true;
                }
            }
            if (segment.middle is ObjectType.SinglePlankBridge or ObjectType.PendulumSinglePlank) {
                if (allowSinglePlankBridges) {
                    return true;
                }
            }
            if (segment.middle == ObjectType.WideBridge && !wideAlready) {
                return true;
            }
            if (segment.middle == ObjectType.WideBridgeBrokenLeft && !wideAlready && allowThinBridges) {
                return true;
            }
            if (segment.right == ObjectType.WideBridge && !wideAlready) {
                return true;
            }
            if (segment.right == ObjectType.WideBridgeBrokenRight && !wideAlready && allowThinBridges) {
                return true;
            }
        }
        if (x == 1) {
            if (segment.right is ObjectType.Bridge or ObjectType.Pendulum) {
                return true;
            }
            if (segment.right is ObjectType.ThinBridge or ObjectType.PendulumThin) {
                if (allowThinBridges) {
                    return true;
                }
            }
            if (segment.right is ObjectType.SinglePlankBridge or ObjectType.PendulumSinglePlank) {
                if (allowSinglePlankBridges) {
                    return true;
                }
            }
            if (segment.right == ObjectType.WideBridge && !wideAlready) {
                return true;
            }
            if (segment.right == ObjectType.WideBridgeBrokenLeft && !wideAlready && allowThinBridges) {
                return true;
            }
        }

        // No slot matched, so the candidate is dropped.
        return false;
    }

    /// <summary>
    /// Each Pendulum variant means a pendulum over the matching kind of bridge.
    /// </summary>
    public enum ObjectType {
        Empty,
        Bridge,
        ThinBridge,
        WideBridge,
        Pendulum,
        PendulumThin,
        WideBridgeBrokenLeft,
        WideBridgeBrokenRight,
        SinglePlankBridge,
        PendulumSinglePlank
    }

    [System.Serializable]
    public class Segment {
        public ObjectType left;
        public ObjectType middle;
        public ObjectType right;
        
        Color GetColourLeft() {
            return GetColor(left);
        }
        
        Color GetColourMiddle() {
            return GetColor(middle);
        }
        
        Color GetColourRight() {
            return GetColor(right);
        }

        /// <summary>
        /// Empty shows as gray, any pendulum as red, and everything else as white.
        /// </summary>
        Color GetColor(ObjectType objectType) {
            if (objectType is ObjectType.Empty) {
                return Color.gray;
            }
            if (IsPendulum(objectType)) {
                return Color.red;
            }
            return Color.white;
        }

        bool IsPendulum(ObjectType objectType) {
            return objectType == ObjectType.Pendulum || objectType == ObjectType.PendulumThin || objectType == ObjectType.PendulumSinglePlank;
        }

        public bool ContainsPendulum() {
            return IsPendulum(left) || IsPendulum(middle) || IsPendulum(right);
        }
    }
}
