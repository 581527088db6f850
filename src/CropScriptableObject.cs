using UnityEngine;

[CreateAssetMenu(fileName = "Crop", menuName = "ScriptableObjects/TheFlock/Crop")]
public class CropScriptableObject : ScriptableObject
{
   /// <summary>
   /// Sprites shown for each growth stage, from planting through fully grown.
   /// </summary>
   public Sprite planted;
   public Sprite halfGrown;
   public Sprite ready;

   // picking the crop changes the sprite, then you water it to get seed + crop
   public Sprite picked;

   // cropId is the id it will be added to inventory, and sold as.
   public int cropId;
   
   // seedId is the id that will be added to inventory if gifted/or sold as a seed
   public int seedId;

   // the type of inventory crop 
   public ItemGained.ItemType cropType;
   
   // type of inventory seed
   public ItemGained.ItemType seedType;

   // how long it takes to grow
   public float timeToGrow = 0;
}
