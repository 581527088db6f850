/*
 * Shows a team name popup prefilled with the saved name or a generated one. Submit passes the text
 * to onSubmit and closes only when the text is non-empty; random refills the field; close calls
 * onClose and closes.
 */
using System;
using UnityEngine.Events;
using Mivoza;

public class NameEntry : PopupManager.Popup
{
	public Action<string> onSubmit;
	TMPro.TMP_InputField input;
	public Action onClose;

	public override void Show()
	{
		prefabName = "NameEntry";
		base.Show();

		// The three buttons are assigned in the order GetComponentsInChildren returns them.
		window.GetComponentsInChildren<ButtonMivoza>().Extract(out var randomButton, out var closeButton, out var submitButton);
		input = window.GetComponentInChildren<TMPro.TMP_InputField>();
		if (SaveData.profile.tournamentTeamName == "")
			RandomiseName();
		else
			input.text = SaveData.profile.tournamentTeamName;

		submitButton.onClick.AddListener(() =>
		{
			if (!String.IsNullOrEmpty(input.text))
			{
				onSubmit?.Invoke(input.text);
				PopupManager.Close();
			}
		});
		randomButton.onClick.AddListener(()=> RandomiseName());

		closeButton.onClick.AddListener(() =>
		{
			onClose(); 
			PopupManager.Close();
		});
	}

	void RandomiseName()
	{
		// Overwrites whatever the player has typed in the field.
		var name = TeamNameGenerator.GenerateName();
		input.text = name;
	}
}
