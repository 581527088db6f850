/*
 * On Awake, sets a speaker name and shows dialogue built from a text asset, with no voice clips.
 */
using UnityEngine;

public class TestCrowd : MonoBehaviour
{
    public GameObject duck;
    public Vector2Int size;
    public Vector2 spacing;
    public TextAsset dialogueTextAsset;

    void Awake()
    {
        Dialogue.SetName("Duck Name");
        // Text asset is converted to instructions first; the null cast selects the VoiceClip[]
        // overload.
        Dialogue.Show(SerialisedDialogue.ConvertToInstructions(dialogueTextAsset), false, (VoiceClip[])null);
    }

    // Update is called once per frame
    void Update()
    {

    }
}
