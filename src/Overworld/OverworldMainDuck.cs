/*
 * Controls the player's duck in the overworld. It restores a saved spawn position and facing when
 * a scene starts, swaps beak textures while talking, and chooses which nearby NPC is interactable.
 * Static caches are filled before a scene change by CacheLocation, CachePosition or
 * CacheDuckBeingRaced, then read by Start in the next scene. Those caches are the position with
 * its scene name, the facing, the race duck id and the recruit flag. Start clears the position
 * cache after spawning. If the cached race duck id matches one of OverworldManager's race ducks,
 * Start waits for popups to close, makes that duck the interactable NPC, walks the player over and
 * starts its dialogue.
 */
using System.Linq;
using UnityEngine;
using Mivoza;

namespace Overworld
{
    public class OverworldMainDuck : MonoBehaviour
    {
        /// <summary>
        /// Resolved through DuckMovement's singleton on every access, so it only works once that
        /// instance exists. TrySetInteractableNpc measures distances from it.
        /// </summary>
        private Rigidbody rb => DuckMovement.instance.rigidbody;

        public static OverworldMainDuck instance;

        /// <summary>
        /// Vector3.zero means nothing is cached, because Start falls back to defaultPlayerPosition
        /// for it. A cached origin is therefore treated the same as no cache.
        /// </summary>
        internal static Vector3 cachedPosition = Vector3.zero;
        /// <summary>
        /// The cached position is used only when the active scene's name equals this value. Start
        /// resets it to an empty string after spawning.
        /// </summary>
        internal static string cachedPositionSceneName = null;
        /// <summary>
        /// Null means no cached facing. Start uses it whenever it is set, whatever the scene, and
        /// never clears it, so the last cached direction carries over to later scene loads.
        /// </summary>
        private static DuckAnimation.Direction? cachedDirection = null;
        /// <summary>
        /// When true and a race duck is being resumed, Start freezes movement, queues a recruit
        /// popup for the last entry in the recruitment queue, then resets the flag.
        /// </summary>
        public static bool justRecruitedNewDuck = false;

        public DuckAnimation.Direction defaultPlayerDirection = DuckAnimation.Direction.SouthEast;

        public SkinnedMeshRenderer headRenderer;
        public Texture2D[] talkingMouthSprites;

        /// <summary>
        /// Update swaps the beak once the accumulated time exceeds this. The swap frame adds no
        /// time, so each step lasts a little over 0.15 seconds plus one frame.
        /// </summary>
        private float timeBetweenMouthSpriteSwaps = 0.15f;
        private float timeSinceLastMouthSpriteSwap = 0.0f;
        private int activeMouthSpriteIndex = 0;


        // this is what tells them to spawn back on the race rock after a race
        private static int cachedRaceDuckId = -1;

        /// <summary>
        /// Setting true or false resets the timer and shows the last mouth sprite, so talking both
        /// starts and ends on that texture. The first swap wraps the index to 0: with 3 sprites the
        /// order is 2, 0, 1, 2, and so on. Requires headRenderer and a non-empty
        /// talkingMouthSprites.
        /// </summary>
        public bool isAnimatingMouth
        {
            set
            {
                _isAnimatingMouth = value;
                timeSinceLastMouthSpriteSwap = 0.0f;
                activeMouthSpriteIndex = talkingMouthSprites.Length - 1;
                headRenderer.material.SetTexture("_Beak", talkingMouthSprites[activeMouthSpriteIndex]);
            }
            get => _isAnimatingMouth;
        }
        private bool _isAnimatingMouth = false;



        public Vector3 defaultPlayerPosition;
        /// <summary>
        /// NavigateToArea calls this before a scene transition so the player appears at the given
        /// position and facing in sceneName.
        /// </summary>
        public static void CacheLocation(Vector3 position, string sceneName, DuckAnimation.Direction direction)
        {
            cachedPositionSceneName = sceneName;
            cachedPosition = position;
            cachedDirection = direction;
        }

        public static int GetCachedRaceDuckId() => cachedRaceDuckId;
        /// <summary>
        /// Resets to -1, the value meaning no race duck is pending.
        /// </summary>
        public static void ClearCachedRaceDuck() => cachedRaceDuckId = -1;

        private void Awake()
        {
            instance = this;
            avatar = GetComponentInChildren<Avatar>();
        }

        internal Avatar avatar;
        private void Start()
        {

            // The cached position is used only if it is non-zero and was cached for the scene now
            // active. Otherwise the inspector default is used.
            Vector3 playerSpawnPosition = cachedPosition != Vector3.zero && UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == cachedPositionSceneName
                ? cachedPosition
                : defaultPlayerPosition;
            DuckAnimation.Direction playerSpawnDirection = cachedDirection ?? defaultPlayerDirection;

            // Looked up before any waiting. The result is null when no race duck has the cached
            // id.
            OverworldNpcDuck cachedRaceDuck = OverworldManager.instance.raceDucks.FirstOrDefault(duck => duck.areaRaceDuckId == cachedRaceDuckId);


            // The NavMeshAgent stays disabled across the teleport. Two frames later it is
            // re-enabled with its path reset, so it starts from the new position.
            GetComponentInChildren<UnityEngine.AI.NavMeshAgent>().enabled = false;
            Co.WaitOneFrame()
                .Then(() =>
                {
                    OverworldDuckMovement.instance.rb.position = playerSpawnPosition;
                    OverworldDuckMovement.instance.duckAnimation.Idle(playerSpawnDirection, DuckAnimation.IdleType.Breathe);
                })
                .WaitForFrames(2)
                .Then(() =>
                {
                    GetComponentInChildren<UnityEngine.AI.NavMeshAgent>().enabled = true;
                    GetComponentInChildren<UnityEngine.AI.NavMeshAgent>().ResetPath();


                    // Clearing here makes the cached position one-shot: the next load without a
                    // new cache spawns at the default.
                    cachedPosition = Vector3.zero;
                    cachedPositionSceneName = "";

                    if (cachedRaceDuck)
                    {
                        if (justRecruitedNewDuck) {
                            OverworldDuckMovement.instance.ToggleMovement(false, true);
                            justRecruitedNewDuck = false;
                            PopupManager.AddToQueue(
                                new NewThing().InitRecruit(SaveData.profile.recruitmentQueue.Last().duck)
                            );
                        }


                        // Waits two frames, then until no popup is showing, so the conversation
                        // starts only after any queued popup, such as the recruit one, is
                        // dismissed.
                        Co.WaitForFrames(2)
                            .WaitUntil(() => !PopupManager.popupShowing)
                            .Then(()=>{
                                
                            WorldCamera.instance.enabled = false;

                            // Clearing first means TrySetInteractableNpc takes its empty-selection
                            // branch and picks the race duck without comparing distances.
                            ResetInteractableNpc();

                            TrySetInteractableNpc(cachedRaceDuck);

                            // Flags dialogue as active, which makes CanTravel in navigation zones
                            // refuse travel while the player is moved into place.
                            OverworldNpcManager.instance.dialogueInProgress = true;

                            cachedRaceDuck.MovePlayerToTalkingPosition(null);

                                OverworldDuckMovement.instance.ToggleMovement(false, true);
                            })
                            .Wait(1.0f)
                            .Then(() =>
                            {

                                cachedRaceDuck.StartDialogue();
                                // Cleared only after the dialogue starts, so a cached race duck is
                                // resumed once.
                                cachedRaceDuckId = -1;


                            });
                    }

                });
        }

        private void Update()
        {
            if (isAnimatingMouth)
            {
                if (timeSinceLastMouthSpriteSwap > timeBetweenMouthSpriteSwaps)
                {
                    activeMouthSpriteIndex = (activeMouthSpriteIndex + 1) % talkingMouthSprites.Length;
                    headRenderer.material.SetTexture("_Beak", talkingMouthSprites[activeMouthSpriteIndex]);
                    timeSinceLastMouthSpriteSwap = 0.0f;
                }
                else
                {
                    timeSinceLastMouthSpriteSwap += Time.deltaTime;
                }
            }
        }

        public void AnimateMouth() => AnimateMouth(.7f);

        /// <summary>
        /// Turns talking on and schedules turning it off after animationDuration seconds. The
        /// parameterless overload uses 0.7 seconds.
        /// </summary>
        public void AnimateMouth(float animationDuration)
        {
            isAnimatingMouth = true;

            Co.Wait(animationDuration)
                    .Then(() => isAnimatingMouth = false);

        }

        private OverworldNpc currentInteractableNpc;

        /// <summary>
        /// Keeps a single NPC interactable. The first candidate is taken directly. After that, a
        /// candidate replaces the current NPC only if its weighted distance is smaller, where an
        /// NPC in front of the avatar counts 0.7 of its real distance. Front is the avatar's right
        /// vector, flipped by localScale.x. Example: the current NPC 5 units behind counts 5, and a
        /// new one 6 units in front counts 4.2, so the new one wins.
        /// </summary>
        public void TrySetInteractableNpc(OverworldNpc newNpc)
        {
            if (currentInteractableNpc == newNpc)
            {
                return;
            }
            // Also true when the current NPC has been destroyed, since Unity's object check treats
            // it as null.
            if (!currentInteractableNpc)
            {
                newNpc.SetInteractability(true);
                currentInteractableNpc = newNpc;
                return;
            }

            bool isPlayerFacingCurrentNpc =
                Vector3.Dot(currentInteractableNpc.transform.position - rb.position, avatar.transform.right * avatar.transform.localScale.x) > 0;
            float distanceFromCurrentToAvatar = Vector3.Distance(currentInteractableNpc.transform.position, rb.position) * (isPlayerFacingCurrentNpc ? 0.7f : 1);

            bool isPlayerFacingNewNpc = Vector3.Dot(newNpc.transform.position - rb.position, avatar.transform.right * avatar.transform.localScale.x) > 0;
            float distanceFromTestToAvatar = Vector3.Distance(newNpc.transform.position, rb.position) * (isPlayerFacingNewNpc ? 0.7f : 1);

            // Strict comparison, so on a tie the current NPC keeps the selection.
            if (distanceFromCurrentToAvatar > distanceFromTestToAvatar)
            {
                currentInteractableNpc.SetInteractability(false);
                newNpc.SetInteractability(true);
                currentInteractableNpc = newNpc;
            }
        }

        /// <summary>
        /// Clears the selection only if the given NPC is the selected one, leaving any other NPC's
        /// interactability untouched.
        /// </summary>
        public void ResetInteractableNpcIfEqual(OverworldNpc candidateNpc)
        {
            if (candidateNpc == currentInteractableNpc)
            {
                currentInteractableNpc.SetInteractability(false);
                currentInteractableNpc = null;
            }
        }

        public void ResetInteractableNpc()
        {
            if (currentInteractableNpc) currentInteractableNpc.SetInteractability(false);
            currentInteractableNpc = null;
        }

        /// <summary>
        /// Caches a position for the active scene. Any cached direction is kept.
        /// </summary>
        public void CachePosition(Vector3 position)
        {
            cachedPosition = position;
            cachedPositionSceneName = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
        }
        public void CachePosition()
        {
            CachePosition(OverworldDuckMovement.instance.rb.position);
        }

        /// <summary>
        /// Start in the next overworld scene looks up this id among OverworldManager.raceDucks to
        /// resume that duck's dialogue.
        /// </summary>
        public static void CacheDuckBeingRaced(int duckId)
        {
            cachedRaceDuckId = duckId;
        }
    }
}
