/*
 * Treats mouse button 0 as two virtual buttons for the left and right halves of the screen. Each
 * button state is recomputed on every read by invoking its delegate. The Obsolete attribute makes
 * the compiler warn wherever the class is used.
 */
using System;
using UnityEngine;

namespace Mivoza {
  [Obsolete]
  public class MobileInput {
    /// <summary>
    /// A press exactly at viewport x 0.5 belongs to neither side.
    /// </summary>
    public static VirtualButton leftSide = new VirtualButton {
      isPressedFunc = () => Input.GetMouseButton(0) && viewportPos.x < 0.5f,
      wasPressedFunc = () => Input.GetMouseButtonDown(0) && viewportPos.x < 0.5f,
      wasReleasedFunc = () => Input.GetMouseButtonUp(0) && viewportPos.x < 0.5f,
    };

    public static VirtualButton rightSide = new VirtualButton {
      isPressedFunc = () => Input.GetMouseButton(0) && viewportPos.x > 0.5f,
      wasPressedFunc = () => Input.GetMouseButtonDown(0) && viewportPos.x > 0.5f,
      wasReleasedFunc = () => Input.GetMouseButtonUp(0) && viewportPos.x > 0.5f,
    };

    /// <summary>
    /// Divides the mouse position by the screen size to get 0–1 coordinates; for example, x 0.3
    /// makes only leftSide report.
    /// </summary>
    static Vector2 viewportPos => new Vector2(Input.mousePosition.x / Screen.width.ToFloat(), Input.mousePosition.y / Screen.height.ToFloat());
  
    public class VirtualButton {
      public Func<bool> isPressedFunc;
      public Func<bool> wasPressedFunc;
      public Func<bool> wasReleasedFunc;
      /// <summary>
      /// Reading a state whose delegate was never assigned throws NullReferenceException.
      /// </summary>
      public bool isPressed => isPressedFunc.Invoke();
      public bool wasPressedThisFrame => wasPressedFunc.Invoke();
      public bool wasReleasedThisFrame => wasReleasedFunc.Invoke();
    }
  }
}
