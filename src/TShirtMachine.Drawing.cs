using Mivoza;
using UnityEngine;

public partial class TShirtMachine
{
	/// <summary>
	/// Opens the custom colour picker over the drawing, leaving draw mode as it is.
	/// </summary>
	void ChooseColourDrawMode()
	{
		colourPickerContainer.Activate();
	}

	void Update()
	{
		UpdateGamepadCursor();

		// The brush cursor shows over the drawing and the eye dropper over the colour picker; with a gamepad
		// UpdateGamepadCursor moves them instead of the mouse.
		cursor.gameObject.SetActive(drawContainer.activeInHierarchy && !pickingColour);
		eyeDropper.gameObject.SetActive(pickingColour);
		if (!GameInputManager.usingGamepad)
		{
			cursor.position = Input.mousePosition;
			eyeDropper.position = Input.mousePosition;
		}

		// The marker sits on the chosen colour's selector, and only the chosen size's background shows.
		colourSelection.position = colourSelectors[colourId].image.transform.position;
		for (var i = 0; i < sizeButtonBgs.Length; i++)
		{
			sizeButtonBgs[i].enabled = i == stampId;
		}

		if (pickingColour)
		{
			PickColour();
		}
		else if (drawContainer.activeInHierarchy)
		{
			Draw();
		}

		// Kept for the next frame, so the press that closes a popup neither moves the cursor nor starts a stroke.
		popup = PopupManager.popupShowing;
	}

	/// <summary>
	/// A press that starts on the canvas records an undo step and starts the spray; while it is held, the chosen
	/// stamp is printed in the chosen colour at each pixel of the way from the last position to the pointer. A
	/// press that starts off the canvas or over a popup draws nothing until it is let go.
	/// </summary>
	void Draw()
	{
		var onCanvas = GetMousePixelPositionOnCanvas(out var position);

		if (GameInputManager.GetKeyDown(GameInputManager.Control.SelectOrLeftMouse))
		{
			blockDrawing = !onCanvas || popup || PopupManager.popupShowing;
			if (!blockDrawing)
			{
				RecordUndo();
				previousPosition = position;
				spraySource = SFX.PlayClip(spraySound);
			}
		}

		if (blockDrawing || !GameInputManager.GetKey(GameInputManager.Control.SelectOrLeftMouse))
		{
			if (spraySource)
			{
				spraySource.Stop();
				spraySource = null;
			}
			return;
		}

		if (onCanvas)
		{
			var steps = Mathf.Max(1, Mathf.CeilToInt(Vector2.Distance(previousPosition, position)));
			for (var i = 1; i <= steps; i++)
			{
				var p = Vector2.Lerp(previousPosition, position, i / (float)steps);
				StampTexture(stamps[stampId], new Vector2Int(p.x.RoundToInt(), p.y.RoundToInt()), colourSelectors[colourId].colour);
			}
		}
		previousPosition = position;
	}

	/// <summary>
	/// A press on the picker takes the colour under the pointer: in draw mode it becomes the custom colour (slot 7),
	/// otherwise the shirt is reset to it. The picker then closes, and the press draws nothing.
	/// </summary>
	void PickColour()
	{
		if (!GameInputManager.GetKeyDown(GameInputManager.Control.SelectOrLeftMouse) || !GetMousePixelPositionOnColourPicker(out var position)) return;

		var colour = ((Texture2D)colourPicker.texture).GetPixel(position.x, position.y);
		if (drawContainer.activeInHierarchy)
		{
			colourSelectors[7].colour = colour;
			colourSelectors[7].image.color = colour;
		}
		else
		{
			ResetToColour(colour);
		}

		blockDrawing = true;
		colourPickerContainer.Deactivate();
	}
}
