/*
 * A popup that shows the "SettingsMenu" prefab and passes true to its SettingsManager only when
 * the current scene is "Title Screen".
 */
using Mivoza;

public class SettingsMenu : PopupManager.Popup
{
    public override void Show()
    {
        prefabName = "SettingsMenu";
        base.Show();
        bool quit = Game.sceneName == "Title Screen";
        window.GetComponent<SettingsManager>().Init(quit);
    }
}
