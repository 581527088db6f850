/*
 * A popup that sets its prefab name to "EmptyPopup" before running the base Show.
 */
using static Mivoza.PopupManager;

public class EmptyPopup : Popup
{
    public override void Show()
    {
        prefabName = "EmptyPopup";
        base.Show();
    }
}
