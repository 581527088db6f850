/*
 * Popup type for the smuggler's task list, adding nothing to its base.
 */
using UnityEngine;

public class SmugglerTasks : Mivoza.PopupManager.Popup
{
}
