/*
 * Sets up the headmaster's dialogue and supplies the one hint message that is shown in the School
 * scene. It also opens the headmaster's task popup by setting that popup's prefab name before the
 * base Show runs.
 */
using Mivoza;

public class HeadmasterHoot : ShopCharacter
{
    public override void Speak()
    {
        // The highlight colour and name are set before base.Speak so they apply to this speech.
        Dialogue.speakerHighlightColour = "FEA125".HexToColor();
        Dialogue.SetName("Headmaster Hoot");
        base.Speak();
    }

    public override void ShowNextMessage()
    {
        // No message is shown during a scene transition or outside the "School" scene, and
        // messageId is not advanced in that case either.
        if (Transition.transitioning || Game.sceneName != "School")
            return;
        var messages = new[]
        {
            $"*Select a duck* to educate and they can level up a *skill grade* over time",
        };
        // After the single message has been shown once, messageId is 1 and every later call
        // returns without showing anything.
        if (messageId >= messages.Length)
            return;
        ShowMessage(messages[messageId]);
        messageId++;
    }

}

public class HeadmasterTasks : Mivoza.PopupManager.Popup
{
    public override void Show()
    {
        // prefabName must be set before base.Show, which is what uses it.
        prefabName = "HeadmasterTasks";
        base.Show();
    }
}
