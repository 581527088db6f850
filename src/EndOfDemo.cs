/*
 * Popup that opens the EndOfDemo prefab and tells its manager which message to show, using mode.
 */
using Mivoza;

public class EndOfDemo : Mivoza.PopupManager.Popup
{
  public EndOfDemoPopupMode mode;

  public enum EndOfDemoPopupMode
  {
    DefeatedChampion,
    UpgradingWell
  }

  public override void Show()
  {
    prefabName = "EndOfDemo";
    base.Show();
    window.GetComponent<EndOfDemoManager>().Populate(mode);
    window.Update(() =>
    {
    });
  }
}
