/*
 * A scripted dialogue for the smuggler runs one step per NextStep call, tracked by tutorialStep.
 * isShopClosedMessage picks one of two four-step scripts. Steps 0–2 each show a line and set
 * stepCompleteCondition: the text must have finished scrolling, select must be pressed, and no
 * expression change may be in progress. Step 0 dips the music. Step 3 restores the music, hides
 * the dialogue, closes a popup and deactivates the object one second later. Only the intro script
 * marks the mallard tasks as activated.
 */
using UI;
using UnityEngine;
using Mivoza;

public class MallardTaskTutorial : MenuTutorial
{
    /// <summary>
    /// Set by the smuggler's Shop action right after instantiation. It is read on every step, so it
    /// picks the script for the whole run.
    /// </summary>
    public bool isShopClosedMessage;

    public override void NextStep()
    {
        if (isShopClosedMessage)
        {
            if (tutorialStep == 0)
            {
                // Music fades from full volume to 25% over 0.2 seconds. Step 3 reverses this.
                Co.Animate(0.2f, f => Music.Dip(f.Lerp(1f, 0.25f)), Co.Ease.Linear);
                arrow.Hide();
                ShowDialogueSmall("I don't trust you yet, kid", false);
                stepCompleteCondition = () => !Dialogue.IsTextScrolling() && GameInputManager.GetKeyDown(GameInputManager.Control.SelectOrLeftMouse) && !changingExpression;
            }
            if (tutorialStep == 1)
            {
                ShowDialogueSmall("Complete more of my *tasks* and then I might sell you some *rare items*", false);
                stepCompleteCondition = () => !Dialogue.IsTextScrolling() && GameInputManager.GetKeyDown(GameInputManager.Control.SelectOrLeftMouse) && !changingExpression;
            }
            if (tutorialStep == 2)
            {
                // The remaining count is computed when this step shows. For example, 2 completed
                // tasks gives "*3 more* tasks should do it".
                ShowDialogueSmall("*" + (5 - MallardTasks.completedMallardTaskIds.Count) + " more* tasks should do it", false);
                stepCompleteCondition = () => !Dialogue.IsTextScrolling() && GameInputManager.GetKeyDown(GameInputManager.Control.SelectOrLeftMouse) && !changingExpression;
            }
            if (tutorialStep == 3)
            {
                Co.Animate(0.2f, f => Music.Dip(f.Lerp(0.25f, 1f)), Co.Ease.Linear);
                HideDialogue();
                arrow.Hide();
                // Closes the placeholder popup that the smuggler queued with sort order 10.
                PopupManager.Close(false);

                Co.Wait(1).Then(() => gameObject.Deactivate());
            }
        }
        else
        {


            if (tutorialStep == 0)
            {
                Co.Animate(0.2f, f => Music.Dip(f.Lerp(1f, 0.25f)), Co.Ease.Linear);
                arrow.Hide();
                ShowDialogueSmall("I'm *Platy,* the *Mallard Gang's* chief smuggler", false);
                stepCompleteCondition = () => !Dialogue.IsTextScrolling() && GameInputManager.GetKeyDown(GameInputManager.Control.SelectOrLeftMouse) && !changingExpression;
            }
            if (tutorialStep == 1)
            {
                ShowDialogueSmall("I can sell you *items* that you can't get anywhere else, but first I need to know if you can be trusted", false);
                stepCompleteCondition = () => !Dialogue.IsTextScrolling() && GameInputManager.GetKeyDown(GameInputManager.Control.SelectOrLeftMouse) && !changingExpression;
            }
            if (tutorialStep == 2)
            {
                ShowDialogueSmall("Complete my *tasks.* The more you complete, the more *items* I will sell you", false);
                stepCompleteCondition = () => !Dialogue.IsTextScrolling() && GameInputManager.GetKeyDown(GameInputManager.Control.SelectOrLeftMouse) && !changingExpression;
            }
            if (tutorialStep == 3)
            {
                Co.Animate(0.2f, f => Music.Dip(f.Lerp(0.25f, 1f)), Co.Ease.Linear);
                HideDialogue();
                arrow.Hide();
                PopupManager.Close(false);

                // Setting this flag stops the smuggler's bubble and lets its alert and task menu
                // work. CheckTaskCompletion then runs against the now-active tasks.
                SaveData.profile.mallardTasksActivated = true;
                MallardTasks.CheckTaskCompletion();

                Co.Wait(1).Then(() => gameObject.Deactivate());
            }
        }

        // The increment runs after whichever step matched, so the next call plays the following
        // step. Values above 3 match no branch and do nothing.
        tutorialStep++;
    }
}
