/*
 * Popup that sets its prefab name before the base Show, then initializes the standings manager
 * inside the created window.
 */
using UnityEngine.SceneManagement;
using Mivoza;

public class TournamentStandings : PopupManager.Popup
{
    public override void Show()
    {
        prefabName = "TournamentStandings";
        base.Show();
        window.GetComponentInChildren<TournamentStandingsManager>().Init();
    }
}
