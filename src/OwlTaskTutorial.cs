/*
 * Runs a four-step owl tasks intro: each NextStep call performs the branch for the current
 * tutorialStep and then advances it, so calls after step 3 match no branch and only increase the
 * counter.
 */
using Mivoza;
using Random = UnityEngine.Random;

public class OwlTaskTutorial : MenuTutorial
{
    public override void NextStep()
    {
        if (tutorialStep == 0)
        {
            // Over 0.2 s the music dip goes from 1 down to 0.25, and step 3 runs the reverse.
            Co.Animate(0.2f, f => Music.Dip(f.Lerp(1, 0.25f)), Co.Ease.Linear);
            arrow.Hide();
            ShowDialogueSmall("My name is *Headmaster Hoot* and I’ve been *teaching* ducks like you for as long as I can remember", scroll: 0.03f);
            // The step completes only once scrolling has ended and no expression change is
            // running, so a click during scrolling does nothing.
            stepCompleteCondition = () => !Dialogue.IsTextScrolling() && GameInputManager.GetKeyDown(GameInputManager.Control.SelectOrLeftMouse) && !changingExpression;
        }
        if (tutorialStep == 1)
        {
            ShowDialogueSmall("I’d be happy to open up a *School* in your flock, so that your ducks can increase their *skill grades*", scroll: 0.03f);
            stepCompleteCondition = () => !Dialogue.IsTextScrolling() && GameInputManager.GetKeyDown(GameInputManager.Control.SelectOrLeftMouse) && !changingExpression;
        }
        if (tutorialStep == 2)
        {
            ShowDialogueSmall("But first I need to see if you’re ready. *Complete my tasks* and you might be worthy of my tutelage!", scroll: 0.03f);
            stepCompleteCondition = () => !Dialogue.IsTextScrolling() && GameInputManager.GetKeyDown(GameInputManager.Control.SelectOrLeftMouse) && !changingExpression;
        }
        if (tutorialStep == 3)
        {
            Co.Animate(0.2f, f => Music.Dip(f.Lerp(0.25f, 1)), Co.Ease.Linear);
            
            HideDialogue();
            arrow.Hide();
            PopupManager.Close();
            
            // The flag is set before the completion check runs, and the object is deactivated one
            // second later.
            SaveData.profile.owlTasksActivated = true;
            OwlTasks.CheckTaskCompletion();

            Co.Wait(1).Then(() => gameObject.Deactivate());
        }

        tutorialStep++;
    }
}
