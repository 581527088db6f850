/*
 * Makes an NPC shout a line at the player when the player enters a trigger. Each subclass destroys
 * its trigger while the matching overworld character's status is anything other than ReadyToMeet.
 * The base trigger never destroys itself, and it shouts only once only when the shouter's
 * onlyShoutOnce is set. SwimIconZone also routes trigger entries from each of its child colliders
 * to the same handler.
 */
using UnityEngine;
using Mivoza;

public class NpcShoutTrigger : MonoBehaviour
{
    public Overworld.OverworldNpc shouter;
    public string shoutText;
    public VoiceClip shoutVoiceClip;

    private bool shouted;

    private void Update()
    {
        // This is checked every frame, so the trigger is destroyed as soon as the status changes
        // during play, not only when the scene loads.
        if (NeverShowIf())
        {
            Destroy(gameObject);
        }
    }

    protected virtual void OnTriggerEnter(Collider other)
    {
        // When onlyShoutOnce is off, shouted stays false and every new entry shouts again.
        if (shouted) return;
        if (other.gameObject.CompareTag("Player"))
        {
            if (shouter.onlyShoutOnce)
            {
                shouted = true;
            }

            Dialogue.ShoutAndTeleport(shouter, shoutText, shoutVoiceClip);
        }
    }

    protected virtual bool NeverShowIf()
    {
        return false;
    }
}

public class ClimbShoutZone : NpcShoutTrigger
{
    protected override bool NeverShowIf()
    {
        return SaveData.GetCharacterStatus(SaveData.OverworldCharacter.ClimbingTrainer) !=
               SaveData.OverworldCharacterStatus.ReadyToMeet;
    }
}

public class FlyShoutZone : NpcShoutTrigger
{
    protected override bool NeverShowIf()
    {
        return SaveData.GetCharacterStatus(SaveData.OverworldCharacter.FlyingTrainer) !=
               SaveData.OverworldCharacterStatus.ReadyToMeet;
    }
}

public class JumpShoutZone : NpcShoutTrigger
{
    protected override bool NeverShowIf()
    {
        return SaveData.GetCharacterStatus(SaveData.OverworldCharacter.JumpingTrainer) !=
               SaveData.OverworldCharacterStatus.ReadyToMeet;
    }
}

public class NoShoesShoutZone : NpcShoutTrigger
{
    protected override bool NeverShowIf()
    {
        return SaveData.GetCharacterStatus(SaveData.OverworldCharacter.ShoeShopkeeper) !=
               SaveData.OverworldCharacterStatus.ReadyToMeet;
    }
}

public class SwimIconZone : NpcShoutTrigger
{
    private void Start()
    {
        transform.GetChildren().ForEach(child =>
        {
            // Entries into any child go through CollisionHelper to the same OnTriggerEnter, so all
            // child zones share one shouted flag.
            CollisionHelper.OnTriggerEnter(child.gameObject, OnTriggerEnter);
        });
    }

    protected override bool NeverShowIf()
    {
        return SaveData.GetCharacterStatus(SaveData.OverworldCharacter.SwimmingTrainer) !=
               SaveData.OverworldCharacterStatus.ReadyToMeet;
    }
}
