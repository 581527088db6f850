using UnityEngine;
using Mivoza;

namespace UI.PreRaceScreen
{
    public partial class PreRaceScreenManager
    {
        /// <summary>
        /// Opens the chooser over the dimmed screen, sorted by the skills of this race; picking a
        /// duck swaps the racer through OnDuckSelection.
        /// </summary>
        void OnDucksButtonClick()
        {
            if (PopupManager.popupShowing || DuckChooser.instance)
                return;

            darkCover.raycastTarget = true;
            Co.Animate(0.2f, f => darkCover.SetAlpha(f.Lerp(0, 0.75f)));

            DuckChooser.Open(new Vector3(-160, 0), DuckChooser.AnimationType.Slide)
                .InitRace(SaveData.profile.flockDucks.ToArray(), raceSettings.skillsInvolved, OnDuckSelection).onClose = () =>
            {
                darkCover.raycastTarget = false;
                Co.Animate(0.2f, f => darkCover.SetAlpha(f.Lerp(0.75f, 0)));
                ducksButton.SelectWithoutSound();
            };
        }
    }
}
