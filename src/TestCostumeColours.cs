/*
 * Every frame, in edit mode as well, applies one clothing id to each listed avatar for the chosen
 * slot and tints that slot's shader colour per avatar. Only the branch that matches clothingType
 * runs, and each avatar takes the colour at its own index.
 */
using UnityEngine;
using Mivoza;

[ExecuteInEditMode]
public class TestCostumeColours : MonoBehaviour
{
    /// <summary>
    /// Chooses which of the three branches in Update runs; the other slots stay as they are.
    /// </summary>
    public ClothingType clothingType;

    public enum ClothingType
    {
        Hat, Costume, Shoe
    }

    public Avatar[] avatars;

    /// <summary>
    /// Read at the same index as avatars, so it must hold at least as many entries as avatars or
    /// the loop goes out of range.
    /// </summary>
    public Color[] colours;
    /// <summary>
    /// Written into the chosen slot's id for every avatar, so all of them get the same item.
    /// </summary>
    public int clothingId;


    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        if (clothingType == ClothingType.Costume)
        {
            for (int i = 0; i < avatars.Length; i++)
            {
                avatars[i].appearance.costume.id = clothingId;
                // Reapplies the whole appearance so the new id takes effect, before the colour is
                // set on the parts.
                avatars[i].SetAppearance(avatars[i].appearance);

                // Torso and both wings share the costume colour property, so all three parts get
                // the same tint.
                avatars[i].front.torso.material.SetColor("_Costume_Color", colours[i]);
                avatars[i].front.wingFront.material.SetColor("_Costume_Color", colours[i]);
                avatars[i].front.wingBack.material.SetColor("_Costume_Color", colours[i]);
            }
        }

        if (clothingType == ClothingType.Hat)
        {
            for (int i = 0; i < avatars.Length; i++)
            {
                avatars[i].appearance.hat.id = clothingId;
                avatars[i].SetAppearance(avatars[i].appearance);

                // Hats are tinted only on the head material, using the hat colour property.
                avatars[i].front.head.material.SetColor("_Hat_Color", colours[i]);
            }
        }

        if (clothingType == ClothingType.Shoe)
        {
            for (int i = 0; i < avatars.Length; i++)
            {
                avatars[i].appearance.shoe.id = clothingId;
                avatars[i].SetAppearance(avatars[i].appearance);

                avatars[i].front.footFront.material.SetColor("_Shoe_Color", colours[i]);
                avatars[i].front.footBack.material.SetColor("_Shoe_Color", colours[i]);
            }
        }
    }
}
