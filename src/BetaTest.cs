/*
 * Shows a password popup that leads to the Splash scene. A wrong entry queues an error message and
 * a fresh BetaTest popup, then closes this one.
 */
using System.Linq;
using UnityEngine;
using Mivoza;
using static Mivoza.PopupManager;
using UnityEngine.SceneManagement;
using TMPro;
using Unity.Mathematics;

public class BetaTest : Popup
{
    public override void Show()
    {
        prefabName = "BetaTest";
        base.Show();

        window.GetComponentsInChildren<ButtonMivoza>().Extract(out ButtonMivoza confirmButton);
        TMP_InputField input = window.GetComponentInChildren<TMP_InputField>();

        confirmButton.onClick.AddListener(() => 
        {
            if (input.text == GetPassword())
            {
                Transition.ToScene("Splash");
            }
            else
            {
                PopupManager.AddToQueue(new SingleButtonNoTitle() {
                    message = "Incorrect password!",
                    buttonLabel = "Retry"
                });
                PopupManager.AddToQueue(new BetaTest());
                Close(false);
            }
        });
    }

    /// <summary>
    /// The password is the first ten characters of MD5.Encrypt over the Epoch day count joined to a
    /// salt, so it changes with that count. GetPasswordTomorrow uses the next count.
    /// </summary>
    public static string GetPassword() => new string(MD5.Encrypt(string.Concat(Epoch.daysSince2020.ToString(), "YOUR_PASSWORD_SALT")).Take(10).ToArray());
    public static string GetPasswordTomorrow() => new string(MD5.Encrypt(string.Concat((Epoch.daysSince2020 + 1).ToString(), "YOUR_PASSWORD_SALT")).Take(10).ToArray());
}
