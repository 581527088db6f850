/*
 * Routes Unity UI input through the game's own control mapping. On Awake the component registers
 * itself as the override on a StandaloneInputModule on the same object. UI submit, cancel and
 * navigation axes then read GameInputManager controls instead of Unity's input axes.
 */
using UnityEngine.EventSystems;

public class CustomBaseInput : BaseInput
{
  protected override void Awake()
  {
    StandaloneInputModule inputModule = GetComponent<StandaloneInputModule>();
    if (inputModule)
    {
      inputModule.inputOverride = this;
    }
  }

  public override bool GetButtonDown(string buttonName)
  {
    // Only "Submit" and "Cancel" are mapped; any other button name falls through to false.
    if (buttonName == "Submit")
    {
      if (GameInputManager.GetKeyDown(GameInputManager.Control.Select))
      {
        return true;
      }
    }
    else if (buttonName == "Cancel")
    {
      if (GameInputManager.GetKeyDown(GameInputManager.Control.Cancel))
      {
        return true;
      }
    }

    return false;
  }

  public override float GetAxisRaw(string axisName)
  {
    switch (axisName)
    {
      // Axis names other than these two return 0, so unmapped axes never move UI selection.
      case "Horizontal": return GameInputManager.HorizontalMain();
      case "Vertical": return GameInputManager.VerticalMain();
    }

    return 0;
  }
}
