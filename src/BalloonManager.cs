/*
 * Runs the hot air balloon mini game. It moves this camera object after the balloon, and opens the
 * exit menu when any of four menu keys is pressed. The round ends either by GameOver, when the
 * balloon pops, or by FinishedGame, when the key is touched. Both endings set the shared dead
 * flag, so only the first one acts, and the camera stops following after that.
 */
using UnityEngine;
using Mivoza;

public class BalloonManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so HotAirBalloon can reach it to report a pop.
    /// </summary>
    public static BalloonManager instance;
    public GameObject balloon, key;
    Vector3 velocity;
    public float camDistanceNear, camDistanceFar;
    Vector3 targetPosition;
    HotAirBalloon hotAirBalloon;
    float targetYPosition;
    float yPositionSmooth;

    internal bool dead;
    float timeLastRefreshed;

    void Awake()
    {
        instance = this;
        hotAirBalloon = balloon.GetComponent<HotAirBalloon>();
    }

    void Start()
    {
        // Hands FinishedGame to the OnCollisionEnter helper on the key's rigidbody, so touching
        // the key ends the game as a win.
        key.GetComponent<Rigidbody>().OnCollisionEnter(_ => FinishedGame());
        PopupManager.AddToQueue(new MiniGameIntro { showCountDown = true, title = "Hot Air Balloon", controls = "Use <sprite=0> to move up and down", instructions = "Don't pop the balloon!" });
    }

    void Update()
    {
        if (dead)
            return;

        // Aims 3.5 units above the balloon and pulls back along z. The pull-back distance moves
        // from camDistanceNear toward camDistanceFar as the balloon's zoom rises from 0 to 1 after
        // takeoff.
        targetPosition = balloon.transform.position + Vector3.up * 3.5f + Vector3.back * hotAirBalloon.zoom.Lerp(camDistanceNear, camDistanceFar);

        transform.position = Vector3.SmoothDamp(transform.position, targetPosition, ref velocity, 0.1f);

        //Exit mini game
        if (GameInputManager.GetKeyDown(GameInputManager.Control.Menu) ||
            GameInputManager.GetKeyDown(GameInputManager.Control.Cancel) ||
            GameInputManager.GetKeyDown(GameInputManager.Control.Pause) ||
            GameInputManager.GetKeyDown(GameInputManager.Control.Quit))
        {
            PauseMenu.Open("Would you like to exit the mini game?", "Crystal Desert");
        }
    }

    public void GameOver()
    {
        if (dead)
            return;

        dead = true;
        // The retry popup appears 1.5 seconds after the pop. Okay reloads the current scene, and
        // Give up returns to Crystal Desert.
        Co.Wait(1.5f).Then(() =>
        {
            PopupManager.AddToQueue(new TwoButtonTitle
            {
                title = "Balloon popped!",
                message = "Oh no, you fell from the sky! Try again?",
                rightButtonLabel = "Okay",
                leftButtonLabel = "Give up",
                leftButtonAction = () => Transition.ToScene("Crystal Desert"),
                rightButtonAction = () => Transition.ToScene(Game.sceneName),

            });
        });
    }

    /// <summary>
    /// Ignored once the game has ended, so the item and ticket are granted only once.
    /// </summary>
    public void FinishedGame()
    {
        if (dead)
            return;

        dead = true;
        Debug.Log("You won");
        Inventory.AddItem(new SpecialItem(21));
        SaveData.WinTournamentTicket("PimplesTheClown");
        Transition.ToScene("Crystal Desert");
    }
}
