/*
 * A shop that cannot be entered: entry attempts and direct duck clicks both queue a single-button
 * closed notice, and a direct click also restarts the focused duck's movement with
 * StartMoving(false).
 */
using Mivoza;

public class FoodShop : PlayerOnlyEnterable
{
    protected override SaveData.OverworldCharacter shopOwner => SaveData.OverworldCharacter.FoodShopkeeper;

    protected override string sceneName => "FoodShop";

    public override void DirectDuckClick()
    {
        TheFlockManager.instance.focussedDuck.movement.StartMoving(false);
        ShowCantEnterPopup();
    }

    void ShowCantEnterPopup()
    {
        PopupManager.AddToQueue(new SingleButtonNoTitle()
        {
            message = "Mona has now retired and the shop has been closed.",
            buttonLabel = "OK",
            buttonAction = () => { },
        });
    }

    public override void EnterBuilding(DuckAI duckAI)
    {
        ShowCantEnterPopup();
    }
}
