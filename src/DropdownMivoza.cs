/*
 * Drives a dropdown made of a closed button and an open menu whose options Init builds from
 * label/action pairs and Clear removes. The static openDropdown keeps one menu open at a time:
 * Open closes any other open dropdown first, and Close clears the reference. Open records the
 * current option so Cancel can restore it, while picking an option calls Close with that option's
 * index and updates the label. Each open also wires wrap-around navigation through the option
 * buttons and selects the first.
 */
using UnityEngine;
using UnityEngine.Serialization;
using TMPro;
using Mivoza;
using System.Collections.Generic;
using System;
using System.Linq;


public class DropdownMivoza : MonoBehaviour
{
	internal int selectedOption = -1;
	public GameObject button;
	public GameObject openMenu;
	public TextMeshProUGUI buttonLabel;
	public RectTransform menuContainer;
	public GameObject optionPrefab;
	public GameObject separatorLinePrefab;
	public bool setAsLastSiblingOnOpen;
	public bool returnSelectionOnClose;
	public ButtonMivoza buttonMivoza;
	internal static DropdownMivoza openDropdown;
	[FormerlySerializedAs("dontOpenIfFalse")]
	public bool shakeIfCantOpen;
	internal Func<bool> checkIfCanOpen;
	List<DropdownOption> dropdownOptions = new List<DropdownOption>();
	int oldOption = -1;
    
    /// <summary>
    /// The curve starts and ends at 0 and swings between about 1 and -0.84 with shrinking peaks, so
    /// the shake dies out.
    /// </summary>
    AnimationCurve shake = new AnimationCurve(
                new Keyframe(0f, 0f, 6.644458f, 6.644458f),
                new Keyframe(0.150086f, 0.9972404f, 0.002609492f, 0.002609492f),
                new Keyframe(0.4013205f, -0.8402114f, 0.3656134f, 0.3656134f),
                new Keyframe(0.6110271f, 0.5480115f, 0.03461241f, 0.03461241f),
                new Keyframe(0.8174006f, -0.2141113f, 0.07808285f, 0.07808285f),
                new Keyframe(1f, 0f, -0.002594831f, -0.002594831f));
	

	public void Open()
	{
		if (shakeIfCantOpen && checkIfCanOpen != null && !checkIfCanOpen())
		{
			// With f taken from the curve, local x moves between about 163 and 200 around 180 over
			// half a second.
			Co.Animate(0.5f, (f) => transform.SetLocalPosX(180 + f * 20), shake);
			return;
		}
		button.Deactivate();
		openMenu.Activate();
		ResetSelections();
		if (setAsLastSiblingOnOpen)
			transform.SetAsLastSibling();
		
		// The previous dropdown is closed with its own current selection, so its label stays as it
		// was.
		if (openDropdown)
			openDropdown.Close(openDropdown.selectedOption);
		openDropdown = this;
			
		// Saved before any choice so Cancel can put it back.
		oldOption = openDropdown.selectedOption;
	}
	
    void Update()
    {
    	// Every instance polls, but Close sets openDropdown to null, so only the first instance to
    	// see Cancel closes it.
    	if (GameInputManager.GetKeyDown(GameInputManager.Control.Cancel) && openDropdown)
    		openDropdown.Close(openDropdown.oldOption);
    }

	public void ApplySelectedSort() 
	{
		// The option's onClick runs its action and then closes the dropdown with that option's
		// index.
		dropdownOptions[selectedOption].button.onClick.Invoke();
	}
	
	public void Init((string, Action)[] options, int selectedOption = 0)
	{
		this.selectedOption = selectedOption;
		buttonLabel.text = options[selectedOption].Item1;
		// Each option takes 62 units plus 8 padding, so three options give 194. Option i sits at
		// -35 - 62i and separator i at -66 - 62i, halfway between options i and i+1, with one
		// fewer separator than options.
		var height = 8 + 62 * options.Length;
		menuContainer.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
		
		for (int i = 0; i < options.Length; i++)
		{
			var o = Instantiate(optionPrefab, menuContainer.transform, false).GetComponent<DropdownOption>();
			o.Init(options[i].Item1, options[i].Item2, i);
			o.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, -35 + -i * 62);
			dropdownOptions.Add(o);
		}
		
		for (int i = 0; i < options.Length-1; i++)
			Instantiate(separatorLinePrefab, menuContainer.transform, false).GetComponent<RectTransform>().anchoredPosition = new Vector2(0, -66 + -i * 62);
	}


	public void Clear()
	{
		dropdownOptions.ForEach(Destroy);
		dropdownOptions.Clear();
		var i = -1;
		// The first two children of the container are kept and every later one is destroyed.
		foreach (Transform t in menuContainer.transform)
		{
			i++;
			if (i > 1)
			Destroy(t.gameObject);
		}
	}

	void ResetSelections()
	{
		var buttons = dropdownOptions.Select(p => p.GetComponentInChildren<ButtonMivoza>()).ToArray();
		
		if (buttons.Length < 1) return;
		if (buttons.Length == 1)
		{
			buttons[0].Select();
			return;
		}
		
		// The first button's up target is the last and the last's down target is the first, so
		// navigation wraps around.
		ExtensionMethods.SetSelectOnUp(buttons[0], buttons.Last());
		ExtensionMethods.SetSelectOnDown(buttons[0], buttons[1]);
		
		for (int i = 1; i < buttons.Length-1; i++)
		{
			ExtensionMethods.SetSelectOnUp(buttons[i], buttons[i-1]);
			ExtensionMethods.SetSelectOnDown(buttons[i], buttons[i+1]);
		}
		
		ExtensionMethods.SetSelectOnUp(buttons[buttons.Length-1], buttons[buttons.Length-2]);
		ExtensionMethods.SetSelectOnDown(buttons[buttons.Length-1], buttons[0]);
		
		buttons[0].Select();
	}

	public void Close(int selectedOption)
	{
		this.selectedOption = selectedOption;
		// An index out of range, such as -1, leaves the label unchanged.
		if (this.selectedOption >= 0 && this.selectedOption < dropdownOptions.Count)
			buttonLabel.text = dropdownOptions[this.selectedOption].label.text;
		
		button.Activate();
		openMenu.Deactivate();
		if (openDropdown == this)
			openDropdown = null;
			
		if (returnSelectionOnClose)
			button.GetComponentInChildren<ButtonMivoza>().Select();
	}
}
