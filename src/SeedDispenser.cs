/*
 * A popup that, once shown, passes its superSeed flag to the SeedDispenserManager on its window.
 */
using Mivoza;

public class SeedDispenser : PopupManager.Popup
{
    public bool superSeed;
    public override void Show()
    {
        base.Show();
        this.window.GetComponent<SeedDispenserManager>().Init(superSeed);
    }
}
