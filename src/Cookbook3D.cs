/*
 * Shows a 3D recipe book in which each visible page is a texture rendered at runtime. The shared
 * Page layout is filled for one meal, pageCamera renders it into pageRenderTexture, and the result
 * is copied into a Texture2D on one of four materials: the two fixed book halves and the two faces
 * of the turning leaf. Start detaches the book, plays the opening animation and draws the first
 * spread. The turn methods play the leaf animation and redraw the materials around currentPageId,
 * while the turning flag blocks overlapping turns. Update maps clicks on either half of the
 * screen, horizontal input and back/cancel to turns and Close.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Mivoza;
using Random = UnityEngine.Random;
using static Mivoza.Co;

public class Cookbook3D : MonoBehaviour {
	public Animator bookAnimator, pageAnimator;
	public Transform inside;
	public AnimationClip pageLeft, pageRight;
	public Material pageLeftMaterial, pageRightMaterial;
	public Material bookLeftMaterial, bookRightMaterial;
	public RenderTexture pageRenderTexture;
	public Camera pageCamera;
    public Page page;
    public AudioClip pageTurnSound;
	/// <summary>
	/// Meal id on the fixed left half. It starts at 0 and moves in steps of 2, so it stays even.
	/// </summary>
	int currentPageId;
	/// <summary>
	/// Blocks new turns while a leaf animation runs. Close also sets it and never clears it.
	/// </summary>
	bool turning;
	/// <summary>
	/// Holds the last generated texture for each material so it can be destroyed when replaced.
	/// Without this, every page turn would leave the old Texture2D in memory.
	/// </summary>
	readonly Dictionary<Material, Texture2D> generatedTextures = new Dictionary<Material, Texture2D>();
    public Transform closeButton;

	[Serializable] public class Page {
		public SpriteRenderer icon;
		public TextMeshPro name, pageNumber;
		public Transform ingredientContainer, bg;
		public GameObject ingredientPrefab;
		public Sprite unknownIcon;
		public Sprite[] cookbookIcons, crops, fishes;
		/// <summary>
		/// A locked recipe shows an empty name and the unknown icon, but its ingredients are still
		/// listed.
		/// </summary>
		public void Init(Meal meal, bool leftPage) {
			var recipeUnlocked = SaveData.profile.unlockedRecipes.Contains(meal.id);
			name.text = recipeUnlocked? meal.name : "";
			icon.sprite = recipeUnlocked? cookbookIcons[meal.id] : unknownIcon;

			foreach(var t in ingredientContainer.GetChildren()) {
				// Destroy only takes effect later in the frame, and the camera renders immediately
				// after Init. The old rows are moved out of view first so they do not appear in
				// this render.
				t.SetPosY(-10000);
				Destroy(t.gameObject);
			}

			var ingredients = meal.GetIngredients();
			for(int i = 0; i < ingredients.Count; i++) {
				var obj = Instantiate(ingredientPrefab, ingredientContainer);
				// Rows are centred on x = 0. With 3 ingredients they sit at -1, 0 and 1; with 2
				// ingredients at -0.5 and 0.5.
				obj.transform.localPosition = Vector3.right * (i - (ingredients.Count-1)/2f);
				var icon = obj.GetComponentInChildren<SpriteRenderer>();
				icon.sprite = ingredients[i] is Fish fish? fishes[fish.id] : crops[ingredients[i].id];
				var num = obj.GetComponentInChildren<TextMeshPro>();
				num.text = "x" + ingredients[i].stackCount;
			}

			bg.SetScaleX(leftPage? -1.5f : 1.5f);
			// The page number is one-based: meal 0 prints "1".
			pageNumber.text = (meal.id + 1).ToString();
			pageNumber.transform.SetLocalPosX(leftPage? -2.2f : 2.2f);
		}
	}
	void GeneratePage(Material material, Meal meal) {
		// Even meal ids are laid out as left pages and odd ids as right pages.
		page.Init(meal, meal.id % 2 == 0);
		// The render must follow Init, and the render texture is copied straight afterwards. Each
		// call therefore captures exactly this meal.
		pageCamera.Render();
		Texture2D oldTexture;
		if(generatedTextures.TryGetValue(material, out oldTexture) && oldTexture) Destroy(oldTexture);
		var texture = pageRenderTexture.ToTexture2D();
		material.SetTexture("_Main_Texture", texture);
		generatedTextures[material] = texture;
	}
	void Start() {
		var container = transform.parent;
		// The original parent is captured before the book detaches itself, so the book no longer
		// dies with its parent. Instead it destroys itself once that parent is gone; Unity's null
		// check also covers a destroyed object.
		WaitUntil(() => (!container || !container.gameObject)).Then(() => {
            Debug.Log("DESTROY");
            Destroy(gameObject);
        });
        transform.parent = null;
        closeButton.SetScaleXYZ(0);
        pageAnimator.gameObject.Deactivate();
        inside.SetLocalPosZ(2);
        // Opening sequence: after 0.5 s the inside swings from 90 to 180 degrees while moving z
        // from 2 to 3. The book animation then plays at double speed while the inside slides to z
        // 0. 0.05 s later the leaf appears, and finally the close button scales in.
        Wait(0.5f)
		.Animate(0.5f, f => {
			inside.transform.localEulerAngles = Vector3.up * f.Lerp(90, 180);
			inside.SetLocalPosZ(f.Lerp(2, 3));
		}, Ease.InOut)
		.Then(() => {
			bookAnimator.speed = 2;
			bookAnimator.Play("Scene");
			Animate(0.6f, f => {
				inside.SetLocalPosZ(f.Lerp(3, 0));
			}, Ease.InOut);
		})
		.Wait(0.05f)
		.Then(() => {
			 pageAnimator.gameObject.Activate();
			pageAnimator.Play("Scene");
			pageAnimator.speed = 2;
		})
		.Animate(0.5f, f => {
            closeButton.SetScaleXYZ(f);
		}, Ease.OutElastic);

		// For a left page n, the layout is: left half n, leaf front n+1, leaf back n+2, right half
		// n+1. This call sets that layout for n = 0.
		GeneratePage(bookLeftMaterial, new Meal(0));
		GeneratePage(bookRightMaterial, new Meal(1));
		GeneratePage(pageLeftMaterial, new Meal(1));
		GeneratePage(pageRightMaterial, new Meal(2));
	}
	public void TurnPageRight() {
		// Turning right stops once the left page id reaches 18.
		if(turning || currentPageId >= 18) return;
		SFX.PlayClip(pageTurnSound).pitch = Random.Range(0.9f, 1.1f);
		pageAnimator.Play("PageRight", 0, 0);
		pageAnimator.speed = 3;
		turning = true;
		// Only the right half under the leaf changes now, to n+3, the page revealed as the leaf
		// lifts.
		GeneratePage(bookRightMaterial, new Meal(currentPageId+3));
		// The wait divides the clip length by speed 3, giving the real play time. Afterwards
		// "Scene" is held at normalized time 1, the open pose, and the leaf and left half are
		// redrawn for the new spread.
		Wait(pageRight.length / pageAnimator.speed).Then(() => {
			pageAnimator.Play("Scene", 0, 1);
			turning = false;
			currentPageId+=2;
			GeneratePage(bookLeftMaterial, new Meal(currentPageId));
			GeneratePage(pageLeftMaterial, new Meal(currentPageId+1));
			GeneratePage(pageRightMaterial, new Meal(currentPageId+2));
		});
	}
	public void TurnPageLeft() {
		if(turning || currentPageId <= 0) return;
		SFX.PlayClip(pageTurnSound).pitch = Random.Range(0.9f, 1.1f);
		pageAnimator.Play("PageLeft", 0, 0);
		pageAnimator.speed = 3;
		turning = true;
		// Going left, the id drops first and the leaf and left half are redrawn at once. The leaf
		// coming back shows the new n+1 and n+2 over the new n. The right half keeps the old page
		// until the leaf covers it.
		currentPageId-=2;
		GeneratePage(bookLeftMaterial, new Meal(currentPageId));
		GeneratePage(pageLeftMaterial, new Meal(currentPageId+1));
		GeneratePage(pageRightMaterial, new Meal(currentPageId+2));
		Wait(pageLeft.length / pageAnimator.speed).Then(() => {
			pageAnimator.Play("Scene", 0, 1);
			turning = false;
			GeneratePage(bookRightMaterial, new Meal(currentPageId+1));
		});
	}
	void Update() {
		// Horizontal input is read every frame, but turning rejects repeats until the animation
		// ends. Holding the input therefore flips pages one after another.
		if(Input.GetMouseButtonUp(0) && CameraFinder.viewportMousePosition.x > 0.5f) TurnPageRight();
		if(Input.GetMouseButtonUp(0) && CameraFinder.viewportMousePosition.x < 0.5f) TurnPageLeft();
		if(GameInputManager.HorizontalMain() > 0.1f) TurnPageRight();
		if(GameInputManager.HorizontalMain() < -0.1f) TurnPageLeft();
        if(GameInputManager.GetKeyDown(GameInputManager.Control.Back) || GameInputManager.GetKeyDown(GameInputManager.Control.Cancel)) Close();
	}
    public void Close() {
        // Setting turning stops any further page turns for the rest of the book's life.
        turning = true;
        PopupManager.Close(false);
        Animate(0.3f, f => {
            closeButton.SetScaleXYZ(1f-f);
		}, Ease.In);
    }
}
