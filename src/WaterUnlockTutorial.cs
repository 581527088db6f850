/*
 * A four-step tutorial that runs when water unlocks. Each NextStep call runs the branch for the
 * current tutorialStep, then increments it. Steps 0 to 2 show dialogue and set a condition that
 * waits for the text to finish scrolling, a select or left click, and no expression change. Step 3
 * restores the music, closes the UI and deactivates after one second. Escape triggers that same
 * closing sequence at any point.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Mivoza;

public class WaterUnlockTutorial : MenuTutorial
{
	public override void NextStep()
	{
		// Separate ifs work here because tutorialStep changes only after all the checks.
		if (tutorialStep == 0)
		{
			// The music is ducked from full to a quarter over 0.2 s; the closing step and the
			// Escape path raise it from 0.25 back to 1.
			Co.Animate(0.2f, f => Music.Dip(f.Lerp(1, 0.25f)));
			arrow.Hide();
			ShowDialogueSmall("Wow, this flock is *quacktastic!*");
			stepCompleteCondition = () => !Dialogue.IsTextScrolling() && GameInputManager.GetKeyDown(GameInputManager.Control.SelectOrLeftMouse) && !changingExpression;
		}
		if (tutorialStep == 1)
		{
			ShowDialogueSmall("But the grass really does look greener on the other side of the *river*");
			stepCompleteCondition = () => !Dialogue.IsTextScrolling() && GameInputManager.GetKeyDown(GameInputManager.Control.SelectOrLeftMouse) && !changingExpression;
		}
		if (tutorialStep == 2)
		{
			// The vines cutscene starts alongside the third dialogue line.
			TheFlockManager.instance.PlayVinesCutscene();
			ShowDialogueSmall("Now you can *swim*, you should start *building* there!");
			
			stepCompleteCondition = () => !Dialogue.IsTextScrolling() && GameInputManager.GetKeyDown(GameInputManager.Control.SelectOrLeftMouse) && !changingExpression;
		}
		if (tutorialStep == 3)
		{
			Co.Animate(0.2f, f => Music.Dip(f.Lerp(0.25f, 1)));
			HideDialogue();
			arrow.Hide();
			PopupManager.Close();
			Co.Wait(1).Then(() => gameObject.Deactivate());
		}
		tutorialStep++;
	}

	public void LateUpdate()
	{
		// Escape is polled every frame while the tutorial is active and repeats step 3's teardown.
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			Co.Animate(0.2f, f => Music.Dip(f.Lerp(0.25f, 1)));
			HideDialogue();
			arrow.Hide();
			PopupManager.Close();
			Co.Wait(1).Then(() => gameObject.Deactivate());
		}
	}
}
