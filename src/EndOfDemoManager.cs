/*
 * Drives the end-of-demo window: the close button dismisses the popup and the other button opens a
 * web page. Populate shows the text object that matches the popup mode.
 */
using UnityEngine;
using UnityEngine.UI;

public class EndOfDemoManager : MonoBehaviour
{
  public Button addToWishlistButton;
  public Button closeButton;
  public GameObject defeatedChampionText;
  public GameObject upgradingWellText;

  private void Start()
  {
    closeButton.onClick.AddListener(() =>
    {
      Mivoza.PopupManager.Close(false);
    });
    addToWishlistButton.onClick.AddListener(() =>
    {
      Application.OpenURL("https://store.steampowered.com/app/YOUR_APP_ID/Duck_Life_9_The_Flock/");
    });
    // Selecting a button on Start gives keyboard and controller navigation a starting point in the
    // window.
    addToWishlistButton.Select();
  }

  /// <summary>
  /// Each text object is shown only when its mode matches, so exactly one of the two is active for
  /// either enum value.
  /// </summary>
  public void Populate(EndOfDemo.EndOfDemoPopupMode mode)
  {
    defeatedChampionText.SetActive(mode == EndOfDemo.EndOfDemoPopupMode.DefeatedChampion);
    upgradingWellText.SetActive(mode == EndOfDemo.EndOfDemoPopupMode.UpgradingWell);
  }
}
