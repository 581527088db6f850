/*
 * A construction placeholder spawned at a FlockObject's position: Create instantiates the prefab,
 * and Init picks a mesh, sizes the collider and loads the current level's build time. After
 * ConstructionStarted sets constructing, Update advances buildTimer only while the assigned duck
 * is in the Building state, scales it by the hammer upgrade grade, saves the flock object and
 * refreshes the UI timer each frame. When the timer passes the build time, ConstructionFinished
 * notifies the flock object and deactivates the site. Clicking offers Demolish, which queues a
 * confirmation popup that either undoes a training-centre upgrade or refunds and deletes the
 * building.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Mivoza;
using Random = UnityEngine.Random;

public class BuildingSite : FlockInteractable
{
	public BoxCollider boxCollider;
	
	private UITimer uiTimer;
	private float buildTimer;
	private float buildingSiteTime;
	private FlockObject flockObject;
	private bool constructing;

	private Vector2Int size;
	
	[Serializable]
	public class ConstructionMesh
	{
		public Vector2Int size;
		
		public Mesh mesh;
	}
	
	public ConstructionMesh[] constructionMeshes;
	public MeshFilter meshFilter;

	public GridPosition[] GetGridPositions(AIGrid currentGrid)
	{
		// These are the grid cells just outside the left and right edges, at half the width plus
		// half a cell from the centre; for example, width 4 gives 2.5 units either side.
		var xPositions = currentGrid.FindClosestGridPosition(transform.position + Vector3.left * (size.x / 2f+0.5f));
		var xPositions2 = currentGrid.FindClosestGridPosition(transform.position + Vector3.right * (size.x / 2f+0.5f));

		return new[] {xPositions, xPositions2};
	}
	
	public DuckAI buildingSiteDuck { get; set; }

	public void Init(FlockObject flockObject, Vector2Int size)
	{
		meshFilter.mesh = FindBuildingSite(size).mesh;
		
		this.size = size;
		this.flockObject = flockObject;

		boxCollider.size = new Vector3(size.x, boxCollider.size.y, size.y);
		LoadBuildTimer();
	}

	public ConstructionMesh FindBuildingSite(Vector2Int size, bool mustBeSmaller = true)
	{
		// An exact size match wins. Otherwise the nearest mesh by size distance is taken among
		// those no larger on both axes, and if none fits, a second call with mustBeSmaller false
		// takes the nearest of any size. For example, a 3x3 request with meshes 2x2 and 4x4 gets
		// 2x2, since both are about 1.41 away but only 2x2 fits.
		var building = constructionMeshes.ToList().Find(c => c.size.Equals(size));
		
		if (building == null)
		{
			var smallest = 999f;
			foreach (var constructionMesh in constructionMeshes)
			{
				var distance = Vector2.Distance(constructionMesh.size, size);
				bool isValid = constructionMesh.size.x <= size.x && constructionMesh.size.y <= size.y;
				if (distance < smallest)
				{
					if (mustBeSmaller ? isValid : true)
					{
						smallest = distance;
						building = constructionMesh;
						Debug.Log($"FOUND SMALLER {constructionMesh.size} | mesh {size}");
					}
				}
			}
		}

		if (building == null && mustBeSmaller)
		{
			return FindBuildingSite(size, false);
		}

		return building;
	}
	public static BuildingSite Create(FlockObject flockObject, Vector2Int size)
	{
		var spawned = ResourcesCache.Instantiate("Building Site");
		spawned.transform.position = flockObject.transform.position;
		var buildingSite = spawned.GetComponent<BuildingSite>();
		buildingSite.Init(flockObject, size);
		return buildingSite;
	}

	private void Awake()
	{
		uiTimer = GetComponentInChildren<UITimer>(true);
	}

	/// <summary>
	/// This needs flockObject, so Init assigns it first. GetLevel(true) is read as one-based, so
	/// level 1 reads itemLevels[0].
	/// </summary>
	public void LoadBuildTimer() => 
		buildingSiteTime = flockObject.linkedFlockData.itemLevels[(flockObject.GetLevel(true) - 1)].GetBuildTime();

	private void Update()
	{
		if (constructing)
		{
			// Progress stalls at multiplier 0 whenever no duck is assigned or the duck is in any
			// state other than Building.
			float buildingSiteMultiplier =
				buildingSiteDuck && buildingSiteDuck.state == DuckAI.State.Building ? 1 : 0;

			var grade = SaveData.profile.theFlock.GetAbstractUpgrade(AbstractUpgrade.UpgradeType.Hammer).grade;

			// For example, with Gold a 60 s build worked on continuously finishes after 40 s of
			// real time.
			var hammerMultiplier = grade switch
			{
				AbstractUpgrade.UpgradeGrade.Rusty => 1f,
				AbstractUpgrade.UpgradeGrade.Hardwood => 1.25f,
				AbstractUpgrade.UpgradeGrade.Gold => 1.5f,
				_ => 1f
			};
			
			buildTimer += Time.deltaTime * buildingSiteMultiplier * hammerMultiplier;
			var timerRemaining = buildingSiteTime - buildTimer;
			// This splits the remaining seconds; 3725 s gives 1 h, 2 m, 5 s. Seconds is held at a
			// minimum of 1, so the display never drops below 01s before finishing.
			var hours  = Mathf.Floor(timerRemaining / 3600);
			var minutes = Mathf.Floor((timerRemaining - (3600 * hours))/60);
			var seconds = Mathf.Max(timerRemaining - (3600 * hours) - (60 * minutes), 1);
			var percentageComplete = buildTimer / buildingSiteTime;
			flockObject.SaveFlockObject();
			if (hours > 0)
			{
				uiTimer.UpdateTimer($"{hours:00}h {minutes:00}m {seconds:00}s",
					percentageComplete);
			}
			else if (minutes > 0)
			{
				uiTimer.UpdateTimer($"{minutes:00}m {seconds:00}s",
					percentageComplete);
			}
			else
			{
				uiTimer.UpdateTimer($"{seconds:00}s",
					percentageComplete);
			}
			
			// The timer is reset after finishing, so a later ConstructionStarted counts from zero
			// again.
			if (buildTimer > buildingSiteTime)
			{
				ConstructionFinished();
				buildTimer = 0;

			}
		}
	}

	public List<Material> GetMaterials()
	{
		return GetComponentInChildren<Renderer>(true).materials.Where(x => x.HasColor("_Color")).ToList();
	}

	private void ConstructionFinished()
	{
		constructing = false;
		MouseExit();
		
		flockObject.ConstructionFinished();
		if (buildingSiteDuck && buildingSiteDuck.taskManager.currentTask.wasDirected)
		{
			buildingSiteDuck.movement.StartMoving(false);
		}
		gameObject.Deactivate();
	}

	public void ConstructionStarted()
	{
		// With a zero or negative build time, constructing stays false, so Update never runs the
		// timer and flockObject is not told that construction started.
		if (buildingSiteTime <= 0f) return;
		constructing = true;
		flockObject.ConstructionStarted();
	}


	public GridPosition[] GetBuildingSitePositions(AIGrid currentGrid)
	{
		return GetGridPositions(currentGrid);
	}
	
	public void AssignDuckToBuild(DuckAI duck)
	{
		// A duck is only taken while constructing; otherwise the call does nothing and
		// buildingSiteDuck keeps its old value.
		if (constructing)
		{
			duck.GetComponent<DuckAI>().LookAt(this.gameObject.transform.position);
			buildingSiteDuck = duck;
		}
	}

	public bool IsBuildingSiteActive()
	{
		return constructing;
	}

	public float GetBuildTimer()
	{
		return buildTimer;
	}

	public bool IsBuildTimerActive()
	{
		// This has a side effect: a timer within 0.8 s of the build time is reset to 0. The result
		// is true only when the timer is exactly 0.
		if (buildTimer >= buildingSiteTime - 0.8f) buildTimer = 0;
		return buildTimer == 0f;
	}

	/// <summary>
	/// This converts a remaining time into elapsed time against the level's build time; a 100 s
	/// build with 30 s left sets buildTimer to 70.
	/// </summary>
	public void SetBuildTimer(float buildTimeRemaining) => buildTimer = flockObject.linkedFlockData.itemLevels[(flockObject.GetLevel(true) - 1)].GetBuildTime() - buildTimeRemaining;

	public float BuildTimeRemaining() => (buildingSiteTime - buildTimer).Clamp(0, buildingSiteTime);
	
	
	#region Nessitites

	public override void MouseEnter()
	{
		// No highlight is shown in construction mode, but MouseExit still removes one
		// unconditionally.
		if (TheFlockManager.instance.state == TheFlockManager.State.ConstructionMode) return;
		var highlight = GetComponentInChildren<DrawHighlight>();
		highlight?.WhiteHighlight();

	}

	public override void MouseExit()
	{
		var highlight = GetComponentInChildren<DrawHighlight>();
		highlight?.RemoveWhiteHighlight();
	}
	
	public override void Click()
	{
		Action rightButtonAction;
		var cancelUpgrade = false;
		// Training centres undo their upgrade and flag the popup as a cancel, while any other
		// building is refunded and then deleted. In both cases the site object is destroyed only
		// when the popup's right button action runs.
		switch (flockObject)
		{
			case TrainingCentre trainingCentre:
				cancelUpgrade = true;
				rightButtonAction = () =>
				{
					trainingCentre.UndoUpgrade();
					Destroy(gameObject);
				};
				break;
			default:
				rightButtonAction = () => {
					TheFlockManager.instance.constructionManager.RefundBuilding(flockObject);
					TheFlockManager.instance.constructionManager.DeleteBuilding(flockObject);
					Destroy(gameObject);
				};
				break;
		}
		
		 Action leftButtonAction = () => PopupManager.AddToQueue(new BuildingDestroyPopUp(true, cancelUpgrade) { rightButtonAction = rightButtonAction});

		ContextMenu.Show(transform.position, "Building site", ("Demolish",leftButtonAction));
	}


	public override void DirectDuckClick()
	{
		base.DirectDuckClick();
		flockObject.DirectDuckClick();
	}
	#endregion
}
