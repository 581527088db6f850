/*
 * Builds the track ahead of the duck one section at a time. Each LoadFlumeGroup call creates a
 * container holding a chain of flume pieces, and may add a parallel side chain to the left, boost
 * pieces, rings and trees underneath. Start lays down three sections. After that, the duck calls
 * LoadFlumeGroup, and PopFlumeGroup for the section it just left, each time it passes a section's
 * end. Every new section begins after a sloping gap, and the midpoint of each gap is stored so
 * Update can move one prize chest platform into the next gap ahead of the duck.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Mivoza;

public class FlumeLoader : MonoBehaviour
{
	
	public static FlumeLoader instance;

	public float treeDensity;
	public float minDistanceBetweenTrees;
	public GameObject ringPrefab;
	
	public List<GameObject> regularFlumes;
	public List<GameObject> largeFlumes;
	public List<GameObject> boostFlumes;
	public List<GameObject> goldFlumes;
	public List<GameObject> treePrefabs;
	public GameObject chestPlatform;
	public PrizeChest prizeChest;

	/// <summary>
	/// These are the pools a section's centre chain may draw from; largeFlumes joins regularFlumes
	/// only from game level 1.
	/// </summary>
	private List<List<GameObject>> flumeGroups; // list of lists!
	
	/// <summary>
	/// Holds the live groups in load order. A section with a side chain adds its side group just
	/// before its centre group, and the ^2 and ^3 indexing below relies on that order.
	/// </summary>
	private List<FlumeGroup> loadedFlumeGroups;
	
	private float treesUntilZ; // once we load a new flume group, we'll know how deep we need to load trees
	
	public bool hasPassedFirstGroup;
	
	private bool canPop;
	private bool lastGroupHasSide;
	/// <summary>
	/// This is the end joint of the previous section's last-added-but-one group: the side group
	/// when that section had one, otherwise its centre group. It serves as one end of the next
	/// gap's chest location.
	/// </summary>
	private Vector3 previousEndPoint;
	
	/// <summary>
	/// The duck must pass this z plus 20 before the chest platform is moved to the next gap.
	/// </summary>
	private float chestDistance = 50;
	private bool chestTriggered;
	private List<Vector3> chestLocations = new();

	private JumpingProDuck duck => JumpingProDuck.instance;

	private void Awake()
	{
		instance = this;
		treesUntilZ = 0;
		canPop = true;
		
		
		flumeGroups = new List<List<GameObject>> { regularFlumes };
		if (TrainingGame.instance.gameLevel >= 1)
			flumeGroups.Add(largeFlumes);
		
		prizeChest.clampUi = false;
		// Rolling here means the chest already holds a prize before the duck first reaches it.
		prizeChest.Init(prizeChest.ProDropTable().Roll());
	}

	private void Update()
	{
		// Locations are only added from the second LoadFlumeGroup call on, because the first
		// section has no gap before it.
		if(chestLocations.Count == 0)
		{
			print("no chest locations!");
			return;
		}
		if (duck.rb.position.z > chestDistance + 20)
		{
			// Picks the stored gap midpoint nearest the duck among those beyond chestDistance.
			// With chestDistance at 50, this happens once the duck passes z 70.
			chestPlatform.transform.position = chestLocations.Where(c => c.z > chestDistance).OrderBy(c => (c - duck.rb.position).sqrMagnitude).First();
			chestDistance = chestPlatform.transform.position.z;
		}
		// Fires once the duck is within 12 units before the chest; chestTriggered keeps it from
		// retriggering until the opened chest is filled again.
		if (duck.rb.position.z > chestPlatform.transform.position.z - 12 && !prizeChest.opened && !chestTriggered && chestPlatform.transform.position.z > duck.rb.position.z)
		{
			chestTriggered = true;
			// The extra 30 keeps the relocation above from firing again until the duck is 50 past
			// this chest.
			chestDistance += 30;
			Co.Animate(0.1f, f =>
				{
					Time.timeScale = f.Lerp(1, 0.25f);
					Time.fixedDeltaTime = f.Lerp(0.02f, 0.005f);
				}).Then(() => prizeChest.Open(2.5f))
				.Wait(0.5f)
				.Animate(0.1f, f =>
				{
					Time.timeScale = f.Lerp(0.25f, 1);
					Time.fixedDeltaTime = f.Lerp(0.005f, 0.02f);
				}).Wait(1).Then(() =>
				{
					prizeChest.Init(prizeChest.ProDropTable().Roll());
					chestTriggered = false;
				});
		}
	}

	void Start()
	{
		loadedFlumeGroups = new List<FlumeGroup>();
		
		for(int i = 0; i < 3; i++)
			LoadFlumeGroup();
		
	}
	
	public void PopFlumeGroup(FlumeGroup flumeGroup)
	{
		// Calls within 0.1 s of an accepted one are ignored, so repeated requests for the same
		// group pop it only once.
		if (!canPop)
			return;
		canPop = false;
		Co.Wait(0.1f)
			.Then(() => canPop = true);

		Co.Wait(1)
			.Then(() =>
			{
				// Destroying the container removes the centre group, its side group, the rings and
				// the trees together. The one-second delay keeps the group alive while the duck
				// jumps off it.
				Destroy(flumeGroup.transform.parent.gameObject);
			})
			.Wait(0.1f)
			.Then(() => loadedFlumeGroups = loadedFlumeGroups.Where(fg => fg != null && fg.gameObject.activeSelf).ToList());
	}
	
	private void OnDrawGizmos()
	{
		Gizmos.color = Color.yellow;
		foreach (var c in chestLocations)
		{
			Gizmos.DrawWireSphere(c, 10);
		}
	}

	public void LoadFlumeGroup()
	{
		int groupIndex = Random.Range(0, flumeGroups.Count);
		if (loadedFlumeGroups.Count == 0)
			groupIndex = 0;
		var group = flumeGroups[groupIndex];
		
		var container = Instantiate(new GameObject("Flume Section " + loadedFlumeGroups.Count), transform);
		// The sideways range is narrower after a section with a side chain, since that container
		// was already shifted.
		float xPos = lastGroupHasSide ? Random.Range(-2f, 2f) : Random.Range(-4f, 4f);
		
		if(loadedFlumeGroups.Count > 0)
		{
			int distance = 20;

			// The gap is 20 long, or 35 when the newest group ends in a jump flume.
			if (loadedFlumeGroups[^1].GetFlumes()[^1].jumpAtEnd)
				distance = 35;
			
			// The section starts past the end of whichever group reaches furthest, dropped by
			// distance × tan 30° so the gap slopes down at 30°. For example, 20 forward gives
			// about 11.5 down and 35 forward about 20.2 down.
			var startPoint = loadedFlumeGroups.OrderByDescending(fg => fg.GetFlumes()[^1].startJoint.z).First().GetFlumes()[^1].endJoint +
			                 Vector3.forward * distance + Vector3.down * (distance * Mathf.Tan(30 * Mathf.Deg2Rad)) +
			                 Vector3.right * xPos;
			Debug.Log($"start point: {startPoint}");
			container.transform.position = startPoint;
			chestLocations.Add((previousEndPoint + startPoint) / 2);
		}
		
		// Boosts appear from the third section on, at level 2 and above: a 1 in 2 chance at level
		// 2 and 1 in 4 higher up.
		bool shouldAddBoost = TrainingGame.instance.gameLevel >= 2 && loadedFlumeGroups.Count >= 2 && Random.Range(0, TrainingGame.instance.gameLevel == 2 ? 2 : 4) == 0;
		
		var flumeGroup = Instantiate(new GameObject("Flume Group"), container.transform).AddComponent<FlumeGroup>();
		
		// The integer overload excludes the upper bound, so a chain has 3 to 6 pieces.
		int flumeCount = Random.Range(3, 7);

		for (int i = 0; i < flumeCount; i++)
		{
			var obj = group[Random.Range(0, group.Count)];
			if (i == 0)
			{
				while (!obj.GetComponent<Flume>().canStartGroup)
				{
					obj = group[Random.Range(0, group.Count)];
				}
			}
			var flumeObj = Instantiate(obj, flumeGroup.transform);
			
			var flume = flumeObj.GetComponent<Flume>();
			
			flume.Init();
			
			if (i > 0)
				flumeObj.transform.position = flumeGroup.GetFlumes()[^1].endJoint - flume.startJointLocal;
			
			flumeGroup.AddFlume(flume);
		}

		float centreEndPoint = flumeGroup.GetFlumes()[^1].endJoint.z;
		
		// A side chain needs at least two groups already loaded, and then has a 1 in 2 chance.
		bool hasSide = Random.Range(0, 2) > 0 && loadedFlumeGroups.Count > 1;

		// This group is created every time and stays empty when there is no side chain.
		var sideFlumeGroup = Instantiate(new GameObject("Side Flume Group"), container.transform).AddComponent<FlumeGroup>();

		if (hasSide)
		{
			if(TrainingGame.instance.gameLevel >= 4 && Random.Range(0,2) == 0)
				group = goldFlumes;
			
			var xStart = flumeGroup.GetFlumes().Select(f => f.startJoint.x).ToList();
			xStart.AddRange(flumeGroup.GetFlumes().Select(f => f.endJoint.x));
			// Side pieces must keep both joints at least 10 left of the leftmost centre joint, and
			// the first piece is placed 5 beyond that line.
			float xThreshold = xStart.Min() - 10;
			
			
			for (int i = 0; i < flumeCount; i++)
			{
				float sideFlumeLength = sideFlumeGroup.GetLength();
				var obj = group[Random.Range(0, group.Count)];
				
				if (i == 0)
				{
					while (!obj.GetComponent<Flume>().canStartGroup)
					{
						obj = group[Random.Range(0, group.Count)];
					}
				}
				var flumeObj = Instantiate(obj, sideFlumeGroup.transform);
				
				if (i == 0)
					flumeObj.transform.position = flumeObj.transform.position.WithX(xThreshold - 5);
				if (i > 0)
					flumeObj.transform.position =
						sideFlumeGroup.GetFlumes()[^1].endJoint - flumeObj.GetComponent<Flume>().startJointLocal;

				// Any piece crossing the line is destroyed and re-rolled, then placed by the same
				// rules.
				while ((flumeObj.GetComponent<Flume>().startJoint.x > xThreshold ||
				       flumeObj.GetComponent<Flume>().endJoint.x > xThreshold))
				{
					Destroy(flumeObj);
					obj = group[Random.Range(0, group.Count)];
					if (i == 0)
					{
						while (!obj.GetComponent<Flume>().canStartGroup)
							obj = group[Random.Range(0, group.Count)];
					}
					flumeObj = Instantiate(obj, container.transform);
					if (i == 0)
						flumeObj.transform.position = flumeObj.transform.position.WithX(xThreshold - 5);
					if (i > 0)
						flumeObj.transform.position =
							sideFlumeGroup.GetFlumes()[^1].endJoint - flumeObj.GetComponent<Flume>().startJointLocal;
				}
				
				var flume = flumeObj.GetComponent<Flume>();
			
				flume.Init();
				
				
				sideFlumeGroup.AddFlume(flume);
				// The side chain stops once it is as long as the centre chain, then drops its last
				// piece if that leaves the lengths closer. For example, with a centre of 100 and a
				// side of 90 before and 115 after, the overshoot of 15 beats the shortfall of 10,
				// so the piece is removed.
				if (sideFlumeGroup.GetLength() >= flumeGroup.GetLength())
				{
					i = flumeCount;
					if (sideFlumeGroup.GetLength() - flumeGroup.GetLength() > flumeGroup.GetLength() - sideFlumeLength)
						sideFlumeGroup.RemoveLast();
				}
			}
			
			container.transform.position += Vector3.right * 5;
			// Trees must reach whichever chain ends furthest.
			if (sideFlumeGroup.GetFlumes()[^1].endJoint.z > centreEndPoint)
				centreEndPoint = sideFlumeGroup.GetFlumes()[^1].endJoint.z;
			
			loadedFlumeGroups.Add(sideFlumeGroup);
		}
		
		// The centre group goes in last, so loadedFlumeGroups[^1] is always the newest centre
		// group.
		loadedFlumeGroups.Add(flumeGroup);

		if (lastGroupHasSide)
		{
			//we offset the container by 10 to make up the transition
			container.transform.position += Vector3.left * 10;
		}
		
		lastGroupHasSide = hasSide;

		if (shouldAddBoost)
		{
			var boostFlumeObj = Instantiate(boostFlumes[0], flumeGroup.transform);
					
			var boostFlume = boostFlumeObj.GetComponent<Flume>();
			
			boostFlume.Init();
				
			// The boost is appended to the chain's end, so the next section's gap starts after it.
			boostFlumeObj.transform.position = flumeGroup.GetFlumes()[^1].transform.position + flumeGroup.GetFlumes()[^1].endJointLocal - boostFlume.startJointLocal;
				
			flumeGroup.AddFlume(boostFlume);

			if (hasSide)
			{
				var sideBoostFlumeObj = Instantiate(boostFlumes[0], sideFlumeGroup.transform);
					
				var sideBoostFlume = sideBoostFlumeObj.GetComponent<Flume>();
			
				sideBoostFlume.Init();
				
				sideBoostFlumeObj.transform.position = sideFlumeGroup.GetFlumes()[^1].transform.position + sideFlumeGroup.GetFlumes()[^1].endJointLocal - sideBoostFlume.startJointLocal;
				
				sideFlumeGroup.AddFlume(sideBoostFlume);
			}
		}

		// The angle is a whole number of degrees from 0 to 4, turned toward the side the section
		// was offset to; Mathf.Sign gives 1 for zero.
		float angle = Random.Range(0, 5) * Mathf.Sign(xPos);
		
		//rotate the whole thing by a few degrees
		if(loadedFlumeGroups.Count != 0)
		{
			container.transform.Rotate(Vector3.up, angle);
			previousEndPoint = loadedFlumeGroups[^(hasSide ? 2 : 1)].GetFlumes()[^1].endJoint;
		}

		// Rings appear from level 3 with a 1 in 2 chance, and only when the previous centre group
		// did not end in a jump. The index skips this call's one or two groups to reach that
		// previous centre group.
		bool ringLogic = loadedFlumeGroups.Count > 1 && TrainingGame.instance.gameLevel >= 3 && !loadedFlumeGroups[^(hasSide ? 3 : 2)].GetFlumes()[^1].jumpAtEnd && Random.Range(0, 2) == 0;

		if (ringLogic)
		{
			var previousEndPos = loadedFlumeGroups[^(hasSide ? 3 : 2)].GetFlumes()[^1].endJoint;
			var currentStartPos = flumeGroup.GetFlumes()[0].startJoint;
			
			foreach (float f in new[] { 0.3f, 0.6f })
			{
				var ring = Instantiate(ringPrefab, container.transform);
				int ySize = f == 0.3f ? 4 : 5;
				// The two rings sit 30% and 60% of the way across the gap, raised 4 and 5 units
				// along (0, sin 60°, cos 60°).
				ring.transform.position = Vector3.Lerp(previousEndPos, currentStartPos, f) + new Vector3(0, Mathf.Sin(60 * Mathf.Deg2Rad), Mathf.Cos(60 * Mathf.Deg2Rad)) * ySize;
				// (int)(f*5) - 1 gives 0 for 0.3 and 2 for 0.6, so the two rings get different
				// materials.
				ring.GetComponent<JumpingProRing>().Init((int)(f * 5) - 1);
			}
		}
		
		//load trees
		LoadTrees(container.transform, centreEndPoint, flumeGroup.GetFlumes()[0].startJoint.y - 18, flumeGroup.GetFlumes()[^1].endJoint.y - 18, flumeGroup.GetFlumes()[0].startJoint.x);

	}
	
	/// <summary>
	/// Fills the z range from treesUntilZ to endZ with treeDensity × 100 trees per unit: a density
	/// of 0.01 over 80 units gives 80 trees, and a negative span gives none. Each tree takes one
	/// random fraction along the range, which sets both its z and its y, so trees follow the slope
	/// from startY to endY. Its x is an integer offset from -50 to 49 around xCentre.
	/// </summary>
	private void LoadTrees(Transform parent, float endZ, float startY, float endY, float xCentre)
	{
		var treePositions = new List<Vector3>();
		int treeCount = Mathf.FloorToInt(treeDensity * 100 * (endZ - treesUntilZ));
		for (int i = 0; i < treeCount; i++)
		{
			//check point is not too close to other trees
			int attempts = 1;
			float z = Random.Range(0f, 1f);
			float zValue = z.Lerp(treesUntilZ, endZ);
			float yValue = z.Lerp(startY, endY);
			var treePosition = new Vector3(xCentre + Random.Range(-50, 50), yValue, zValue);
			// Only x is re-rolled, and spacing is checked only against trees placed in this call.
			while (treePositions.Any(pos => Vector3.Distance(pos, treePosition) < minDistanceBetweenTrees))
			{
				//generate new position
				treePosition = new Vector3(xCentre + Random.Range(-50, 50), yValue, zValue);
				attempts++;
				// After nine re-rolls the rest of the batch is abandoned, but treesUntilZ still
				// advances so the next batch does not cover this stretch again.
				if (attempts >= 10)
				{
					//we've tried 10 times, give up
					treesUntilZ = endZ;
					return;
				}
			}
			
			var tree = Instantiate(treePrefabs.Random(), parent);
			tree.transform.position = treePosition;
			tree.transform.Rotate(Vector3.up * Random.Range(0.0f, 180f));
			treePositions.Add(treePosition);
		}
		treesUntilZ = endZ;
	}
}
