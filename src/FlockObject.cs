/*
 * Handles a building placed on the duck grid: it tints its materials green or red while being
 * positioned, animates into place when dropped, and exposes its tile footprint to the grid.
 * ObjectPlaced is the central step. It may create a BuildingSite, calls ObjectPlacedExtended to
 * record the position, restore colours and refresh the grid, then picks an animation branch from
 * the forced and build-phase flags before aligning the graphic to the terrain. While construction
 * is active, ducks are sent to the site's positions and registered with it. ConvertToSerialized
 * writes the state into SaveData, and SpawnBuilding restores subclass state before running
 * ObjectPlaced. Awake must run first, because it fills the material and original-colour lists that
 * UpdateValidity and ResetColour rely on.
 */
using System;
using System.Linq;
using Sirenix.Utilities;
using System.Collections.Generic;
using AirSticker.Runtime.Scripts.Core;
using ch.sycoforge.Decal;
using UnityEngine;
using UnityEngine.AI;
using Mivoza;
using static Mivoza.ExtensionMethods;
using static Mivoza.Co;
public class FlockObject : AIDuckInteractable
{
	/// <summary>
	/// Shared by all instances and incremented in every Awake, so each spawned object gets a rising
	/// numeric suffix on its name, e.g. "House 3"; nothing here resets it.
	/// </summary>
	public static int number;
	public GameObject mainGraphic;

	[Space(10)]
	public FlockObjectScriptable linkedFlockData;
	/// <summary>
	/// Tile offsets from transform.position, with x mapped to world X and y to world Z;
	/// GetWorkPositions snaps them to the grid and OnDrawGizmosSelected draws them.
	/// </summary>
	public Vector2Int[] workPositions;
	protected bool isPickedUp;
	/// <summary>
	/// Renderer materials with a _Color property; tileMaterials holds those outside mainGraphic,
	/// mainMaterials those under it, and the original-colour lists below are matched to them by
	/// index.
	/// </summary>
	List<Material> tileMaterials;
	List<Material> mainMaterials;
	protected bool isValid;
	protected EasyDecal easyDecal;
	/// <summary>
	/// Set only in ObjectPlacedExtended, so it holds the last position the object was actually
	/// placed at, not where it is being dragged.
	/// </summary>
	Vector3Int previousPlacedPosition;
	List<Color> originalTileColours;
	List<Color> originalMainColours;
	public int level;
	internal Quaternion rotation;
	internal BuildingSite buildingSite;

	/// <summary>
	/// Footprint in tiles, read by GetOccupiedTiles and used as the smoke radius in PlaySmoke.
	/// </summary>
	public Vector2Int size;
	public bool includePath;
	public FlockPath includedPath;

	Vector3Int _position;
	public virtual bool canMove => true;
	public FlockObjectScriptable flockObjectScriptable => linkedFlockData;
	
	public Vector3Int position
	{
		get => _position;
		// Setting the position also moves the included path to this position plus the path's local
		// offset rounded to integers, so includedPath must be assigned whenever includePath is
		// true.
		set
		{
			_position = value;
			if (includePath)
			{
				includedPath.position = value + includedPath.transform.localPosition.ToVector3Int();
			}
		}
	}

	public AnimationCurve itemPlaceScaleYCurve { get; private set; }
	public AnimationCurve itemPlaceScaleXCurve { get; private set; }

	/// <summary>
	/// False when there is no building site at all.
	/// </summary>
	public bool isBuildingSiteActive => buildingSite && buildingSite.IsBuildingSiteActive();

	public bool IsUpgradable()
	{
		// Only the UpgradeAvailable state counts as upgradable; every other state returns false.
		UpgradeManager.UpgradeItemState state = UpgradeManager.CalculateUpgradeItemState(this);
		print("Upgrade state: " + state);
		return state == UpgradeManager.UpgradeItemState.UpgradeAvailable;
	}

	public void OpenUpgradeMenuItem()
	{
		// Focus is set before the menu is queued so the menu opens on this item's category and id.
		UpgradeManager.SetFocus(linkedFlockData.menuCategory, linkedFlockData.id);
		PopupManager.AddToQueue(new UpgradeMenu());
	}

	protected virtual void Awake()
	{
		// Get the materials that have colour property.
		mainMaterials = mainGraphic.GetComponentsInChildren<Renderer>().SelectMany(x => x.materials).Where(x => x.HasColor("_Color")).ToList();
		// The Contains check keeps any material already taken for the main graphic out of the tile
		// list, so no material is tinted twice; inactive children are included here but not for
		// the main graphic.
		tileMaterials = GetComponentsInChildren<Renderer>(true).SelectMany(x => x.materials).Where(x => x.HasColor("_Color") && !mainMaterials.Contains(x)).ToList();
		originalTileColours = tileMaterials.Select(x => x.color).ToList();
		originalMainColours = mainMaterials.Select(x => x.color).ToList();
		GetComponentsInChildren<Renderer>().ForEach(flockObject =>
		{
			flockObject.materials.ForEach(material =>
			{
				material.SetFloat("_Base_Saturation", 1f);
			});
		});
		// The X curve dips to about 0.95 and settles at 1, while the Y curve overshoots to 1.35
		// and wobbles between 0.89 and 1.12 before ending at 1, giving the squash-and-stretch
		// landing in PlacedExtendedAnimation.
		itemPlaceScaleXCurve = new(new Keyframe(0, 1, -0.1f, -0.1f), new Keyframe(0.1759573f, 0.94999996f, -0.05f, -0.05f), new Keyframe(0.4471663f, 0.99f, 0, 0), new Keyframe(0.7490537f, 1, 0.01f, 0.01f), new Keyframe(1, 1, 0.02f, 0.02f));
		itemPlaceScaleYCurve = new(new Keyframe(0f, 1f, 3.5f, 3.50f), new Keyframe(9.721662e-2f, 1.35f, 0.67f, 0.67f), new Keyframe(0.3001937f, 0.89f, -0.53f, -0.53f), new Keyframe(0.4958494f, 1.12f, 0.08f, 0.08f), new Keyframe(0.6910199f, 0.92f, -0.12f, -0.12f), new Keyframe(0.8214698f, 1.02f, 0.3f, 0.3f), new Keyframe(1f, 1f, -0.16f, -0.16f));
		number++;
		gameObject.name += " " + number.ToString();
		// World rotation of the graphic as spawned, captured before any terrain tilt is applied.
		rotation = mainGraphic.transform.rotation;
		easyDecal = GetComponentInChildren<EasyDecal>();
	}

	protected virtual void Start()
	{
		// Tile colours are read again here, so any change made between Awake and Start becomes
		// what ResetColour restores; main colours keep their Awake values.
		originalTileColours = tileMaterials.Select(x => x.color).ToList();
	}

	public virtual void ConstructionFinished()
	{
		// The object starts almost flat, the mesh is made visible, and after 0.05 seconds the Y
		// scale grows from 0 to 1 with an elastic ease.
		transform.SetScaleY(-0.01f);
		MeshRenderVisible(true);
		Co.Wait(0.05f).Animate(0.6f, f =>
		{
			transform.SetScaleY(f);
		}, Co.Ease.OutElastic);
		PlaySmoke();

		// Two-dimensional objects and paths skip the highlighter refresh.
		if (this is TwoDFlockObject || this is FlockPath) return;
		ConstructionManager.instance.UpdateHighlighters();
	}

	public void PlaySmoke()
	{
		string asset = "Smoke Particles";

		if (this is FlockPath)
			asset = "Smoke Particles Small";

		Transform smokeScale = ResourcesCache.Instantiate( asset).transform;
		smokeScale.position = transform.position;
		// The smoke radius equals the footprint width, e.g. a 3x2 building gives radius 3.
		int multiplyValue = size.x;
		ParticleSystem ps = smokeScale.GetComponent<ParticleSystem>();
		DuckAnimation.PlayFlockClip(GlobalSFX.building, transform.gameObject);
		ParticleSystem.ShapeModule shape = ps.shape;
		shape.radius = multiplyValue;
	}

	protected override FlockObjectInfo GetInfo()
	{
		// Categories not listed fall back to an empty key.
		string key = linkedFlockData.menuCategory switch
		{
			UpgradeManager.UpgradeUICategory.ShopsTrainingCenter => "ShopTrainingCentreThoughts",
			UpgradeManager.UpgradeUICategory.Housing => "HousingThoughts",
			UpgradeManager.UpgradeUICategory.Farming => "FarmingThoughts",
			UpgradeManager.UpgradeUICategory.Resources => "ResourceThoughts",
			UpgradeManager.UpgradeUICategory.Decoration => "DecorationThoughts",
			UpgradeManager.UpgradeUICategory.Misc => "MiscThoughts",
			_ => "",
		};
		return GetInfo(key);
	}

	public virtual void ConstructionStarted()
	{
		// The object shrinks from 1 to 0.01 over 0.4 seconds, the mesh is hidden, then it grows
		// back elastically over 0.6 seconds; Max keeps the scale from ever reaching zero.
		Co.Animate(0.4f, f =>
		{
			transform.SetScaleY(Max(1f - f, 0.01f));
		}, Co.Ease.In).Then(() =>
		{
			MeshRenderVisible(false);
		}).Animate(0.6f, f =>
		{
			transform.SetScaleY(Max(f, 0.01f));
		}, Co.Ease.OutElastic);
	}

	public virtual void UpdateValidity()
	{
		// Tile materials get a fully transparent tint and the main graphic a half-transparent one,
		// both with shadows off; ResetColour undoes all three settings.
		foreach (var material in tileMaterials)
		{
			material.SetInt("_ColourOveride", 1);
			material.SetColor("_Color", isValid ? Color.green.WithAlpha(0) : Color.red.WithAlpha(0));
			material.SetInt("_Receive_Shadows", 0);
		}

		// If it is a farming patch, dont apply to main graphic, only to tile material
		if (this is FarmingPatchFlockObject) return;

		foreach (var material in mainMaterials)
		{
			material.SetInt("_ColourOveride", 1);
			material.SetColor("_Color", isValid ? Color.green.WithAlpha(0.5f) : Color.red.WithAlpha(0.5f));
			material.SetInt("_Receive_Shadows", 0);
		}
	}
	// Called when the object is actually palced
	public virtual void ObjectPlaced(Vector3Int expectedPosition, bool forced = false, bool shake = true, bool showBuildPhase = true)
	{
		// While the tutorial is shown, the build phase is always skipped.
		showBuildPhase &= !Tutorial.showTutorial;

		if (showBuildPhase) buildingSite = BuildingSite.Create(this, size);

		if (GetComponentInChildren<AirStickerProjector>())
			GetComponentInChildren<AirStickerProjector>().Launch(null);
		// The extended step runs before the animation branches; with a build phase and no forcing,
		// it relies on the building site created just above.
		ObjectPlacedExtended(expectedPosition, forced, showBuildPhase);

		// Fly down the tiles into the correct position

		if (Vector3.Distance(transform.position, expectedPosition) > 0.01f && !forced && !showBuildPhase)
		{
			// The start point is captured so the lerp runs from a fixed origin, not from the
			// moving transform.
			Vector3 currentPosition = transform.position;
			Co.Animate(0.2f, f =>
			{
				this.transform.position = Lerp(f, currentPosition, expectedPosition);
			}).Unscaled().Then(() =>
			{
				// The snap after the tween removes any leftover lerp error before the landing
				// animation starts.
				this.transform.position = expectedPosition;
				isPickedUp = false;
				PlacedExtendedAnimation(shake, forced);
			});
		}
		else if(!forced && !showBuildPhase)
		{
			transform.position = expectedPosition;
			isPickedUp = false;
			PlacedExtendedAnimation(shake, forced);
		}
		else if (!forced)
		{
			isPickedUp = false;
			if (shake)
			{
				CameraShaker.Rattle();
				RumbleManager.Regular();
			}
			else
			{
				RumbleManager.Quiet();
			}
			PlaySmoke();
		}
		else if (shake)
		{
			CameraShaker.Rattle();
		}

		// Two-dimensional objects skip terrain alignment.
		if(this is TwoDFlockObject) return;

		LayerMask terrainMask = "Terrain".GetLayerMask();
		// The ray starts at height 1 and reaches 3 units down, so terrain between y=1 and y=-2 is
		// found; the graphic is then raised to the hit point and tilted to the surface normal.
		if (Physics.Raycast(transform.position.WithY(1), Vector3.down, out RaycastHit hit, 3f, terrainMask))
		{
			mainGraphic.transform.SetPosY(hit.point.y);

			Quaternion fromTange = Quaternion.FromToRotation(mainGraphic.transform.up, hit.normal);
			mainGraphic.transform.rotation = fromTange * mainGraphic.transform.rotation;

			// For these types the X tilt is cleared again, keeping only tilt about the other axes.
			if(this is TwoDFlockObject || this is SeedBox || this is HouseFlockObject)
			{
				mainGraphic.transform.localEulerAngles = mainGraphic.transform.localEulerAngles.WithX(0);
			}
		}
	}

	protected virtual void ObjectPlacedExtended(Vector3Int expectedPosition, bool forced = false, bool showBuildPhase = true)
	{
		position = expectedPosition;
		previousPlacedPosition = expectedPosition;
		// Local rotation is reset before ObjectPlaced applies the terrain tilt, so repeated
		// placements do not stack tilts.
		mainGraphic.transform.localRotation = Quaternion.identity;
		ResetColour();
		// With no forcing and a build phase, buildingSite must be non-null here; ObjectPlaced
		// creates it for exactly that case.
		if(forced == false & showBuildPhase) buildingSite.ConstructionStarted();

		// The grid is rebuilt after the new position is stored, so it sees the updated footprint.
		currentGrid.UpdateBuildingGrid();
		
		if(easyDecal) easyDecal.Reset();
	}

	internal void MeshRenderVisible(bool value)
	{
		mainGraphic.SetActive(value);
		if (easyDecal) easyDecal.gameObject.SetActive(value);
	}

	public void PlacedExtendedAnimation(bool shake, bool forced)
	{
		// Scale is driven from 0 to the current scale through the curves, and LerpUnclamped lets
		// curve values above 1 overshoot, e.g. a Y peak of 1.35 times the original height.
		Vector3 originalScale = transform.localScale;
		Co.Animate(0.5f, (f) =>
		{
			this.transform.SetScaleX(LerpUnclamped(f, 0f, originalScale.x));
		}, itemPlaceScaleXCurve).Unscaled();
		Co.Animate(0.5f, f =>
		{
			this.transform.SetScaleY(LerpUnclamped(f, 0f, originalScale.y));
		}, itemPlaceScaleYCurve).Unscaled();

		if (shake)
		{
			CameraShaker.Rattle();
		}
		if (!forced) PlaySmoke();
	}

	public virtual void ObjectPickedUp()
	{
		// Navigation obstacles are turned off while the object is carried, so ducks are not
		// blocked by where it was.
		GetComponentsInChildren<NavMeshObstacle>().ForEach(x => x.enabled = false);
		isPickedUp = true;
		// Dropping the graphic to y=0 undoes the terrain height applied when it was placed.
		mainGraphic.transform.SetPosY(0);
		currentGrid.UpdateBuildingGrid();
		RemoveAllShadows();
	}

	protected virtual void ResetColour()
	{
		// The index counters rely on the material lists keeping the same order and length as when
		// the colours were captured.
		int i = 0;
		foreach (var material in tileMaterials)
		{
			material.color = originalTileColours[i];
			if(material.HasInt("_ColourOveride"))
			material.SetInt("_ColourOveride", 0);
			if (material.HasInt("_Receive_Shadows"))
				material.SetInt("_Receive_Shadows", 1);
			i++;
		}

		int j = 0;
		foreach (var material in mainMaterials)
		{
			material.color = originalMainColours[j];
			if (material.HasInt("_ColourOveride"))
				material.SetInt("_ColourOveride", 0);
			if (material.HasInt("_Receive_Shadows"))
				material.SetInt("_Receive_Shadows", 1);
			j++;
		}
	}

	public GridPosition[] GetWorkPositions()
	{
		// Returns null rather than an empty array when there are no offsets or no grid.
		if(workPositions == null || workPositions.Length == 0 || !currentGrid)
		{
			return null;
		}

		// Each offset is snapped to the nearest grid position around the object's world position.
		return workPositions.Select(p => currentGrid.FindClosestGridPosition(transform.position + new Vector3(p.x, 0, p.y))).ToArray();
	}

	public List<Material> GetMaterials()
	{
		return tileMaterials;
	}

	public bool IsPickedUp()
	{
		return isPickedUp;
	}

	public bool IsValid()
	{
		return isValid;
	}

	public void SetIsValid(bool value)
	{
		isValid = value;
	}

	public Vector3Int GetPosition()
	{
		return position;
	}

	public Vector3Int GetPreviousPosition()
	{
		return previousPlacedPosition;
	}
	
	public virtual int GetLevel(bool useTrueLevel=true)
	{
		return level;
	}
	
	public void IncrementLevel()
	{
		level++;
	}

	public GridPosition[] GetBuildingSitePositions()
	{
		return buildingSite.GetBuildingSitePositions(currentGrid);
	}
	
	public void AssignDuckToBuild(DuckAI duck)
	{
		buildingSite.AssignDuckToBuild(duck);
	}
	
	public DuckAI GetBuildingSiteDuck()
	{
		return !buildingSite ? null : buildingSite.buildingSiteDuck;
	}

	public float GetBuildTimer()
	{
		return !buildingSite ? 0f : buildingSite.GetBuildTimer();
	}

	public bool IsBuildTimerActive()
	{
		return buildingSite && buildingSite.IsBuildTimerActive();
	}



	public Vector2Int[] GetOccupiedTiles()
	{
		Vector2Int originPosition = position.ConvertToVector2Int();

		List<Vector2Int> tiles = new List<Vector2Int>();

		// The footprint is centred on the position with a half-extent of round(size/2 - 0.5); e.g.
		// size 3 gives 1, covering x-1 to x+1, and size 1 gives 0, a single tile.
		Vector2Int startPosition = new Vector2Int(originPosition.x - ((size.x / 2f) - 0.5f).RoundToInt(), originPosition.y - ((size.y / 2f) - 0.5f).RoundToInt());
		Vector2Int endPosition = new Vector2Int(originPosition.x + ((size.x / 2f) - 0.5f).RoundToInt(), originPosition.y + ((size.y / 2f) - 0.5f).RoundToInt());


		for (int y = startPosition.y; y <= endPosition.y; y++)
		{
			for (int x = startPosition.x; x <= endPosition.x; x++)
			{
				tiles.Add(new Vector2Int(x, y));
			}
		}

		return tiles.ToArray();
	}

	public virtual Vector2Int[] GetMarginTiles()
	{
		Vector2Int[] occupiedTiles = GetOccupiedTiles();

		// The ring is one tile wider on every side and still includes the occupied tiles, e.g. a
		// 3x3 footprint yields 5x5 = 25 tiles.
		Vector2Int startPosition = new Vector2Int(occupiedTiles.Min(t => t.x), occupiedTiles.Min(t => t.y));
		Vector2Int endPosition = new Vector2Int(occupiedTiles.Max(t => t.x), occupiedTiles.Max(t => t.y));

		List<Vector2Int> tiles = new List<Vector2Int>();

		for (int y = startPosition.y - 1; y <= endPosition.y + 1; y++)
		{
			for (int x = startPosition.x - 1; x <= endPosition.x + 1; x++)
			{
				tiles.Add(new Vector2Int(x, y));
			}
		}

		return tiles.ToArray();
	}

	/// <summary>
	/// Get the tiles that the highlighter should appear above when it shows
	/// </summary>
	public virtual Vector2Int[] GetHighlighterBackTiles()
	{
		Vector2Int[] occupiedTiles = GetOccupiedTiles();

		// Only the row with the largest y is returned.
		int maxY = occupiedTiles.Max(t => t.y);

		return occupiedTiles.Where(t => t.y == maxY).ToArray();
	}

	public virtual void OpenEditMenu(Vector3 startPoint = default, bool canDelete = true, string cantDeleteMessage = "")
	{
		// The menu waits until no context menu is open, so it does not appear while another one is
		// still showing.
		Co.WaitUntil(() => !ContextMenuBase.instance).Then(() =>
		{
			if (canDelete)
			{
				ContextMenu.Show(startPoint, "Edit", ("Move", () =>
				{
					TheFlockManager.instance.constructionManager.AttemptToMoveBuilding(this.gameObject);
				}), ("Demolish", () =>
				{
					PopupManager.AddToQueue(new BuildingDestroyPopUp()
						{ rightButtonAction = () => { TheFlockManager.instance.constructionManager.DeleteBuilding(this); } });
				}));
			}
			else
			{
				// Without delete permission, Demolish shows the given message instead of the
				// confirm popup.
				ContextMenu.Show(startPoint, "Edit", ("Move", () => { TheFlockManager.instance.constructionManager.AttemptToMoveBuilding(this.gameObject); }), ("Demolish", () => { ShowCantDeleteMessage(cantDeleteMessage); }));
			}
		});
	}

	public void PlayDemolishSound()
	{
		DuckAnimation.PlayFlockClip(GlobalSFX.buildingFallApart, transform.gameObject, 0.75f);
	}

	public void ShowCantDeleteMessage(string message)
	{
		Co.WaitUntil(() => !ContextMenuBase.instance).Then(() =>
			{ PopupManager.AddToQueue(new SingleButtonNoTitle() { message = message, buttonLabel = "Okay", buttonAction = () => { } }); });
	}

	public virtual void OpenConstructionEditMenu(Vector3 startPoint)
	{
		ContextMenu.Show(startPoint, name, () => !isBuildingSiteActive, ("Move", () =>
		{
			TheFlockManager.instance.constructionManager.AttemptToMoveBuilding(this.gameObject);
		}),
		("Demolish", () =>
		{
			// Demolishing a building under construction refunds it before deleting it.
			PopupManager.AddToQueue(new BuildingDestroyPopUp(true) { rightButtonAction = () =>
				{
					TheFlockManager.instance.constructionManager.RefundBuilding(this);
					TheFlockManager.instance.constructionManager.DeleteBuilding(this);
				}
			});
		}));
	}

	public override void Click()
	{
		print("BASE");
	}

	public override void DirectDuckClick()
	{
		// Only acts while construction is active, sending whichever duck is current in the duck
		// menu.
		if (isBuildingSiteActive)
			AssignDuckToConstruction(TheFlockManager.instance.GetDuckMenu().currentDuckObject.GetComponent<DuckAI>(), true);
	}

	public void AssignDuckToConstruction(DuckAI duckAI, bool directed)
	{
		GridPosition[] gridPositions = GetBuildingSitePositions();
		// The duck walks to the site positions; on arrival it starts the building action and
		// registers with the site.
		duckAI.movement.StartMoving(gridPositions, directed, () =>
		{
			duckAI.taskManager.StartAction(DuckAI.State.Building, directed, this);
			AssignDuckToBuild(duckAI);
		}, this);
	}
	public override void UnAssignDuck()
	{
		if (buildingSite)
			buildingSite.buildingSiteDuck = null;
	}
	public override void SetAssignedDuck(DuckAI duckAI)
	{
		if (buildingSite)
			buildingSite.buildingSiteDuck = duckAI;
	}

	public FlockObjectSerialized ConvertToSerialized()
	{
		// Seed-box contents and the crop seed of a planted patch share one list, each entry saved
		// with a fixed 120.
		List<SeedSerialized> seedsInSeedBox = new List<SeedSerialized>();

		SeedBox seedBox = this as SeedBox;

		// Save seeds stored in seed box
		if (seedBox != null && seedBox.cropSeeds != null)
			foreach (KeyValuePair<int, Seed> kvp in seedBox.cropSeeds)
				seedsInSeedBox.Add(new SeedSerialized(kvp.Value.id, kvp.Value.stackCount, 120f));

		FarmingPatchFlockObject farmingPatch = this as FarmingPatchFlockObject;

		if (farmingPatch != null && (farmingPatch.stage == FarmingPatchFlockObject.CropStage.Crop || farmingPatch.stage == FarmingPatchFlockObject.CropStage.Removing))
		{
			// Save the seed of the selected crop
			seedsInSeedBox.Add(new SeedSerialized(farmingPatch.currentCrop.seedId, 1, 120f));
		}

		// Build time remaining is the current level's build time minus the timer, with levels
		// counted from 1; e.g. 30 minus 12 gives 18, and with no site the full time is stored.
		FlockObjectSerialized flockObjectSerialized = new FlockObjectSerialized
		{
			id = this.id,
			position = this.GetPosition(),
			rotation = this.mainGraphic.transform.rotation,
			scale = this.mainGraphic.transform.localScale,
			level = this.GetLevel(),
			category = this.linkedFlockData.menuCategory,
			lastSavedGameTime = SaveData.profile.gameTime,
			buildingSiteDuckID = !GetBuildingSiteDuck() ? -1 : GetBuildingSiteDuck().GetComponent<DuckAI>().GetDuck().id,
			housingDuckID = this is HouseFlockObject housing ? housing.GetAssignedDuckId() : -1,
			
			objectState = this is InteractiveFlockObject o ? o.GetObjectState().Item1 : 0,
			timeSinceUsable = this is InteractiveFlockObject o2 ? o2.GetObjectState().Item2 : 0f,
			
			seeds = seedsInSeedBox,
			isUnderConstruction = isBuildingSiteActive,
			name = this.name,
			buildTimeRemaining = linkedFlockData.itemLevels[level-1].GetBuildTime() - GetBuildTimer(),
			uses = GetUses(),
			isWatered = this is FarmingPatchFlockObject p && p.watered,
			cropGrowTimeRemaining = this is FarmingPatchFlockObject cropFlockObject && cropFlockObject.stage == FarmingPatchFlockObject.CropStage.Planted ? cropFlockObject.timeSpentGrowing : 0f,
			varianceOptions = this is ResourceFlockObject resource ? resource.spriteOptionsValue : this is FlockPathVariance path ? path.meshOptionsValue : 0
		};

		// Remove timer as this is rounded to 0, allowing the loaded building to be fully spawned
		if (flockObjectSerialized.buildTimeRemaining <= 1f)
		{
			// Anything at or under one second is treated as finished, so the loaded building
			// spawns complete.
			flockObjectSerialized.isUnderConstruction = false;
			flockObjectSerialized.buildTimeRemaining = 0f;
		}
		
		return flockObjectSerialized;
	}

	public virtual int GetUses()
	{
		return 0;
	}

	public void SaveFlockObject()
	{
		// find the matching object and update it
		for (int i = 0; i < SaveData.profile.theFlock.serialisedFlockObjects.Count; i++)
		{
			FlockObjectSerialized svo = SaveData.profile.theFlock.serialisedFlockObjects[i];
			// An entry matches on category, id and position; only the first match is replaced, and
			// nothing is added if none matches.
			if (linkedFlockData.menuCategory == svo.category && id == svo.id && GetPosition() == svo.position)
			{
				SaveData.profile.theFlock.serialisedFlockObjects[i] = ConvertToSerialized();

				return;
			}
		}
	}

	public static void SaveFlockObjects()
	{
		// Clear current save data.
		SaveData.profile.theFlock.serialisedFlockObjects = new();

		foreach (FlockObject flockObject in TheFlockManager.instance.constructionManager.spawnedFlockObjects)
		{
			if (!flockObject) continue;
			SaveData.profile.theFlock.serialisedFlockObjects.Add(flockObject.ConvertToSerialized());
		}
	}

	public void SpawnBuilding(float buildTimeRemaining, bool forced, bool shake, int housingDuckId, float timeSinceOpen, int objectState, bool setBuildTimer = true, bool isWatered=false, float timeSpentGrowing=0f, int varianceOptions = 0,bool startBuilding=false)
	{
		// Spawn the objects
		TheFlockManager.instance.constructionManager.spawnedFlockObjects.Add(this);
		// Subclass state is restored before placement, because placement may start construction.
		if (this is InteractiveFlockObject obj)
		{
			obj.SetObjectState(objectState, timeSinceOpen);
			if (this is FarmingPatchFlockObject fObj)
				fObj.Initialise(isWatered, timeSpentGrowing);
		}
		if (this is ResourceFlockObject resource)
		{
			resource.Initialise(varianceOptions);
		}
		if (this is FlockPathVariance path)
		{
			path.Initialise(varianceOptions);
		}
		// Set the housing ducks correctly
		if (housingDuckId >= 0)
		{
			// A housing duck is assigned only if it exists in the saved profile, through a
			// callback that casts this object to a house.
			if (SaveData.profile.flockDucks.Any(d => d.id == housingDuckId))
				TheFlockManager.instance.GetDuckAI(housingDuckId, (ai) =>
				{
					((HouseFlockObject)this).SetAssignedDuck(ai);
				});
		}
		else if (this is HouseFlockObject)
		{
			// If a house is made with no ducks, alert the construction manager.
			ConstructionManager.instance.emptyHouseFound = true;
		}
		// Placement runs after states are restored, because it may create the building site and
		// start construction; the saved build timer is then applied to that site.
		ObjectPlaced(position, forced, shake, startBuilding);
		// A timer is applied only when placement created a site, i.e. startBuilding was true and
		// no tutorial was shown.
		if (setBuildTimer && buildingSite) buildingSite.SetBuildTimer(buildTimeRemaining);
	}

	public virtual void UpdateBuildingData(Vector3Int inPosition, int inLevel, int inId, AIGrid newGrid, bool inIsPickedUp)
	{
		// Fields are set directly, with no grid refresh or placement side effects.
		position = inPosition;
		id = inId;
		level = inLevel;
		isPickedUp = inIsPickedUp;
		currentGrid = newGrid;
	}

	public override bool HasAssignedDuck(DuckAI duckAI = null)
	{
		// With no duck given, it reports whether any duck is assigned; with one given, it is false
		// for that same duck and otherwise reports whether another duck holds the site.
		if (!buildingSite) return false;
		if (!duckAI) return buildingSite.buildingSiteDuck;
		if (duckAI == buildingSite.buildingSiteDuck) return false;
		return buildingSite.buildingSiteDuck;
	}

	public override FlockNeed GetFlockNeed()
	{
		return FlockNeed.Construction;
	}

	public override float GetConstructionTime()
	{
		return !buildingSite ? 0f : buildingSite.BuildTimeRemaining();
	}

	public override DuckAI GetAssignedDuck()
	{
		// Returns null once construction is no longer active, even if a duck is still stored.
		if (isBuildingSiteActive)
			return buildingSite.buildingSiteDuck;
		return null;
	}

	private void OnDrawGizmosSelected()
	{
		Gizmos.color = Color.yellow;

		foreach (Vector2Int p in workPositions)
		{
			// Each work offset is drawn as a small yellow sphere at its world position.
			Gizmos.DrawWireSphere(transform.position + new Vector3(p.x, 0, p.y), 0.1f);
		}
	}

	public void RemoveAllShadows()
	{
		// Clears every decal mesh of the first projector found among the children, removing its
		// projected shadows.
		if (GetComponentInChildren<AirStickerProjector>())
			foreach(var decal in GetComponentInChildren<AirStickerProjector>().DecalMeshes)
			{
				decal.Clear();
			}
	}
}
