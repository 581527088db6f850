/*
 * Builds a fan-and-bridge obstacle as a column of three-lane segments, 3 units deep, drawn from
 * the authored segments list. A lane index x tracks the walkable path. Each pick must keep a
 * walkable cell in that lane, wide bridges shift the lane, and a segment without a fan is followed
 * by one with a fan. Objects spawn as children at local x -3, 0 or 3 and the running z.
 */
using System.Linq;
using UnityEngine;
using Mivoza;

public class FansObstacle : RunningBeginnerTraining.Obstacle
{
	public enum ObjectType
    {
		Empty = 0,
		Bridge = 1,
		ThinBridge = 2,
		WideBridge = 3,
		FanLeft = 4,
		FanRight = 5
    }

	[System.Serializable]
	public class Segment
    {
		public ObjectType left;
		public ObjectType middle;
		public ObjectType right;
		
		Color GetColourLeft()
        {
			return GetColor(left);
        }

		Color GetColourMiddle()
        {
			return GetColor(middle);
        }

		Color GetColourRight()
        {
			return GetColor(right);
        }

		/// <summary>
		/// Gray for empty, red for either fan, white for any bridge.
		/// </summary>
		Color GetColor(ObjectType objectType)
        {
			if (objectType == ObjectType.Empty)
            {
				return Color.gray;
            }

			if (objectType == ObjectType.FanLeft || objectType == ObjectType.FanRight)
            {
				return Color.red;
            }

			return Color.white;
        }

		bool IsFan(ObjectType objectType)
        {
			return objectType == ObjectType.FanLeft || objectType == ObjectType.FanRight;
        }

		public bool ContainsFan()
        {
			return IsFan(left) || IsFan(middle) || IsFan(right);
        }
    }

	public GameObject fanPrefab;
	public GameObject bridgePrefab;
	public GameObject thinBridgePrefab;
	public GameObject wideBridgePrefab;

	public Segment[] segments;

	Segment segment;
	int segmentCount;

	bool allowThinBridges;


	int x;
	int z;

	public override void Init(float difficulty, out float length)
	{
		// The segment count is 3 plus a difficulty-scaled term plus a rounded random value,
		// truncated to int; each segment adds 3 to length.
		segmentCount = (int)(3 + difficulty.Lerp(0, 8) + UnityEngine.Random.value.RoundToInt());
		length = segmentCount * 3;

		// The int overload excludes the upper bound, so the starting lane is -1 or 0.
		x = UnityEngine.Random.Range(-1, 1);

		// Thin bridges count as walkable only above difficulty 0.5.
		allowThinBridges = difficulty > 0.5f;

		for (int i = 0; i < segmentCount; i++)
        {
			AddSegment();
        }
	}

	void AddSegment()
    {
		// The previous segment had no fan, so only fan segments are candidates. On the first call
		// segment is null, and the pick is drawn from every suitable segment.
		if (segment != null && !segment.ContainsFan())
        {
			segment = segments.Where(s => s.ContainsFan()).Where(IsSuitableSegment).Random();
        }
		else
        {
			segment = segments.Where(IsSuitableSegment).Random();
		}

			

		

        // A middle wide bridge moves x between -1 and 0, and a right wide bridge moves it between
        // 0 and 1. At lane 0, a right wide bridge wins when both are present.
        if (x == -1)
        {
            if (segment.middle == ObjectType.WideBridge)
            {
                x = 0;
            }
        }
		else if (x == 0)
        {
            if (segment.middle == ObjectType.WideBridge)
            {
                x = -1;
            }
            if (segment.right == ObjectType.WideBridge)
            {
                x = 1;
            }
        }
		else if (x == 1)
        {
            if (segment.right == ObjectType.WideBridge)
            {
                x = 0;
            }
        }


		SpawnObject(segment.left, -3);
		SpawnObject(segment.middle, 0);
        SpawnObject(segment.right, 3);

        z += 3;
    }

    private void SpawnObject(ObjectType objectType, int x)
    {
		if (objectType == ObjectType.FanLeft || objectType == ObjectType.FanRight)
        {
			var spawnedFan = Instantiate(fanPrefab, transform, false);
			// FanRight turns +90 degrees about y and FanLeft -90; fans stand 1 up and are centred
			// in the 3-deep segment.
			spawnedFan.transform.eulerAngles = Vector3.up * (objectType == ObjectType.FanRight ? 90 : -90);
			spawnedFan.transform.localPosition = new Vector3(x, 1, z + 1.5f);
        }

		if (objectType == ObjectType.Bridge)
		{
			var spawnedBridge = Instantiate(bridgePrefab, transform, false);
			spawnedBridge.transform.localPosition = new Vector3(x, 0, z);
			TrainingCoin.Create(new Vector3(0, 0.5f, 1), spawnedBridge.transform);
		}

		if (objectType == ObjectType.WideBridge)
        {
			var spawnedBridge = Instantiate(wideBridgePrefab, transform, false);
			spawnedBridge.transform.localPosition = new Vector3(x, 0, z);
			TrainingCoin.Create(new Vector3(0, 0.5f, 1), spawnedBridge.transform);
		}

		if (objectType == ObjectType.ThinBridge)
		{
			var spawnedBridge = Instantiate(thinBridgePrefab, transform, false);
			spawnedBridge.transform.localPosition = new Vector3(x, 0, z);
			TrainingCoin.Create(new Vector3(0, 0.5f, 1), spawnedBridge.transform);
		}
	}

	/// <summary>
	/// While a segment is being chosen, z equals 3 times its index, so with 5 segments this matches
	/// z 0 and 12.
	/// </summary>
	bool IsFirstOrLastSegment()
	{
		return z == 0 || z == 3 * (segmentCount - 1);
	}

    bool IsSuitableSegment(Segment segment)
    {
		// Wide bridges are not accepted right after a segment with a middle or right wide bridge,
		// nor in the first and last segments.
		var hasTwoWideBridges = this.segment != null && (this.segment.middle == ObjectType.WideBridge || this.segment.right == ObjectType.WideBridge);

		if (IsFirstOrLastSegment())
        {
			hasTwoWideBridges = true;
        }

		// Example: at x 1 after a segment with a right wide bridge, a candidate passes only with a
		// right Bridge, or a ThinBridge when thin bridges are allowed.
		if (x == -1)
        {
			if (segment.left == ObjectType.Bridge)
            {
				return true;
            }

			if (segment.left == ObjectType.ThinBridge && allowThinBridges)
            {
				return true;
            }

			if (segment.middle == ObjectType.WideBridge && !hasTwoWideBridges)
            {
				return true;
            }
		}

		if (x == 0)
        {
			if (segment.middle == ObjectType.Bridge)
            {
				return true;
            }

			if (segment.middle == ObjectType.ThinBridge && allowThinBridges)
            {
				return true;
            }

			if (segment.middle == ObjectType.WideBridge && !hasTwoWideBridges)
            {
				return true;
            }

			if (segment.right == ObjectType.WideBridge && !hasTwoWideBridges)
            {
				return true;
            }
		}

		if (x == 1)
        {
			if (segment.right == ObjectType.Bridge)
            {
				return true;
            }

			if (segment.right == ObjectType.ThinBridge && allowThinBridges)
            {
				return true;
            }

			if (segment.right == ObjectType.WideBridge && !hasTwoWideBridges)
            {
				return true;
            }
		}






		return false;

    }

}
