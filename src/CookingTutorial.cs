/*
 * Walks the player through making a meal in the cooking UI. On each call, NextStep sets up the
 * dialogue, arrow and stepCompleteCondition for the current tutorialStep, then increments it.
 * Every condition also needs timeSinceLastStep of at least 1 second, so no step completes in the
 * moment it appears. The last step closes the popup, sets the profile flags and starts the
 * follow-up dialogue.
 */
using System.Linq;
using UnityEngine;
using Mivoza;
using Cooking;

public class CookingTutorial : MenuTutorial
{
    private float timeSinceLastStep;
    protected override void Update()
    {
        base.Update();
        // Growth stops once the timer reaches 1, since it is only ever compared against 1.
        if (timeSinceLastStep < 1f) timeSinceLastStep += Time.deltaTime;
    }

    public override void NextStep()
    {
        timeSinceLastStep = 0;
        if (tutorialStep == 0)
        {
            ShowDialogueSmall("Let’s make some *chopped duckroot!* Click the *make a new meal* button");
            // The button is selected one frame later rather than immediately.
            Mivoza.Co.WaitForFrames(1).Then(() => CookingUIManager.instance.makeAMealButton.Select());
            arrow.Show(new Vector3(-30, 335));
            stepCompleteCondition = () => CookingUIManager.instance.makeSection.activeSelf && timeSinceLastStep >= 1;
        }
        if (tutorialStep == 1)
        {
            ShowDialogueSmall("Click the *+1* button to add a duckroot to the cooking pot");
            Mivoza.Co.WaitForFrames(1).Then(() => CookingUIManager.instance.addIngredientButton.Select());
            arrow.Show(new Vector3(415, 40));
            stepCompleteCondition = () => CookingUIManager.instance.pot.Count > 0 && timeSinceLastStep >= 1;
        }
        if (tutorialStep == 2)
        {
            ShowDialogueSmall("We need *3 duckroot* in the the pot to make *chopped duckroot*");
            arrow.Show(new Vector3(415, 40));
            // The stack counts must sum to exactly 3, so a pot holding 4 does not pass.
            stepCompleteCondition = () => CookingUIManager.instance.pot.Sum(i => i.stackCount) == 3 && timeSinceLastStep >= 1;
        }
        if (tutorialStep == 3)
        {
            ShowDialogueSmall("Your cooking pot looks ready to go! Now press the *cook button*", true);
            CookingUIManager.instance.cookButton.Select();
            arrow.Show(new Vector3(490, -290));
            // After cooking, step 3 completes when the left panel hides. Step 4 waits for the
            // right panel to show, and step 5 waits for it to hide again.
            stepCompleteCondition = () => !CookingUIManager.instance.showLeftPanel && timeSinceLastStep >= 1;
        }
        if (tutorialStep == 4)
        {
            HideDialogue();
            arrow.Hide();
            stepCompleteCondition = () => CookingUIManager.instance.showRightPanel && timeSinceLastStep >= 1;
        }
        if (tutorialStep == 5)
        {
            ShowDialogueSmall("Mmm... smells delicious! Click on a duck to feed them");
            arrow.Show(new Vector3(210, 300));
            stepCompleteCondition = () => !CookingUIManager.instance.showRightPanel && timeSinceLastStep >= 1;
        }
        if (tutorialStep == 6)
        {
            HideDialogue();
            arrow.Hide();
            PopupManager.Close();
            // The almost-complete flag is set at once. The complete flag, which enables the
            // overworld pot, is set one second later along with deactivation.
            Mivoza.Co.Wait(1).Then(() => {
                gameObject.Deactivate();
                SaveData.profile.cookingTutorialComplete = true;
            });
            SaveData.profile.cookingTutorialAlmostComplete = true;
            MonaTutorial.instance.GetComponent<Overworld.OverworldNpcAnimal>().StartDialogue();
        }
        // The checks above are separate ifs, but only one matches, because tutorialStep changes
        // only here.
        tutorialStep++;
    }
}
