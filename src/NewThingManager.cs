/*
 * Fills in the announcement window that NewThing opens. Each Init method sets the title, name and
 * description, and picks the icons. Icons loaded through callbacks stay hidden until their texture
 * arrives. PlaySound waits for any scene transition to end, then plays a chime and briefly ducks
 * the music. Update spins the sunbeam, and the Select key or CloseButton closes the popup.
 */
using TMPro;
using UI;
using UnityEngine;
using UnityEngine.UI;
using Mivoza;

public class NewThingManager : MonoBehaviour
{
    public TextMeshProUGUI titleLabel, itemName, description;
    public Image titleIcon;
    public Image titleIconShadow;
    public Image sunbeam;
    public RawImage icon;

    public Sprite recruitIcon;
    public Sprite bagIcon;
    public Sprite fishingRodIcon;
    public Sprite fishIcon;

    public Sprite waterUnlock;
    public Sprite vinesUnlock;
    public Sprite vinesIcon;
    public AudioClip sound;

    void PlaySound()
    {
        // Waiting out the transition keeps the chime and music dip from starting mid-fade.
        Co.WaitUntil(() => !Transition.transitioning).Then(() =>
        {
            SFX.PlayClip(sound).volume = 0.7f * SaveData.settings.sfxVolume;
            // The music ramps from 1.0 down to 0.2 over 0.1 seconds, holds for 1.5 seconds, then
            // returns from 0.2 to 1.0 over 0.5 seconds. The chime plays at 0.7 times the SFX
            // volume setting.
            Co.Animate(0.1f, f => Music.Dip(1 - f.Lerp(0, 0.8f)), Co.Ease.Linear)
               .Wait(1.5f)
               .Animate(0.5f, f => Music.Dip(0.2f + f.Lerp(0, 0.8f)), Co.Ease.Linear);
        });
    }

    public void InitSkill(Duck.Skill skill)
    {
        // All three images stay hidden until the skill texture loads, so no stale sprite from the
        // prefab flashes.
        titleIcon.enabled = false;
        titleIconShadow.enabled = false;
        icon.enabled = false;
        GraphicsCache.GetSkillIcon(skill, texture2D =>
        {
            titleIcon.enabled = true;
            titleIconShadow.enabled = true;
            icon.enabled = true;
            titleIcon.sprite = texture2D.ToSprite();
            titleIconShadow.sprite = titleIcon.sprite;
            // The large icon reuses the texture behind the generated title sprite.
            icon.texture = titleIcon.sprite.texture;
        });
        titleLabel.text = "SKILL LEARNED";

        var skillInfo = SkillInfo.GetInfo(skill);
        itemName.text = skillInfo.name;
        description.text = skillInfo.description;
        PlaySound();
    }

    public void InitLevels(Duck.Skill skill, int levelCount)
    {
        // InitSkill supplies the icon and the sound, so the sound plays once. For example, a skill
        // named "Swimming" with levelCount 3 shows "Swimming +3".
        InitSkill(skill);
        titleLabel.text = "LEVELS GAINED";
        itemName.text += " +" + levelCount;
        description.text = $"Every duck in your flock gained {levelCount} levels in {skill}!";
    }

    public void InitRecruit(Duck duck)
    {
        titleIcon.sprite = recruitIcon;
        titleIconShadow.sprite = recruitIcon;
        icon.enabled = false;
        AvatarImage.GetDuckFullBodyMotion(duck.appearance, (texture2D, avatar) =>
        {
            icon.enabled = true;
            icon.texture = texture2D;

            avatar.duckAnimation.Idle(DuckAnimation.Direction.SouthEast, DuckAnimation.RandomIdleType());
        }, 256, () => !gameObject);
        titleLabel.text = "NEW RECRUIT";
        itemName.text = duck.name;
        description.text = "A new duck wants to join your flock. Make sure to build them a house first!";
        PlaySound();
    }

    public void InitItem(InventoryItem item)
    {
        titleIcon.sprite = bagIcon;
        titleIconShadow.sprite = bagIcon;
        icon.enabled = false;
        titleLabel.text = "NEW ITEM";
        itemName.text = item.GetName();
        description.text = item.GetDescription();
        // The stack count is appended only above one, for example " x5".
        if (item is StackableItem stackable && stackable.stackCount > 1)
            itemName.text += " x" + stackable.stackCount;

        // Equippable items get a material on the icon. Every other item uses its sprite's texture.
        if (item is EquippableItem equippable)
        {
            InventoryUIManager.TryCreateInventoryItemMaterial(equippable, material =>
            {
                icon.material = material;
                icon.enabled = true;
            });
        }
        else
        {
            item.GetIcon(sprite =>
            {
                icon.enabled = true;
                icon.texture = sprite.texture;
            });
        }
        PlaySound();
    }

    public void InitResource(SaveData.OverworldResource resource)
    {
        titleIcon.sprite = bagIcon;
        titleIconShadow.sprite = bagIcon;
        icon.enabled = false;
        // This switch expression has no discard arm, so a resource value not listed throws at
        // runtime.
        string resoureName = resource switch
        {
            SaveData.OverworldResource.Flower => "Flower Patch",
            SaveData.OverworldResource.Gold => "Gold Deposit",
            SaveData.OverworldResource.Hardwood => "Hardwood Tree",
            SaveData.OverworldResource.Lumber => "Lumber Tree",
            SaveData.OverworldResource.Ruby => "Ruby Formation",
            SaveData.OverworldResource.Sunflower => "Sunflower Patch",
        };
        titleLabel.text = "NEW RESOURCE";
        itemName.text = resoureName;
        // {resource} prints the enum name, for example "Gold". Hardwood replaces this text below.
        description.text = $"You've discovered the {resource} resource! Build a {resoureName} in the Flock to generate some.";
        if (resource == SaveData.OverworldResource.Hardwood)
        {
            description.text = $"These are special trees that you can chop to get Hardwood. Build some in your Flock and get chopping!";
        }

        // Cell index of the resource in the "ResourcesUpgradeInfo" sheet, passed to GetTextureLazy
        // together with 6. It has no discard arm either.
        var sheetIndex = resource switch
        {
            SaveData.OverworldResource.Lumber => 3,
            SaveData.OverworldResource.Flower => 0,
            SaveData.OverworldResource.Gold => 1,
            SaveData.OverworldResource.Hardwood => 2,
            SaveData.OverworldResource.Ruby => 4,
            SaveData.OverworldResource.Sunflower => 5,
        };
        GraphicsCache.GetTextureLazy("ResourcesUpgradeInfo", sheetIndex, 6,
        texture =>
        {
            icon.enabled = true;
            icon.texture = texture;
        });
        PlaySound();
    }

    public void InitFishingBeachUnlock()
    {
        titleIcon.sprite = fishIcon;
        titleIconShadow.sprite = fishIcon;
        // Fishing, water and vines unlocks use sprites assigned in the inspector for the large
        // icon, so nothing loads asynchronously.
        icon.texture = fishingRodIcon.texture;
        titleLabel.text = "NEW AREA FOUND";
        itemName.text = "Fishing Beach";
        description.text = "The Demolition Duck opened up an entrance to the Fishing Beach! I wonder what it's like...";

        PlaySound();
    }

    public void CloseButton()
    {
        PopupManager.Close(false);
    }

    void Update()
    {
        // Spins 10 degrees per real-time second, so it keeps moving while the game is paused.
        sunbeam.transform.SetRotation(Time.realtimeSinceStartup * 10);

        if (GameInputManager.GetKeyDown(GameInputManager.Control.Select))
            PopupManager.Close(false);
    }

    /// <summary>
    /// The title icon comes from the Swimming skill icon and appears once loaded. This and the
    /// vines unlock play no sound.
    /// </summary>
    public void InitUnlockWaterFlock()
    {
        GraphicsCache.GetSkillIcon(Duck.Skill.Swimming, texture2D =>
        {
            titleIcon.enabled = true;
            titleIconShadow.enabled = true;
            icon.enabled = true;
            titleIcon.sprite = texture2D.ToSprite();
            titleIconShadow.sprite = titleIcon.sprite;
        });
        icon.texture = waterUnlock.texture;
        titleLabel.text = "NEW AREA FOUND";
        itemName.text = "River Side";
        description.text = "Your flock can now swim across the river, use this space wisely...";
    }

    public void InitUnlockVinesFlock()
    {
        titleIcon.sprite = vinesIcon;
        titleIconShadow.sprite = vinesIcon;
        icon.texture = vinesUnlock.texture;
        titleLabel.text = "NEW AREA FOUND";
        itemName.text = "Beyond the Vines";
        description.text = "Your flock now has access to the area beyond the vines, good luck!";
    }
}
