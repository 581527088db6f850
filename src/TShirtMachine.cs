/*
 * A T-shirt design screen where the player paints stamps or uploads an image onto two 256x256
 * textures, one for the front and one for the back of a mannequin, then saves both as a costume.
 * The `back` flag decides which texture the `texture` property, the undo stack and every paint,
 * load and rotate call act on. UpdateMannequin and Rotate set that flag and put the matching
 * texture on tShirtCanvas. Start must run before any drawing, because it creates both textures and
 * fills them with backgroundColour. SaveTShirt writes both textures as PNGs named by the profile's
 * shirt counter and adds a costume that refers to that counter.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Lofelt.NiceVibrations;
using SimpleFileBrowser;
using Sirenix.Utilities;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Mivoza;

public partial class TShirtMachine : MonoBehaviour
{
	/// <summary>
	/// One facing of the mannequin. views needs an entry for every direction the rotate buttons can
	/// reach, because UpdateMannequin looks it up with First, which throws when nothing matches.
	/// </summary>
	[System.Serializable]
	public class View
	{
		public DuckAnimation.Direction direction;
		public GameObject mannequinBody;
		public GameObject mannequinWing;
		/// <summary>
		/// Sent to the shirt material as _OffsetX, and also added (times 1.25) when pointer
		/// positions are mapped to canvas pixels.
		/// </summary>
		public float offsetX;

		/// <summary>
		/// West-facing directions reuse the east-facing art, mirrored by a negative X scale in
		/// UpdateMannequin.
		/// </summary>
		public bool flipX => direction == DuckAnimation.Direction.SouthWest || direction == DuckAnimation.Direction.NorthWest;
	}

	[System.Serializable]
	public class ColourSelector
	{
		public Image image;
		public Color colour;
	}

	public View[] views;
	private View currentView;

	public AudioClip printSound;
	public AudioClip spraySound;

	public GameObject menuContainer;
	public GameObject drawContainer;
	public GameObject uploadContainer;
	public GameObject colourPickerContainer;

	public RectTransform cursor;
	public RectTransform colourSelection;
	public RectTransform eyeDropper;
	public RawImage colourPicker;

	private Vector2Int canvasSize = new(256, 256);
	public Canvas canvas;

	/// <summary>
	/// Follows the back flag, so replacing frontTexture or backTexture also changes what this
	/// property returns.
	/// </summary>
	private Texture2D texture => back ? backTexture : frontTexture;
	
	private Texture2D frontTexture;
	private Texture2D backTexture;
	
	public RawImage tShirtCanvas;
	
	public Texture2D[] stamps;
	private int stampId = 2;
	private int colourId = 0;

	public Image[] sizeButtonBgs;
	
	public void ChooseColour()
	{
		colourPickerContainer.Activate();
	}

	public void DrawButton()
	{
		menuContainer.Deactivate();
		uploadContainer.Deactivate();
		drawContainer.Activate();
	}

	/// <summary>
	/// Makes a new texture with width and height swapped and maps pixel (x,y) to (y, width-1-x). On
	/// a 256 canvas the bottom-right pixel (255,0) goes to (0,0), which is a quarter turn clockwise
	/// with Unity's bottom-left pixel origin. The rotated texture then replaces the current side's
	/// texture.
	/// </summary>
	public void RotateImage()
	{
		Texture2D image = new (texture.height, texture.width);
		int width = texture.width;
		int height = texture.height;
		for (int x = 0; x < width; x++)
		{
			for (int y = 0; y < height; y++)
			{
				image.SetPixel(y, width - 1 - x, texture.GetPixel(x, y));
			}
		}
		image.Apply();
		if (back) backTexture = image;
		else frontTexture = image;
		tShirtCanvas.texture = texture;
	}

	/// <summary>
	/// The wrap from NorthWest back to North assumes the Direction values run one after another
	/// from North to NorthWest. RotateAnticlockwise below depends on the same order.
	/// </summary>
	public void RotateClockwise()
	{
		if (mannequinDirection == DuckAnimation.Direction.NorthWest)
		{
			mannequinDirection = DuckAnimation.Direction.North;
		}
		else
		{
			mannequinDirection++;
		}
		UpdateMannequin();
	}

	public void RotateAnticlockwise()
	{
		if (mannequinDirection == DuckAnimation.Direction.North)
		{
			mannequinDirection = DuckAnimation.Direction.NorthWest;
		}
		else
		{
			mannequinDirection--;
		}
		UpdateMannequin();
	}

	/// <summary>
	/// Hides every view, shows the one matching mannequinDirection and mirrors it if needed. It
	/// also sets currentView, which the pointer-to-pixel mapping reads.
	/// </summary>
	void UpdateMannequin()
	{
		foreach (var view in views)
		{
			view.mannequinBody.Deactivate();
			view.mannequinWing.Deactivate();
		}
		currentView = views.First(v => v.direction == mannequinDirection);
		currentView.mannequinBody.Activate();
		currentView.mannequinWing.Activate();
		currentView.mannequinBody.transform.SetScaleX(currentView.flipX ? -1 : 1);
		currentView.mannequinWing.transform.SetScaleX(currentView.flipX ? -1 : 1);

		// The three north-facing directions face away from the viewer, so they show the back
		// texture; all other directions show the front.
		switch (currentView.direction)
		{
			case DuckAnimation.Direction.NorthEast:
			case DuckAnimation.Direction.North:
			case DuckAnimation.Direction.NorthWest:
				back = true;
				break;
			default:
				back = false;
				break;
		}
		tShirtCanvas.texture = texture;
		
		tShirtCanvas.material.SetFloat("_OffsetX", currentView.offsetX);
		
		print(mannequinDirection);
	}

	bool back;
	public Image[] shoulders;
	public ColourSelector[] colourSelectors;
	private bool rotating;
	public GameObject rotateButton;
	private Vector2Int previousPosition;
	private bool blockDrawing;
	private bool hasDrawn;
	private float wingVelocity;
	private float shoulderVelocity;
	private AudioSource spraySource;
	private bool popup;

	/// <summary>
	/// A card-flip effect. It squashes the shirt's X scale to 0 over 0.25 s, swaps sides while the
	/// shirt has no width, and then scales it back. The rotating flag ignores clicks until both
	/// halves finish. mannequinDirection is not changed.
	/// </summary>
	public void Rotate()
	{
		if (rotating) return;
		rotating = true;
		Co.Animate(0.25f, f =>
		{
			tShirtCanvas.rectTransform.SetScaleX(1 - f);
		}, Co.Ease.In).Then(() =>
		{
			back = !back;
			tShirtCanvas.texture = texture;
		}).Animate(0.25f,  f =>
		{
			tShirtCanvas.rectTransform.SetScaleX(f);
		}, Co.Ease.Out).Then(() =>
		{
			rotating = false;
		});
	}

	public void UploadButton()
	{
		FileBrowser.SetFilters(true, new FileBrowser.Filter("Images", ".jpg", ".jpeg", ".png"));
		StartCoroutine(ShowLoadDialogCoroutine());
	}

	/// <summary>
	/// Waits until the file dialog closes, then loads the image only when a file was picked
	/// (FileBrowser.Success).
	/// </summary>
	IEnumerator ShowLoadDialogCoroutine()
	{
		// Show a load file dialog and wait for a response from user
		// Load files only, Allow multi-selection: false
		// Initial path: default, Initial filename: empty
		// Title: "Select An Image", Submit button text: "Load"
		yield return FileBrowser.WaitForLoadDialog (FileBrowser.PickMode.Files, false, null, null, "Select An Image", "Load");

		// Dialog is closed
		// Print whether the user has selected some files or cancelled the operation (FileBrowser.Success)
		Debug.Log(FileBrowser.Success);

		if (FileBrowser.Success)
		{
			LoadImage();
		}
	}

	/// <summary>
	/// Only logs the file's first 8 bytes as space-separated hex pairs; nothing else reads the
	/// result.
	/// </summary>
	public void ReadPngHeader(string filePath)
	{
		// Open the PNG file for reading
		using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
		using (BinaryReader br = new BinaryReader(fs))
		{
			// Read the first 8 bytes of the file to get the PNG header
			string header = System.BitConverter.ToString(br.ReadBytes(8)).Replace("-", " ");

			// Print the PNG header information
			print("Header: " + header);
		}
	}

	/// <summary>
	/// Uses the first selected path. A 1x1 texture is created and LoadImage then resizes it to the
	/// file's own dimensions. That full-size copy is destroyed once Resize returns a canvas-sized
	/// crop. The crop is flattened over the current side and copied in, because CopyTexture needs
	/// matching sizes.
	/// </summary>
	void LoadImage()
	{
		ReadPngHeader(FileBrowser.Result[0]);
		var bytes = File.ReadAllBytes(FileBrowser.Result[0]);
		var loadedTexture = new Texture2D(1, 1);
		loadedTexture.LoadImage(bytes);
		var fullSizeTexture = loadedTexture;
		loadedTexture = Resize(fullSizeTexture, canvasSize.x, canvasSize.y);
		Destroy(fullSizeTexture);
		RemoveTransparency(loadedTexture);
		Graphics.CopyTexture(loadedTexture, texture);
		menuContainer.Deactivate();
		uploadContainer.Activate();
	}

	/// <summary>
	/// Composites each pixel of tex over the pixel at the same index in the current side and makes
	/// the result opaque. This needs tex to have the same pixel count as the canvas.
	/// </summary>
	void RemoveTransparency(Texture2D tex)
	{
		var originalColours = tex.GetPixels();
		var modifiedColours = texture.GetPixels();
		
		for (var i = 0; i < originalColours.Length; i++)
		{
			originalColours[i] = AlphaBlend(originalColours[i], modifiedColours[i]);
		}
		tex.SetPixels(originalColours.ToArray());
		tex.Apply();
	}
	
	/// <summary>
	/// Scales the shorter side to 256, keeps the aspect ratio, and reads a centred target-sized
	/// window back. For example, 512x256 stays 512x256 and the crop starts at x=(512-256)/2=128. A
	/// 300x600 image becomes 256x512 and is cropped from y=128. Square images take the else branch
	/// and become 256x256.
	/// </summary>
	Texture2D Resize(Texture2D texture2D, int targetX, int targetY)
	{
		Vector2 originalSize = new Vector2(texture2D.width, texture2D.height);
		int newX = 0;
		int newY = 0;
		if(originalSize.x > originalSize.y)
		{
			newY = 256;
			newX = (256f * texture2D.width / texture2D.height).RoundToInt();
		}
		else
		{
			newY = (256f * texture2D.height / texture2D.width).RoundToInt();
			newX = 256;
		}
		RenderTexture rt = new RenderTexture(newX, newY, 24);
		// ReadPixels reads from the active RenderTexture, so rt has to be made active before the
		// Blit and the read.
		RenderTexture.active = rt;
		Graphics.Blit(texture2D, rt);
		Texture2D result = new Texture2D(targetX, targetY);
		result.ReadPixels(new Rect((newX - targetX) / 2, (newY - targetY) / 2, targetX, targetY), 0, 0);
		result.Apply();
		return result;
	}

	public void BackToFlock()
	{
		PopupManager.AddToQueue(new TwoButtonTitle()
		{
			title = "Exit to the flock",
			message = $"Are you sure you want to go back to the flock? Your current design will be cleared",
			leftButtonLabel = "No",
			rightButtonLabel = "Yes",
			leftButtonAction = null,
			rightButtonAction = () =>
			{
				Transition.ToScene("The Flock");
			}
		});
	}

	public void ExitButton()
	{
		menuContainer.Activate();
		uploadContainer.Deactivate();
		drawContainer.Deactivate();
	}
	
	
	/// <summary>
	/// The textures must exist before ClearCanvas fills them. UpdateMannequin sets back and
	/// currentView, which the later drawing calls read.
	/// </summary>
	void Start()
	{
		print("started");
		frontTexture = new Texture2D(canvasSize.x, canvasSize.y);
		backTexture = new Texture2D(canvasSize.x, canvasSize.y);
		ClearCanvas(false);
		tShirtCanvas.texture = texture;
		menuContainer.Activate();
		drawContainer.Deactivate();
		uploadContainer.Deactivate();
		UpdateMannequin();

		GamepadCursor.instance.gameObject.SetActive(GameInputManager.usingGamepad);
		GamepadCursor.instance.MoveCursor(new Vector2(Screen.width * 1.1f / 2f, Screen.height / 2f));
	}

	/// <summary>
	/// Fills both sides with backgroundColour. When recordUndo is set, only the side currently
	/// shown gets an undo snapshot.
	/// </summary>
	public void ClearCanvas(bool recordUndo)
	{
		if (recordUndo) RecordUndo();
		
		var blankScreen = Enumerable.Repeat(backgroundColour, canvasSize.x * canvasSize.y);
		backTexture.SetPixels(blankScreen.ToArray());
		frontTexture.SetPixels(blankScreen.ToArray());
		backTexture.Apply();
		frontTexture.Apply();
		hasDrawn = false;
	}

	private bool pickingColour => colourPickerContainer.activeInHierarchy;

	private Vector3 canvasMousePosition => canvas.WorldToCanvasPosition(CameraFinder.worldMousePosition);

	/// <summary>
	/// Takes the pointer from the gamepad cursor or the mouse, relative to the shirt canvas, and
	/// normalises it over the canvas width on both axes. Pixel x is (mx + offsetX*1.25) * 256 *
	/// 0.8. For example, mx=0.5 with offsetX 0 gives 102.4, which rounds to 102. The return value
	/// checks only the un-offset mx and my against 0..1.
	/// </summary>
	private bool GetMousePixelPositionOnCanvas(out Vector2Int position)
	{
		var p = (GameInputManager.usingGamepad ? (Vector3)canvas.WorldToCanvasPosition(CameraFinder.main.ScreenToWorldPoint(GamepadCursor.instance.gamepadCursor.transform.position)) : canvasMousePosition) - tShirtCanvas.transform.localPosition;
		var width = tShirtCanvas.rectTransform.rect.width;
		var mx = p.x.InverseLerpUnclamped(-width / 2f, width / 2f);
		var my = p.y.InverseLerpUnclamped(-width / 2f, width / 2f);
		var xpos = ((mx + currentView.offsetX * 1.25f) * canvasSize.x * 0.8f).RoundToInt();
		print("new " + currentView.offsetX.ToString());
		var ypos = (my * canvasSize.y * 0.8f).RoundToInt();
		position = new Vector2Int(xpos, ypos);
		return mx is >= 0 and <= 1 && my is >= 0 and <= 1;
	}

	/// <summary>
	/// Same pointer normalisation, but scaled to the colour picker texture's own pixel size.
	/// </summary>
	private bool GetMousePixelPositionOnColourPicker(out Vector2Int position)
	{
		var p = (GameInputManager.usingGamepad ? (Vector3)canvas.WorldToCanvasPosition(CameraFinder.main.ScreenToWorldPoint(GamepadCursor.instance.gamepadCursor.transform.position)) : canvasMousePosition) - colourPicker.transform.localPosition;
		var width = colourPicker.rectTransform.rect.width;
		Vector2Int size = new Vector2Int(colourPicker.texture.width, colourPicker.texture.height);
		var mx = p.x.InverseLerpUnclamped(-width / 2f, width / 2f);
		var my = p.y.InverseLerpUnclamped(-width / 2f, width / 2f);
		var xpos = (mx * size.x).RoundToInt();
		var ypos = (my * size.y).RoundToInt();
		position = new Vector2Int(xpos, ypos);
		return mx is >= 0 and <= 1 && my is >= 0 and <= 1;
	}

	/// <summary>
	/// Places the stamp centred on centrePosition and skips pixels that fall off the canvas. For
	/// example, a 32-pixel stamp at (10,10) starts at (-6,-6), so its first 6 rows and columns are
	/// dropped. Each pixel is multiplied by colour, including alpha, blended over the canvas, and
	/// Apply runs once at the end.
	/// </summary>
	void StampTexture(Texture2D stampTexture, Vector2Int centrePosition, Color colour)
	{
		hasDrawn = true;
		Vector2Int texStart = centrePosition - new Vector2Int(stampTexture.width / 2, stampTexture.height / 2);

		for (int y = 0; y < stampTexture.height; y++)
		{
			for (int x = 0; x < stampTexture.width; x++)
			{
				Vector2Int stampCoordinate = new Vector2Int(x + texStart.x, y + texStart.y);
				if (stampCoordinate.x >= 0 && stampCoordinate.x < canvasSize.x && stampCoordinate.y >= 0 &&
				    stampCoordinate.y < canvasSize.y)
				{
					Color stampPixel = stampTexture.GetPixel(x, y) * colour;
					Color b = texture.GetPixel(stampCoordinate.x, stampCoordinate.y);
					texture.SetPixel(stampCoordinate.x, stampCoordinate.y, AlphaBlend(stampPixel, b));
				}
			}
		}

		texture.Apply();
	}

	/// <summary>
	/// Standard over blending that forces the result opaque. For example, (1,0,0,0.5) over white
	/// gives (1,0.5,0.5,1).
	/// </summary>
	Color AlphaBlend(Color foreground, Color background)
	{
		var c1 = foreground * foreground.a;
		var c2 = (1 - foreground.a) * background;
		return (c1 + c2).WithAlpha(1);
	}

	/// <summary>
	/// Each side keeps its own undo stack, selected by the back flag.
	/// </summary>
	private List<Texture2D> previousTextures => back ? previousTexturesBack : previousTexturesFront;
	private List<Texture2D> previousTexturesFront = new();
	private List<Texture2D> previousTexturesBack = new();
	
	/// <summary>
	/// Does nothing beyond showing or hiding the cursor unless a gamepad is in use and no popup is
	/// open. The cursor moves at 375 units per second, clamped to the screen, and drags along the
	/// eyedropper or brush cursor when they are visible. Releasing Select clicks every canvas
	/// button whose rect contains the cursor's offset from that button.
	/// </summary>
	void UpdateGamepadCursor()
	{
		GamepadCursor.instance.gameObject.SetActive(GameInputManager.usingGamepad);

		if (!GameInputManager.usingGamepad || PopupManager.popupShowing || popup) return;

		var pos = GamepadCursor.instance.anchoredPosition + GameInputManager.GetNormalizedAxisMain() * (375f * Time.deltaTime);
		pos = GamepadCursor.instance.ClampToScreen(pos);
		GamepadCursor.instance.gamepadCursor.anchoredPosition = pos;

		if (eyeDropper.gameObject.activeSelf)
		{
			eyeDropper.transform.position = GamepadCursor.instance.gamepadCursor.transform.position;
		}

		if (cursor.gameObject.activeSelf)
		{
			cursor.transform.position = GamepadCursor.instance.gamepadCursor.transform.position;
		}

		EventSystem.current.SetSelectedGameObject(null);

		if (pickingColour) return;

		if (GameInputManager.GetKeyUp(GameInputManager.Control.Select))
		{
			canvas.GetComponentsInChildren<Button>().ForEach(button =>
			{
				if (button.GetComponent<RectTransform>().rect.Contains(GamepadCursor.instance.gamepadCursor.transform.position - button.transform.position))
				{
					button.onClick?.Invoke();
				}
			});
		}
	}

	/// <summary>
	/// Records an undo snapshot of the current side before both sides are wiped to the new colour.
	/// </summary>
	void ResetToColour(Color colour)
	{
		foreach (var s in shoulders)
		{
			s.color = colour;
		}
		backgroundColour = colour;
		ClearCanvas(true);
	}

	private float wingOpacity = 1f;
	/// <summary>
	/// Adds a blank texture and copies the current side into it. Once the stack holds more than 100
	/// entries, the oldest is dropped.
	/// </summary>
	void RecordUndo()
	{
		previousTextures.Add(new Texture2D(canvasSize.x, canvasSize.y));
		if (previousTextures.Count > 100)
		{
			previousTextures.RemoveAt(0);
		}
		Graphics.CopyTexture(texture, previousTextures[^1]);
	}

	/// <summary>
	/// Restores and removes the newest snapshot of the side currently shown. It does nothing when
	/// that side's stack is empty.
	/// </summary>
	public void Undo()
	{
		if (previousTextures.Count == 0) return;
		Graphics.CopyTexture(previousTextures[^1], texture);
		previousTextures.RemoveAt(previousTextures.Count - 1);
	}
	
	public void SetStampID(int id)
	{
		stampId = id;
	}

	/// <summary>
	/// Besides storing the id, id 7 also opens ChooseColourDrawMode.
	/// </summary>
	public void SetColourID(int id)
	{
		colourId = id;
		if (id == 7)
		{
			ChooseColourDrawMode();
		}
	}

	/// <summary>
	/// Both PNGs are named with the current tShirtCount, and the costume stores that same number as
	/// customTextureId. The counter is incremented afterwards so the next save writes new files.
	/// </summary>
	public void SaveTShirt()
	{
		var path = Application.persistentDataPath + $"/TShirtFront{SaveData.profile.tShirtCount}.png";
		var path2 = Application.persistentDataPath + $"/TShirtBack{SaveData.profile.tShirtCount}.png";
		File.WriteAllBytes(path, frontTexture.EncodeToPNG());
		File.WriteAllBytes(path2, backTexture.EncodeToPNG());
		var costume = new Costume(33)
		{
			customTextureId = SaveData.profile.tShirtCount,
			customTextureColour = backgroundColour
		};
		Inventory.AddItem(costume, -1);
		SaveData.profile.tShirtCount++;
		print($"Saved T shirt textures to {path} and {path2}");
		PopupManager.AddToQueue(new InventoryUI()
		{
			focusItem = costume
		});
		SFX.PlayClip(printSound);
	}
	
	private Color backgroundColour = Color.white;

	/// <summary>
	/// South is not one of the three back-facing directions, so the first UpdateMannequin call
	/// shows the front.
	/// </summary>
	private DuckAnimation.Direction mannequinDirection = DuckAnimation.Direction.South;
}
