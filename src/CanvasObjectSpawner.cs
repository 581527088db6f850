/*
 * A scene-wide instance, set in Awake, that instantiates popup prefabs as children of this
 * transform and starts their animations. Speak and thought bubbles get a sprite and white
 * background and fade both images together. XP popups stay at the point where their transform was
 * at spawn time. Inventory gains run in two stages: a resource icon flies out from the object, and
 * after the same duration a quantity bubble appears at the flight's end offset.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Mivoza;
using Co = Mivoza.Co;

public class CanvasObjectSpawner : MonoBehaviour
{
    public static CanvasObjectSpawner instance;
    [FormerlySerializedAs("speakBubbleCurve")] public CanvasObjectCurves bubbleCurve;
    public CanvasObjectCurves xpCurve;

    public CanvasObjectCurves itemCurve;


    public GameObject speakBubblePrefab;
    public GameObject xpPrefab;
    public GameObject inventoryIconPrefab;
    public GameObject thoughtBubblePrefab;
    public GameObject resourcePrefab;

    [System.Serializable]
    public class TrainingXPCounter
    {
        public Color color;
        public Sprite image;
        public Duck.Skill skill;
    }
    
    [System.Serializable]
    public class CanvasObjectCurves
    {
        public AnimationCurve sizeCurve;
        public AnimationCurve fadeCurve;
    }
    
    public AnimationCurve itemAnimationX;
    public AnimationCurve itemAnimationY;
    
    public TrainingXPCounter[] trainingXpCounters;

    /// <summary>
    /// The most recently awoken spawner replaces the static reference that the callers use.
    /// </summary>
    private void Awake() => instance = this;

    public void SpawnSpeakBubble(Sprite thought, Transform trackingPosition, float time) =>
        SpawnBubble(speakBubblePrefab, thought, trackingPosition, bubbleCurve, time, Color.white);

    private void SpawnBubble(GameObject prefab, Sprite thought, Transform trackingPosition,
        CanvasObjectCurves curve, float time, Color backgroundColour)
    {
        var spawned = Instantiate(prefab, transform);
        var speakBubble = spawned.GetComponent<SpeakBubble>();
        speakBubble.image.sprite = thought;
        speakBubble.backgroundImage.color = backgroundColour;
        speakBubble.ShowSpeakBubble(curve.sizeCurve, time, trackingPosition, curve.fadeCurve,
            f =>
            {
                speakBubble.backgroundImage.SetAlpha(f);
                speakBubble.image.SetAlpha(f);
            });
    }

    /// <summary>
    /// Thought bubbles reuse the XP curves rather than bubbleCurve.
    /// </summary>
    public void SpawnThoughtBubble(Sprite thought, Transform trackingPosition, float time) =>
        SpawnBubble(thoughtBubblePrefab, thought, trackingPosition, xpCurve, time, Color.white);

    public void SpawnInventoryIcon(Sprite inventoryItem, int quantity, Transform objectTransform, float time)
    {
        var spawnedThought = Instantiate(resourcePrefab, transform);
        var inventory = spawnedThought.GetComponent<InventoryUIAdder>();
        // The first stage shows only the sprite with quantity 0; the real quantity appears in the
        // second stage.
        inventory.UpdateData(0, inventoryItem);
        // The position is saved so the second stage can still place its bubble if objectTransform
        // is destroyed during the wait.
        Vector3 oldPosition = objectTransform.position;
        // The flight direction is random, and the returned end offset becomes the second bubble's
        // offset, so the bubble appears where the icon landed.
        var offset = inventory.ShowItem(itemAnimationX, itemAnimationY, time, objectTransform.position, RandomExtended.RandomBool());
        Mivoza.Co.Wait(time).Then(() =>
        {
            spawnedThought = Instantiate(inventoryIconPrefab, transform);
            inventory = spawnedThought.GetComponent<InventoryUIAdder>();
            inventory.UpdateData(quantity, inventoryItem);
            inventory.ShowSpeakBubble(itemCurve.sizeCurve, time, objectTransform ? objectTransform.position : oldPosition, itemCurve.fadeCurve, f =>
            {
                inventory.SetTransparency(f);
            }, offset);
        });
    }
    
    
    public void SpawnInventoryAddThought(Sprite inventoryItem, int quantity, Transform objectTransform)
    {
        var spawned = Instantiate(inventoryIconPrefab, transform);
        var inventory = spawned.GetComponent<InventoryUIAdder>();
        inventory.UpdateData(quantity, inventoryItem);
        // This uses a fixed 2 s lifetime with no offset, anchored at the object's position at call
        // time, so it does not follow later movement.
        inventory.ShowSpeakBubble(itemCurve.sizeCurve, 2, objectTransform.position, itemCurve.fadeCurve, f =>
        {
            inventory.SetTransparency(f);
        }, Vector3.zero);
    }
    
    public void SpawnXp(int xpAmount, Duck.Skill skill, Transform trackingPosition, float time)
    {
        var spawned = Instantiate(xpPrefab, transform);
        var canvasObject = spawned.GetComponent<XpUI>();
        canvasObject.UpdateText(xpAmount, skill); 
        // Passing a position rather than the transform means the XP popup does not follow the duck
        // after spawning.
        canvasObject.ShowSpeakBubble(xpCurve.sizeCurve, time, trackingPosition.position, xpCurve.fadeCurve, f =>
        {
            canvasObject.SetTransparency(f);
        });
    }
}
