/*
 * Forwards clicks and value changes from the TMP_Dropdown on the same GameObject to inspector-set
 * UnityEvents, without passing on the selected index.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class DropdownEventHandller : MonoBehaviour, IPointerClickHandler, IDeselectHandler
{
    public UnityEvent OnClickEvent;
    public UnityEvent OnValueChangeEvent;


    void OnEnable()
    {
        // Paired with the removal in OnDisable so that re-enabling never registers the handler
        // twice.
        GetComponent<TMP_Dropdown>().onValueChanged.AddListener(OnValueChanged_Dropdown);
    }

    void OnDisable()
    {
        GetComponent<TMP_Dropdown>().onValueChanged.RemoveListener(OnValueChanged_Dropdown);
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        OnClickEvent?.Invoke();
    }

    private void OnValueChanged_Dropdown(int value)
    {
        OnValueChangeEvent?.Invoke();
    }
    
    public void OnDeselect(BaseEventData eventData) 
    { 
        
    }
}
