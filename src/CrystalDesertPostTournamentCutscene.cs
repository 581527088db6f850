/*
 * Runs the post-tournament cutscene for the crystal desert. PlayObstacleClearCutscene shows the
 * cutscene container and makes the child camera the main camera. StartFixingBridge starts the
 * bridge repair and has the champion duck swing its hammer in three directions, then show a happy
 * expression. A closing transition then hides the container, ends the cutscene and calls the
 * camera update with no argument. HammerParticles plays the particle system at a marked position
 * with a rumble.
 */
using UnityEngine;
using UnityEngine.AI;
using Mivoza;

public class CrystalDesertPostTournamentCutscene : Overworld.PostTournamentCutscene
{
    public Animator anim;

    public CrystalDesertBrokenBridge brokenBridge;

    public GameObject cutsceneAnimationContainer;

    public Transform hammerParticlePosition;
    public ParticleSystem hammerParticles;
    
    public Camera cutsceneCamera;

    private Vector3 oldParticlePositionLocal;
    private Vector3 particlePosition;

    private Co.Routine hammerParticleRoutine;

    protected override void PlayObstacleClearCutscene()
    {
        base.PlayObstacleClearCutscene();
        
        cutsceneAnimationContainer.SetActive(true);
        
        CameraFinder.UpdateMainCamera(GetComponentInChildren<Camera>());
    }

    public void HammerParticles()
    {
        // Parenting to this object before setting the world position detaches the particles from
        // their previous parent, so that parent's later movement no longer moves them.
        hammerParticles.transform.SetParent(transform);
        hammerParticles.transform.position = hammerParticlePosition.position;
        hammerParticles.Play();
        RumbleManager.Buzz();
    }

    public void TestAnimation()
    {
        championDuck.gameObject.SetActive(true);
        PlayObstacleClearCutscene();
    }

    public void StartFixingBridge()
    {
        brokenBridge.PlayBridgeFixCutscene();

        var championAnim = championDuck.GetComponentInChildren<DuckAnimation>();
        
        // The swings play at 1.5 times normal speed. The chain below has four Wait(1.25f) gaps,
        // which add up to 5 before the closing transition starts.
        championAnim.speed = 1.5f;
        championAnim.ItemHammer(DuckAnimation.Direction.SouthWest);
        
        print("NEW");
        CameraFinder.UpdateMainCamera(GetComponentInChildren<Camera>());
        
        
        Co.Wait(1.25f).Then(() =>
        {
            championAnim.ItemHammer(DuckAnimation.Direction.NorthWest);
        }).Wait(1.25f).Then(() =>
        {
            championAnim.ItemHammer(DuckAnimation.Direction.NorthEast);
        }).Wait(1.25f).Then(() =>
        {
            
            championAnim.ExpressionHappy(DuckAnimation.Direction.NorthEast, () => { });
            championAnim.avatar.Happy();
        }).Wait(1.25f).Then(() =>
        {
            // Cleanup is passed to Transition.ToAction rather than run directly. Hiding the
            // container, ending the cutscene and the camera update therefore happen as part of the
            // transition.
            Transition.ToAction(() =>
            {
                cutsceneAnimationContainer.SetActive(false);

                EndPostTournamentCutscene();
                CameraFinder.UpdateMainCamera();
            });
        });
    }
}
