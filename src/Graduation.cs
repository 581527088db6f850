/*
 * Shows the graduation popup, then passes its duck to the window's GraduationManager.
 */
using Mivoza;

public class Graduation : PopupManager.Popup
{
    public Duck duck;

    public override void Show()
    {
        prefabName = "Graduation";
        base.Show();

        GraduationManager g = window.GetComponent<GraduationManager>();
        g.Init(duck);
    }
}
