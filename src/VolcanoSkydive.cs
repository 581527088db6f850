/*
 * Runs a falling mini-game. FixedUpdate builds the duck's velocity from input, constant fall speed
 * and this object's yaw, and keeps it within 6 units of the vertical axis. Update smooths the
 * avatar toward the rigidbody, places this object above it, spins its yaw with height and offers
 * an exit menu. Hitting anything ends the run by reloading the scene. Falling below -670 switches
 * cameras, opens the chest, grants the area's tournament ticket, marks the mini-game beaten and
 * travels back to the overworld. The dead flag stops both update loops after either outcome.
 */
using UnityEngine;
using Mivoza;

public class VolcanoSkydive : MonoBehaviour
{
    public Rigidbody duckRb;
    public Avatar avatar;
    public GameObject baseCamera;
    public ParticleSystem splashParticles;
    public AudioClip splashSounds;
    public AudioClip windSound;
    public AudioClip hitSound;
    public PrizeChest prizeChest;
    public float fallSpeed = 20;
    private bool dead;
    private Vector3 camVelocity, duckVelocity, duckVelocityVelocity;

    private void Start()
    {
        avatar.SetWaterLine(-99999);

        avatar.duckAnimation.animator.Play("SkyDive");

        PopupManager.AddToQueue(new MiniGameIntro() { showCountDown = true, title = "Volcano Skydive", controls = "Use <sprite=0> to move", instructions = "Skydive to the bottom!" });
        duckRb.OnCollisionEnter(HitObstacle);

        // Wind starts only after a short delay and then once no popup is showing, which means
        // after the queued intro closes.
        Co.Wait(0.1f).WaitUntil(() => !PopupManager.popupShowing).Then(() =>
        {
            SFX.PlayClip(windSound);
        });
    }
    /// <summary>
    /// The dead check lets only the first collision play effects and restart the scene.
    /// </summary>
    private void HitObstacle(Collision collision)
    {
        if (dead)
            return;
        else
            dead = true;

        print("Playing hit sound");
        SFX.PlayClip(hitSound);

        CameraShaker.RattleLarge();
        RumbleManager.Regular();

        Transition.ToScene(Game.sceneName);
        ResourcesCache.Instantiate("Smoke Particles").transform.position = duckRb.position;
    }
    private void Update()
    {
        if (dead)
            return;

        avatar.transform.position = Vector3.SmoothDamp(avatar.transform.position, duckRb.position, ref camVelocity, 0.1f);
        // Sits two-thirds of the way from the origin to the avatar horizontally and 5 units above
        // it. An avatar at x=6 puts this object at x=4.
        this.transform.position = ((avatar.transform.position * 2f + Vector3.zero) / 3f).WithY(avatar.transform.position.y + 5);

        // Remaps height from the range -650..26 onto 0..360, so the view turns once over the
        // descent: 360 at y=26 and 0 at y=-650.
        float rotationVal = this.transform.position.y.Remap(-650, 26, 0, 360);
        this.transform.eulerAngles = new Vector3(90, rotationVal, 0);

        if (GameInputManager.GetKeyDown(GameInputManager.Control.Menu) || GameInputManager.GetKeyDown(GameInputManager.Control.Cancel) ||
            GameInputManager.GetKeyDown(GameInputManager.Control.Pause) || GameInputManager.GetKeyDown(GameInputManager.Control.Quit))
        {
            // Exiting through this menu calls SaveData.LoseTournamentTicket for this tournament.
            PauseMenu.OpenWithExitAction("Would you like to exit the mini game?", "Volcano Town", () => SaveData.LoseTournamentTicket("Shivers"));
        }

        // Both the active-camera check and setting dead afterward keep the win sequence from
        // running twice.
        if (duckRb.position.y < -670 && !baseCamera.activeSelf)
        {
            baseCamera.Activate();
            CameraFinder.UpdateMainCamera();

            splashParticles.Play();
            SFX.PlayClip(splashSounds);

            // Waits 1s, opens the chest over 1s and waits another 1s before adding the ticket. It
            // then waits for the reward popup to close before setting the overworld spawn point
            // and changing scene.
            Co.Wait(1f).Then(() => prizeChest.AnimateOpening(1f)).Wait(1f).Then(() =>
            {
                Inventory.AddItem(SpecialItem.TournamentTicketForArea(WorldMap.Area.VolcanoTown));
                PopupManager.AddToQueue(new NewThing().InitItem(SpecialItem.TournamentTicketForArea(WorldMap.Area.VolcanoTown)));

                SaveData.GetOverworldArea(WorldMap.Area.VolcanoTown).beatenMiniGame = true;
            }).Wait(0.1f).WaitUntil(() => !PopupManager.popupShowing).Then(() =>
            {
                Overworld.OverworldMainDuck.cachedPosition = new Vector3(-35.37f, 5.21f, 12.932f);
                Overworld.OverworldMainDuck.cachedPositionSceneName = "Volcano Town";

                Transition.ToScene("Volcano Town");
            });


            gameObject.Deactivate();
            duckRb.transform.parent.gameObject.Deactivate();
            dead = true;
        }
    }
    private void FixedUpdate()
    {
        if (dead)
            return;

        Vector3 velocity = new Vector3(GameInputManager.HorizontalMain() * 10, -fallSpeed, GameInputManager.VerticalMain() * 10);
        // Input is rotated by this object's yaw so the controls stay aligned with the spinning
        // view.
        velocity = Quaternion.Euler(0f, transform.eulerAngles.y, 0) * velocity;
        // Smooths the velocity over about 0.1s using the fixed timestep. The large max speed
        // leaves it effectively unclamped.
        duckVelocity = Vector3.SmoothDamp(duckVelocity, velocity, ref duckVelocityVelocity, 0.1f, 9999, Time.fixedDeltaTime);
        duckRb.velocity = duckVelocity;

        avatar.rotationOffset = duckVelocity.x;

        // Keeps the duck inside a radius of 6 around the vertical axis. A position of (6, y, 8)
        // has radius 10 and is pulled to (3.6, y, 4.8).
        if (duckRb.position.WithY(0).magnitude > 6)
            duckRb.MovePosition((duckRb.position.WithY(0).normalized * 6f).WithY(duckRb.position.y));
    }
}
