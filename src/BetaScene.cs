/*
 * Queues a BetaTest popup when the scene starts, and exposes two methods that print the results of
 * BetaTest's two password getters.
 */
using UnityEngine;
using Mivoza;

public class BetaScene : MonoBehaviour
{
    private void Start()
    {
        var emailFirst = new BetaTest();
        PopupManager.AddToQueue(emailFirst);
    }

    public void GetPassword()
    {
        print(BetaTest.GetPassword());
    }

    public void GetPasswordTomorrow()
    {
        print(BetaTest.GetPasswordTomorrow());
    }
}
