/*
 * Binds one settings-menu row to a saved gamepad binding for either a control or an axis, displays
 * it, and lets the player rebind it with a gamepad input or toggle its inversion. Each change
 * calls GameInputManager.RefreshControlMapping so the live mapping follows at once.
 */
using UnityEngine;
using TMPro;
using Mivoza;
using UnityEngine.Serialization;
using static GameInputManager;

public class GamepadUIControl : MonoBehaviour
{
	public ButtonMivoza button;
	public TextMeshProUGUI buttonText;
	[FormerlySerializedAs("gamepadControl")] public Control control;
	[FormerlySerializedAs("gamepadAxis")] public GamepadAxis axisControl;
	public GameObject invertedButton;

	SaveData.Settings.GamepadSetting setting;

	bool waiting;
	
	void Start()
	{
		LinkSetting();
		RefreshText();
	}

	/// <summary>
	/// If both fields are set, the axis lookup replaces the control lookup and an error is logged.
	/// A binding that is not found is created from the defaults and added to the saved list.
	/// </summary>
	public void LinkSetting()
	{
		if (control != Control.None)
		{
			setting = SaveData.settings.gamepadSettings.Find(x => x.control == control);
		}
		if (axisControl != GamepadAxis.None)
		{
			setting = SaveData.settings.gamepadSettings.Find(x => x.axisControl == axisControl);

		}

		if (control != Control.None && axisControl != GamepadAxis.None)
		{
			Debug.LogError($"Cant have both axis and button control: {control} axis: {axisControl}");
		}

		if (control != Control.None && setting == null)
		{
			setting = AddDefaultSetting(control);
		}

		if (axisControl != GamepadAxis.None && setting == null)
		{
			setting = AddDefaultSetting(axisControl);
		}

		if (invertedButton)
		{
			invertedButton.GetComponent<CanvasGroup>().alpha = setting.inverted ? 1f : 0.45f;
		}
	}

	public void RefreshText()
	{
		if (setting == null)
		{
			buttonText.text = "ERROR";
			return;
		}
		
		// The raw axis index is shown, one lower than the Unity name it reads: index 5 displays
		// "Axis 5" but reads "Axis 6".
		buttonText.text = setting.key.ToString().SanitiseJoystickString();
		
		if (setting.axis != -1)
		{
			buttonText.text = $"Axis {setting.axis}";
		}
	}

	public void ButtonPressed()
	{
		buttonText.text = "Press any key";

		// A repeat click while waiting only resets the prompt text.
		if (waiting)
		{
			return;
		}

		waiting = true;
		
		GameInputManager.ResetBaseStoredAxisValue();
		
		// A keyboard key also ends the wait, but the binding changes only if AnyGamePadPress finds
		// a gamepad input again inside the callback.
		Co.WaitOneFrame().WaitUntil(() => GameInputManager.AnyGamePadPress(true, out _, out _) || Input.anyKeyDown).Then(() =>
		{
			if (GameInputManager.AnyGamePadPress(true, out KeyCode? keyPressed, out int axisPressed))
			{
				setting.key = keyPressed;
				setting.axis = axisPressed;
			}
			RefreshText();
			GameInputManager.RefreshControlMapping();
			waiting = false;
		});
	}

	public void Invert()
	{
		if (!invertedButton)
		{
			return;
		}
		
		// Only rows with an invertedButton can toggle inversion.
		setting.inverted = !setting.inverted;
		invertedButton.GetComponent<CanvasGroup>().alpha = setting.inverted ? 1f : 0.45f;
		GameInputManager.RefreshControlMapping();
	}
}
