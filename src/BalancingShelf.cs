/*
 * Builds a horizontal row of buttons, one per remaining shelf piece, and turns a press into a
 * spawned piece. Show rebuilds the row from shelfObjects through Init and then animates the shelf
 * in with RopeAnimationUI. A click drops that entry and its button, hides the shelf, and
 * instantiates the matching prefab under the level's spawn object as a kinematic trigger piece,
 * with the camera frozen. Icons and prefabs both come from the BalancingBeginner piecePrefabs
 * list, matched by levelPiece. The showing flag gates clicks and stops Show or Hide from running
 * twice.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using UnityEngine.UI;
using Mivoza;

public class BalancingShelf : MonoBehaviour {
	private bool showing;
	internal List<ShelfObjectInfo> shelfObjects = new List<ShelfObjectInfo>();
	private List<ButtonMivoza> buttons = new List<ButtonMivoza>();
	public GameObject buttonPrefab;
	public Transform buttonContainer;
	public RectTransform container;

	/// <summary>
	/// Show passes shelfObjects itself, so the field is pointed at a fresh list and refilled from
	/// it; the loops below still read the old list through objectInfos.
	/// </summary>
	public void Init(List<ShelfObjectInfo> objectInfos) {
		print("Init");
		shelfObjects = new List<ShelfObjectInfo>();
		shelfObjects.AddRange(objectInfos);
		foreach (var objectInfo in objectInfos) print(objectInfo.levelPiece);
		foreach (var child in buttonContainer.transform.GetChildren()) Destroy(child.gameObject);
		float buttonWidth = 185;
		int paddingLeft = 30;
		// The container is sized to hold every button side by side: for 3 pieces the width is 30 +
		// 185 * 3 = 585.
		float width = paddingLeft + buttonWidth * objectInfos.Count;
		container.sizeDelta = new Vector2(width, container.sizeDelta.y);
		buttons.Clear();
		for (var i = 0; i < objectInfos.Count; i++) {
			var objectInfo = objectInfos[i];
			var button = Instantiate(buttonPrefab, buttonContainer, false);
			button.transform.SetLocalPosX(i * buttonWidth);
			button.transform.GetChild(0).GetChild(0).GetComponent<Image>().sprite = GetIcon(objectInfo.levelPiece);
			button.transform.GetChild(0).GetChild(0).GetComponent<Image>()
				.transform.SetRotation(objectInfo.rotation);
			var buttonMivoza = button.GetComponentInChildren<ButtonMivoza>();
			buttonMivoza.onClick.AddListener(() => ButtonClicked(objectInfo, buttonMivoza));
			buttons.Add(buttonMivoza);
			// Each button is linked both ways to its left neighbour, so left and right navigation
			// walks the whole row.
			if (i > 0) {
				buttons[i].SetSelectOnLeft(buttons[i - 1]);
				buttons[i - 1].SetSelectOnRight(buttons[i]);
			}
		}

		// Show returns early on an empty list, so when Init is reached from Show there is a first
		// button to select once the game is playing.
		Co.WaitUntil(() => TrainingGame.instance.playing)
			.Then(() => buttons[0].SelectWithoutSound());
	}

	private Sprite GetIcon(BalancingBeginner.LevelPiece levelPiece) {
		print("Getting icon for " + levelPiece);
		return TrainingGame.GetInstance<BalancingBeginner>().piecePrefabs
			.First(p => p.levelPiece == levelPiece).sprite;
	}

	private GameObject GetPrefab(BalancingBeginner.LevelPiece levelPiece) {
		return TrainingGame.GetInstance<BalancingBeginner>().piecePrefabs
			.First(p => p.levelPiece == levelPiece).prefab;
	}

	private void ButtonClicked(ShelfObjectInfo objectInfo, ButtonMivoza buttonMivoza) {
		// Ignores presses from buttons already taken off the row or made while the shelf is
		// hidden, so each entry spawns at most once.
		if (!buttons.Contains(buttonMivoza) || !showing) return;
		shelfObjects.Remove(objectInfo);
		buttons.Remove(buttonMivoza);
		Hide();
		var newSpawnObject = TrainingGame.GetInstance<BalancingBeginner>().levelSpawnObject
			.transform;
		var piece = Instantiate(GetPrefab(objectInfo.levelPiece),
			newSpawnObject);
		piece.transform.localPosition = new Vector3(0, 11, 5);
		piece.transform.localScale = objectInfo.scale;
		piece.transform.SetRotation(objectInfo.rotation);
		// A kinematic body with trigger colliders keeps the new piece from falling under physics
		// or pushing other colliders.
		piece.GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
		foreach (var col in piece.GetComponentsInChildren<Collider2D>()) col.isTrigger = true;
		TrainingGame.GetInstance<BalancingBeginner>().freezeCamera = true;
	}

	public void Show() {
		if (showing || shelfObjects.Count == 0) return;
		Init(shelfObjects);
		GetComponent<RopeAnimationUI>().AnimateIn();
		showing = true;
	}

	public void Hide() {
		if (!showing) return;
		GetComponent<RopeAnimationUI>().AnimateOut();
		showing = false;
	}
}
