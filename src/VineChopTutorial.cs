/*
 * Runs a four-part menu tutorial in which each NextStep call handles the current tutorialStep and
 * then increments it. The first three parts show a line and set stepCompleteCondition so the step
 * completes only after the text stops scrolling, select or left mouse is pressed, and no
 * expression change is in progress. The third part also plays the vines cutscene. The fourth
 * restores the music, closes everything and deactivates the object after one second.
 */
using UnityEngine;
using Mivoza;

public class VineChopTutorial : MenuTutorial
{
    public override void NextStep()
    {
        if (tutorialStep == 0)
        {
            Co.Animate(0.2f, f => Music.Dip(f.Lerp(1f, 0.25f)));

            arrow.Hide();
            ShowDialogueSmall("Wow! Nice place you've got here!", false, 0.03f);

            stepCompleteCondition = () => !Dialogue.IsTextScrolling() && GameInputManager.GetKeyDown(GameInputManager.Control.SelectOrLeftMouse) && !changingExpression;
        }
        if (tutorialStep == 1)
        {
            ShowDialogueSmall("Why don't I make it even nicer by chopping down these *vines?*", false, 0.03f);

            stepCompleteCondition = () => !Dialogue.IsTextScrolling() && GameInputManager.GetKeyDown(GameInputManager.Control.SelectOrLeftMouse) && !changingExpression;
        }
        if (tutorialStep == 2)
        {
            TheFlockManager.instance.PlayVinesCutscene();

            ShowDialogueSmall("There we are, now you have even more *space* to build!", false, 0.03f);

            stepCompleteCondition = () => !Dialogue.IsTextScrolling() && GameInputManager.GetKeyDown(GameInputManager.Control.SelectOrLeftMouse) && !changingExpression;
        }
        if (tutorialStep == 3)
        {
            Co.Animate(0.2f, f => Music.Dip(f.Lerp(0.25f, 1f)));

            HideDialogue();
            arrow.Hide();
            PopupManager.Close();

            Co.Wait(1f).Then(() => gameObject.Deactivate());
        }

        tutorialStep++;
    }
}
