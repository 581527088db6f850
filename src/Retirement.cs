/*
 * Popup that initialises the RetirementManager on its window once shown.
 */
using Mivoza;

public class Retirement : PopupManager.Popup
{
    public override void Show()
    {
        base.Show();
        window.GetComponent<RetirementManager>().Init();
    }
}
