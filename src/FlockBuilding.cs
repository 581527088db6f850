/*
 * Base for placeable flock buildings. While a construction site is active, clicks open the
 * construction menu and ducks are assigned to build. Once it is built, the building can be
 * entered. Placing or picking it up updates the owning shopkeeper's saved status, but only for the
 * listed shopkeepers. A duck sent inside walks to the entrance, moves 0.2 units forward over 0.2
 * s, and then EnterBuilding runs, which subclasses override.
 */
using System;
using UnityEngine;
using Mivoza;

public class FlockBuilding : FlockObject {
	public Transform entrance;


	/// <summary>
	/// Clickable only while the construction site is active and the building is not being carried.
	/// </summary>
	public override bool canInteract => (isBuildingSiteActive && !isPickedUp);
	/// <summary>
	/// The default owner is not in the shopkeeper list, so buildings that keep this default never
	/// write a status.
	/// </summary>
	protected virtual SaveData.OverworldCharacter shopOwner => SaveData.OverworldCharacter.SwimmingTrainer;
	
	public virtual bool CanEnter() {
		return isBuildingSiteActive == false;
	}
	
	public override void ObjectPickedUp() {
		base.ObjectPickedUp();
		SetShopOverStatus(SaveData.OverworldCharacterStatus.BuildingDestroyed);
	}

	public void SetShopOverStatus(SaveData.OverworldCharacterStatus status) {
		var character = this.shopOwner;
		bool valid = character == SaveData.OverworldCharacter.CostumeShopkeeper 
		             || character == SaveData.OverworldCharacter.SalonShopkeeper
		             || character == SaveData.OverworldCharacter.TattooShopkeeper
		             || character == SaveData.OverworldCharacter.HatShopkeeper
		             || character == SaveData.OverworldCharacter.ShoeShopkeeper
		             || character == SaveData.OverworldCharacter.FoodShopkeeper
		             || character == SaveData.OverworldCharacter.DyeShopkeeper;
		if (valid) {
			SaveData.SetCharacterStatus(shopOwner, status);
		}
	}

	public override void ObjectPlaced(Vector3Int expectedPosition, bool forced = false, bool shake = true, bool showBuildPhase = false) {
		base.ObjectPlaced(expectedPosition, forced, shake, showBuildPhase);
		SetShopOverStatus(SaveData.OverworldCharacterStatus.InFlock);
	}

	/// <summary>
	/// Reports the construction need while being built, and Other afterwards.
	/// </summary>
	public override FlockNeed GetFlockNeed() {
		if (isBuildingSiteActive) {
			return base.GetFlockNeed();
		}
		return FlockNeed.Other;
	}
	
	/// <summary>
	/// Does nothing unless the flock is idle. The menu shows Enter and Edit when the building can
	/// be entered, or Edit alone when it cannot, with Upgrade appended in either case when the
	/// building is upgradable.
	/// </summary>
	public override void Click() {
		if (TheFlockManager.instance.state != TheFlockManager.State.Idle) {
			return;
		}
		if (isBuildingSiteActive) {
			OpenConstructionEditMenu(transform.position);
			return;
		}
		if (CanEnter()) {
			var menuItems = new (string explanation, Action function)[] {
				("Enter", () => EnterBuilding(null)),
				("Edit", () => OpenEditMenu(transform.position))
			};
			if (IsUpgradable()) {
				menuItems = new (string explanation, Action function)[] {
					("Enter", () => EnterBuilding(null)),
					("Edit", () => OpenEditMenu(transform.position)),
					("Upgrade", OpenUpgradeMenuItem)
				};
			}
			ContextMenu.Show(transform.position, name, menuItems);
			return;
		}
		var menuItemsInner = new (string explanation, Action function)[] {
			("Edit", () => OpenEditMenu(transform.position))
		};
		if (IsUpgradable()) {
			menuItemsInner = new (string explanation, Action function)[] {
				("Edit", () => OpenEditMenu(transform.position)),
				("Upgrade", OpenUpgradeMenuItem)
			};
		}
		ContextMenu.Show(transform.position, name, menuItemsInner);
	}

	/// <summary>
	/// Always returns false. It stores the duck, or null, as TrainingCentre.insideDuck, which
	/// EnterableFlockObject.QuickEnter reads back by id.
	/// </summary>
	public bool TryEnterBuilding(DuckAI duckAI) {
		if (duckAI != null) {
			TrainingCentre.insideDuck = duckAI.GetDuck();
			Debug.Log("Move to enterance");
			duckAI.movement.MoveToEntrance(entrance.position, () => EntranceReached(duckAI), this);
		} else {
			TrainingCentre.insideDuck = null;
			print("Trying to enter building without duck");
			EnterBuilding(null);
		}
		return false;
	}

	public virtual void EnterBuilding(DuckAI duckAI) {
		print("UH OH");
	}

	private void EntranceReached(DuckAI duckAI) {
		Vector3 oldPosition = duckAI.GetTransform().position;
		// Moves 0.2 units along the entrance's forward direction.
		Vector3 newPosition = oldPosition + entrance.transform.forward * 0.2f;
		duckAI.GetComponent<DuckAIAnimationControl>().ForceRunAnimation(true);
		Co.Animate(0.2f, f => duckAI.GetTransform().position = f.Lerp(oldPosition, newPosition))
			.Then(() => EnterBuilding(duckAI));
	}

	public override void DirectDuckClick() {
		if (isBuildingSiteActive) {
			base.DirectDuckClick();
			return;
		}

		if (CanEnter()) {
			TryEnterBuilding(TheFlockManager.instance.GetCurrentlySelectedDuck());
		} else {
			// When the building cannot be entered, the selected duck just walks to the entrance
			// and nothing happens on arrival.
			TheFlockManager.instance.GetCurrentlySelectedDuck().movement.MoveToEntrance(entrance.transform.position, () => { }, this);
		}
	}
	
	public override void MouseEnter() {
		GetComponentInChildren<DrawHighlight>().WhiteHighlight();
	}

	public override void MouseExit() {
		GetComponentInChildren<DrawHighlight>().RemoveWhiteHighlight();
	}

	/// <summary>
	/// Always assigns the duck to construction; extraData is not used.
	/// </summary>
	public override void AIDuckInteract(DuckAI duckAI, bool directed = false, int extraData = -1) {
		AssignDuckToConstruction(duckAI, directed);
	}
}
