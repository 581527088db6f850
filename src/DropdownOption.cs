/*
 * Shows one dropdown entry, highlighted while it is the EventSystem's selected object; a click
 * runs its action, then closes the parent dropdown with its index.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;
using System;


public class DropdownOption : MonoBehaviour, IPointerEnterHandler
{
	public TextMeshProUGUI label;
	public ButtonMivoza button;
	
	Color grey = new Color(0.66f, 0.66f, 0.66f);
	int id;
	
	public void Init(string labelText, Action action, int id)
	{
		this.id = id;
		label.text = labelText;
		button.onClick.AddListener(() => 
		{
			action.Invoke();
			GetComponentInParent<DropdownMivoza>().Close(id);
		});
	}
	
	void Update() 
	{
		var selected = EventSystem.current.currentSelectedGameObject == gameObject;
		label.color = selected ? Color.white : grey;
		button.image.color = selected ? grey : Color.clear;
	}
	
	public void OnPointerEnter(PointerEventData eventData) 
	{
		// Hovering selects the button, so mouse and keyboard share one highlight.
		button.Select();
	}
}
