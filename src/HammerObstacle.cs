/*
 * Builds a hammer corridor of three-lane segments, 2 units deep, alternating segments with and
 * without hammers. A lane index x tracks the open path; each candidate must leave that lane Empty,
 * and Empty neighbours let x drift. Walls and hammers spawn as children at local x -2, 0 or 2,
 * with border walls at -4 and 4. Every wall and hammer cell is recorded, so once all segments
 * exist UpdateWallGraphics can hide wall faces that touch another wall or hammer.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Mivoza;

public class HammerObstacle : RunningBeginnerTraining.Obstacle
{
	public enum ObjectType
	{
		Empty = 0,
		Wall = 1,
		HammerLeft = 2,
		HammerRight = 3,
		InvisibleBlock = 4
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

		Color GetColor(ObjectType objectType)
        {
			if (objectType == ObjectType.Empty)
            {
				return Color.gray;
            }

			if (objectType == ObjectType.HammerRight || objectType == ObjectType.HammerLeft)
            {
				return Color.red;
            }

			return Color.white;
        }

		bool IsHammer(ObjectType objectType)
        {
			return objectType == ObjectType.HammerLeft || objectType == ObjectType.HammerRight;
        }

		public bool ContainsHammer()
        {
			return IsHammer(left) || IsHammer(middle) || IsHammer(right);
        }
    }

	public GameObject wallPrefab;
	public GameObject hammerPrefab;
	public GameObject segmentPrefab;

	public Segment[] segments;

	Segment segment;
	int segmentCount;

	int x;
	int z;
	float difficulty;

	/// <summary>
	/// Both lists are filled while segments are created and are read by the face checks in
	/// UpdateWallGraphics, so that call must come after the loop.
	/// </summary>
	List<Transform> walls = new List<Transform>();
	List<Vector3> hammerPositions = new List<Vector3>();

	public AudioClip hitSound;

	public Texture2D closedDuckEyes;

	public AnimationCurve hammerCurve;

    public override void Init(float difficulty, out float length)
	{
		this.difficulty = difficulty;
		// The segment count is 3 plus a difficulty-scaled term plus a rounded random value,
		// truncated to int; each segment is 2 deep.
		segmentCount = (int)(3 + difficulty.Lerp(0, 8) + UnityEngine.Random.value.RoundToInt());
		length = segmentCount * 2;

		// Range(-1, 2) on ints gives -1, 0 or 1.
		x = UnityEngine.Random.Range(-1, 2);

        for (int i = 0; i < segmentCount; i++)
        {
			AddSegment();
			
		}

		UpdateWallGraphics();
	}

	void UpdateWallGraphics()
    {
		foreach (Transform wall in walls)
        {
			// Children 0 to 3 are tested against neighbours two units away at +z, +x, -z and -x,
			// matching the cell spacing.
			var faceSouth = wall.GetChild(0);
			var faceEast = wall.GetChild(1);
			var faceNorth = wall.GetChild(2);
			var faceWest = wall.GetChild(3);

			faceSouth.gameObject.SetActive(!WallOrHammerExists(wall, Vector3.forward * 2));
			faceEast.gameObject.SetActive(!WallOrHammerExists(wall, Vector3.right * 2));
			faceNorth.gameObject.SetActive(!WallOrHammerExists(wall, Vector3.back * 2));
			faceWest.gameObject.SetActive(!WallOrHammerExists(wall, Vector3.left * 2));

            // Faces on the outer side of the border walls at ±4 are always hidden.
            if (wall.localPosition.x > 3)
            {
				faceEast.gameObject.Deactivate();
            }
            if (wall.localPosition.x < -3)
            {
				faceWest.gameObject.Deactivate();
            }
		}
    }

	bool WallOrHammerExists(Transform currentWall, Vector3 offset)
    {
		return WallExists(currentWall, offset) || HammerExists(currentWall, offset);
    }

    bool WallExists(Transform currentWall, Vector3 offset)
	{
		return walls.Any(w => IsSamePosition(currentWall.localPosition + offset, w.localPosition));
	}

    bool HammerExists(Transform currentWall, Vector3 offset)
	{
		return hammerPositions.Any(w => IsSamePosition(currentWall.localPosition + offset, w));
	}

    /// <summary>
    /// Positions within 0.5 of each other count as the same cell, which absorbs float drift.
    /// </summary>
    bool IsSamePosition(Vector3 position1, Vector3 position2)
    {
		return Vector3.Distance(position1, position2) < 0.5f;
    }

	void UpdateCollision(Swing swing)
    {
		// The game ends only when the player is hit while the swing's speed is positive; the
		// duck's physics, billboarding and movement are then frozen.
		swing.GetComponent<Rigidbody>().OnCollisionEnter((otherCollision) => 
		{
			if (otherCollision.gameObject.CompareTag("Player") && swing.speed > 0)
            {
				TrainingGame.instance.GameOver(0.5f);
                DuckMovement.instance.rigidbody.isKinematic = true;
				DuckMovement.instance.GetComponentInChildren<Avatar>().turnOffBillboarding = true;
                DuckMovement.instance.disabledMovement = true;
            }
        });

	}
	
	private void AddSegment()
    {
		// A segment without a hammer forces a hammer segment next; otherwise, including the first
		// call, a hammer-free one is picked.
		if (segment != null && !segment.ContainsHammer())
        {
			segment = segments.Where(s => s.ContainsHammer()).Where(IsSuitableSegment).Random();
        }
		else
        {
			segment = segments.Where(s => !s.ContainsHammer()).Where(IsSuitableSegment).Random();
        }

		

        if (x == -1)
        {
			if (segment.middle == ObjectType.Empty)
            {
				x = 0;
            }
        }
		else if (x == 0)
        {
			// Both checks run at lane 0, so an Empty right cell wins over an Empty left one.
			if (segment.left == ObjectType.Empty)
            {
				x = -1;
            }
			if (segment.right == ObjectType.Empty)
            {
				x = 1;
            }
		}
		else if (x == 1)
        {
			if (segment.middle == ObjectType.Empty)
            {
				x = 0;
            }
		}


		SpawnObject(segment.left, -2);
		SpawnObject(segment.middle, 0);
        SpawnObject(segment.right, 2);

        // A HammerRight in the left lane records the cell at -4, and a HammerLeft in the right
        // lane records 4, so the border wall at that cell is left out.
        if (segment.left != ObjectType.HammerRight)
        {
			CreateWall(-4);
        }
		if (segment.right != ObjectType.HammerLeft)
        {
			CreateWall(4);
        }

		var spawnedSegment = Instantiate(segmentPrefab, transform, false);
		spawnedSegment.transform.localPosition = new Vector3(x, 0, z);

		z += 2;
    }

	private void SpawnObject(ObjectType objectType, int x)
    {
		if (objectType == ObjectType.HammerLeft || objectType == ObjectType.HammerRight)
        {
			CreateHammer(objectType, x);
		}

		if (objectType == ObjectType.Wall)
        {
			CreateWall(x);
		}
	}

    private void CreateHammer(ObjectType objectType, int x)
    {
		var spawnedHammer = Instantiate(hammerPrefab, transform, false);
		spawnedHammer.transform.eulerAngles = Vector3.up * (objectType == ObjectType.HammerLeft ? 0 : 180);
		// A HammerLeft faces 0 degrees and sits 1 to the right of its cell; a HammerRight faces
		// 180 and sits 1 to the left. Both sit mid-segment at z+1.
		spawnedHammer.transform.localPosition = new Vector3(x + (objectType == ObjectType.HammerLeft ? 1 : -1), 0, z + 1);

		// The hammer blocks its own cell and the cell 2 across in its swing direction; these cells
		// feed the wall-face checks.
		hammerPositions.Add(new Vector3(x, 0, z));
		hammerPositions.Add(new Vector3(x + (objectType == ObjectType.HammerLeft ? 2 : -2), 0, z));


		TrainingCoin.Create(new Vector3(-3, 0.5f, 0), spawnedHammer.transform);


		spawnedHammer.GetComponent<HammerObject>().Init(difficulty);
	}

	private void CreateWall(int x)
    {
		var wall = Instantiate(wallPrefab, transform, false);
		wall.transform.localPosition = new Vector3(x, 0, z);

		walls.Add(wall.transform);
	}

	bool IsFirstOrLastSegment()
    {
		// With 5 segments this matches z 0 and 8, the values z holds while the first and last
		// segments are picked.
		return z == 0 || z == 2 * (segmentCount - 1);

    }

    bool IsSuitableSegment(Segment segment)
    {
		// The pick is restricted when the previous segment had more than one Empty cell, and
		// always in the first and last segments.
		var hasTwoHammers = this.segment != null && new[] {this.segment.left, this.segment.middle, this.segment.right}.Count(t => t == ObjectType.Empty) > 1;

        if (IsFirstOrLastSegment())
        {
			hasTwoHammers = true;
        }

        // Example: at x 0 with the restriction on, the candidate needs an Empty middle with both
        // left and right filled; without it, any Empty middle passes.
        if (x == -1)
        {
			if (segment.left == ObjectType.Empty)
            {
				return !hasTwoHammers || segment.middle != ObjectType.Empty;
            }
		}

		if (x == 0)
        {
			if (segment.middle == ObjectType.Empty)
            {
				return !hasTwoHammers || (segment.left != ObjectType.Empty && segment.right != ObjectType.Empty);
			}
		}

		if (x == 1)
        {
			if (segment.right == ObjectType.Empty)
            {
				return !hasTwoHammers || segment.middle != ObjectType.Empty;
			}
		}

		return false;

    }


}
