/*
 * Builds a generic popup with a title and text buttons at a world position. Each static Show
 * variant refuses to open while another menu still exists, instantiates the prefab through
 * ResourcesCache and calls one Init overload. InitCommon creates the buttons and links their
 * navigation, and SetBackgroundHeight sizes the panel to the button count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Mivoza;
using Random = UnityEngine.Random;


public class ContextMenu : ContextMenuBase
{
    public TextMeshProUGUI titleLabel;
    public RectTransform shadow;
    public GameObject buttonPrefab;
    public ButtonMivoza closeButton;
    List<ButtonMivoza> buttonObjects = new List<ButtonMivoza>();

    public static void Show(Vector3 worldPosition, string title, params (string text, Action action)[] buttons)
    {
        // Only this overload also refuses during a scene transition.
        if (instance || Transition.transitioning)
        {
            return;
        }

        instance = ResourcesCache.Instantiate("Context Menu").GetComponent<ContextMenu>();
        instance.Init(worldPosition, title, buttons);
    }
    
    public static void ShowWithoutCloseButton(
        Vector3 worldPosition, 
        string title, 
        params (string text, Action action)[] buttons)
    {
        if (instance)
        {
            return;
        }

        instance = ResourcesCache.Instantiate("Context Menu").GetComponent<ContextMenu>();
        var buttons1 = instance.GetComponentsInChildren<Button>();
        // Removes the last Button already in the prefab before any menu buttons are added; Unity's
        // Destroy takes effect at the end of the frame.
        Destroy(buttons1[^1].gameObject);
        instance.Init(worldPosition, title, buttons);
    }

    public static void Show(
        Vector3 worldPosition, 
        string title, 
        Func<bool> checkForClose, 
        params (string text, Action action)[] buttons)
    {
        if (instance)
        {
            return;
        }

        instance = ResourcesCache.Instantiate("Context Menu").GetComponent<ContextMenu>();
        instance.Init(worldPosition, title, buttons, checkForClose);
    }
    
    public static void Show(
        Vector3 worldPosition, 
        string title, 
        Action afterCloseAction, 
        params (string text, Action action)[] buttons)
    {
        if (instance)
        {
            return;
        }

        instance = ResourcesCache.Instantiate("Context Menu").GetComponent<ContextMenu>();
        instance.Init(worldPosition, title, buttons, afterCloseAction);
    }

    /// <summary>
    /// Unity's bool conversion of a destroyed object is false, so this turns false once a closed
    /// menu has been destroyed.
    /// </summary>
    public static bool isShowing => (bool)instance;

    internal override void Init(
        Vector3 worldPosition, 
        string title, 
        (string text, Action action)[] buttons, 
        Action afterCloseAction = null)
    {
        InitCommon(worldPosition, title, buttons);
        this.afterCloseAction = afterCloseAction;

        // Grows by 110 per button from 190 for one: 3 buttons give 410, and 0 buttons give 80,
        // which Max raises to 115.
        var height = 190 + 110 * (buttons.Length - 1);
        height = Mathf.Max(height, 115);

        SetBackgroundHeight(height);
    }

    /// <summary>
    /// This is mostly same as the other but this one store nullable afterCheckForClose method so when value isn't null on check it will close the menu
    /// </summary>
    internal override void Init(
        Vector3 worldPosition, 
        string title, 
        (string text, Action action)[] buttons,
        Func<bool> checkForClose)
    {
        InitCommon(worldPosition, title, buttons);
        this.checkForClose =
            checkForClose;

        // Same formula as above, but without the 115 floor.
        var height = 190 + 110 * (buttons.Length - 1);

        SetBackgroundHeight(height);
    }

    void InitCommon(Vector3 worldPosition, string title, (string text, Action action)[] buttons)
    {
        titleLabel.text = title;
        this.worldPosition = worldPosition;

        for (var i = 0; i < buttons.Length; i++)
        {
            print($"Creating button with label: {buttons[i].text}");
            var button = Instantiate(buttonPrefab, inside, false);
            // Buttons stack downward 105 units apart: i = 0 sits at -125 and i = 2 at -335.
            button.transform.localPosition = Vector3.up * (-125 - i * 105);
            button.GetComponentInChildren<TextMeshProUGUI>().text = buttons[i].text;

            // The click closure captures this per-iteration copy; the shared loop variable would
            // equal buttons.Length by the time any button is clicked.
            var id = i;
            var buttonObject = button.GetComponentInChildren<ButtonMivoza>();

            // The first button navigates up to closeButton and closeButton down to it; each later
            // button links up and down with the previous one.
            buttonObject.SetSelectOnUp(i == 0 ? closeButton : buttonObjects.Last());
            if (i == 0)
            {
                closeButton.SetSelectOnDown(buttonObject);
            }
            else
            {
                buttonObjects.Last().SetSelectOnDown(buttonObject);
            }

            // A click runs the caller's action before closing, so the action still sees the menu
            // open.
            buttonObject.onClick.AddListener(() =>
            {
                buttons[id].action();
                Close();
            });

            buttonObjects.Add(buttonObject);

            if (i > 0)
            {
                buttonObjects[i - 1].SetSelectOnDown(buttonObjects[i]);
                buttonObjects[i].SetSelectOnUp(buttonObjects[i - 1]);
            }
        }

        // Gives the first button focus so controller input starts in the list.
        buttonObjects.First().Select();

        // Captured after the buttons exist; Update uses it when followWorldPosition is off.
        startPosition = GetLocalPosition();
    }

    private void SetBackgroundHeight(float height)
    {
        bg.sizeDelta = new Vector2(bg.sizeDelta.x, height);
        shadow.sizeDelta = new Vector2(shadow.sizeDelta.x, height);
        inside.SetLocalPosY(bg.sizeDelta.y / 2);
        // Random offset so each opened menu shakes differently.
        seed = Random.value * 999;
    }
}
