/*
 * Opens the recruit popup and removes duplicate entries from the saved recruitment queue before
 * the window is filled from it.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Mivoza;
using Button = UnityEngine.UI.Button;

namespace Recruitment
{
    public class RecruitWindow : PopupManager.Popup
    {
        public override void Show()
        {
            prefabName = "RecruitWindow";
            base.Show();
            // Keeps only the first entry for each duck name, in queue order, so a repeated recruit
            // appears once.
            SaveData.profile.recruitmentQueue = SaveData.profile.recruitmentQueue.GroupBy(d => d.duck.name).Select(g => g.First()).ToList();
            window.GetComponent<RecruitWindowManager>().PopulateFromRecruitQueue();
            window.Update(() =>
            {
            });
        }

        public Button GetExitButton() => window.GetComponent<RecruitWindowManager>().exitButton;
    }
}
