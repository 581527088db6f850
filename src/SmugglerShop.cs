/// <summary>
/// Popup type for the smuggler shop, adding nothing to its base.
/// </summary>
public class SmugglerShop : Mivoza.PopupManager.Popup
{
}
