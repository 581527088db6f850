/*
 * Drives a duck's Animator by choosing named states from the requested action and facing, mirrors
 * the art for west-side facings, and plays tool particles and positional sounds. Each request
 * method builds a state name from an action prefix and the facing suffix from DirectionToName,
 * then hands it to QueueAnimation. QueueAnimation stores it as the upcoming animation with an
 * optional gate condition and drops further requests until that gate passes. Update checks the
 * gate every frame and applies the stored request through SwitchAnimation, which keeps the loop
 * phase when only the facing changes and blends or plays directly otherwise. Parameterless methods
 * raise the public Action callbacks or step through sequences such as fishing and snowboarding.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using Mivoza;

/// <summary>
/// Only Avatar is required, but Awake also reads an Animator from the same GameObject, and every
/// animation call depends on it being there.
/// </summary>
[RequireComponent(typeof(Avatar))]
public class DuckAnimation : MonoBehaviour {
    /// <summary>
    /// Six facings numbered clockwise from North. The aliases share those values, so a switch or
    /// comparison on an alias behaves exactly like its base facing; for example, Right and right
    /// both equal SouthEast (2).
    /// </summary>
    public enum Direction {
        North,          // 0 
        NorthEast,      // 1
        SouthEast,      // 2
        South,          // 3 
        SouthWest,      // 4
        NorthWest,      // 5
        // Other names the callers use for the same six facings.
        Right = SouthEast,
        Left = SouthWest,
        right = SouthEast,
        left = SouthWest,
        Up = NorthEast,
        UpLeft = NorthWest,
        East = NorthEast,
        West = NorthWest,
        NearestRightBack = NorthEast,
        NearestLeftBack = NorthWest,
        // Climbing a grate: on its front (camera) side the duck shows its back, on the far side its front.
        upFront = North,
        upBack = South,
    }

    /// <summary>
    /// Shorthand for the two front diagonals that the pretty-direction folding ends on.
    /// </summary>
    public const Direction LEFT = Direction.SouthWest;
    public const Direction RIGHT = Direction.SouthEast;

    public enum SkillLevel {
        Beginner,
        Pro,
    }

    /// <summary>
    /// Idle builds its state name from the member name, so FootTap gives IdleFootTap plus the
    /// facing suffix; Swim and GrabCliff take their own branches there.
    /// </summary>
    public enum IdleType {
        Stand,
        Bob,
        FootTap,
        LookAround,
        Breathe,
        AntsyFeet,
        ArmSwing,
        Swim,
        GrabCliff,
    }

    public enum ExpressionType {
        Happy,
        Suspicious,
        Sad,
        Shocked,
    }

    /// <summary>
    /// SwitchAnimation compares these values. A request of the current type only turns the duck or
    /// swaps between the Pro and non-Pro variant, while a different type goes through a new
    /// transition.
    /// </summary>
    public enum AnimationType {
        Run,          // 0 
        TakeOff,      // 1
        Fly,          // 2 
        Swim,         // 3
        JumpPrep,     // 4
        Jump,         // 5
        Balance,      // 6
        Fall,         // 7
        Climb,        // 8
        Land,         // 9
        Idle,         // 10
        Expression,   // 11
        UseItem,      // 12
        GroundSlam,   // 13
        RaceStart,    // 14
        Results,      // 15
        Snowboarding, // 16
        SnowboardingTrick, // 17
        Fishing,	  // 18
        Misc,         // 19
        JumpingPro,   // 20
    }

    public enum ResultsType {
        Wave, 
        Hop, 
        Sad
    }
    
    /// <summary>
    /// Raised by Dust, HopComplete, ReadyToLoseBalance and JumpPrepComplete in that order, and
    /// skipped when nothing is subscribed.
    /// </summary>
    public System.Action hopStartedAction;
    public System.Action hopCompleteAction;
    public System.Action readyToLoseBalanceAction;
    public System.Action jumpPrepCompleteAction;

    ResourceFlockObject _resourceFlockObject;
    /// <summary>
    /// Only one target object is kept, because each of the two setters clears the other's backing
    /// field.
    /// </summary>
    public ResourceFlockObject resourceFlockObject {
        get {
            return _resourceFlockObject;
        }
        set {
            // The other property is cleared first because its setter nulls _resourceFlockObject;
            // assigning value afterwards keeps the new value.
            farmingPatchFlockObject = null;
            _resourceFlockObject = value;
        }
    }
    
    FarmingPatchFlockObject _farmingPatchFlockObject;
    public FarmingPatchFlockObject farmingPatchFlockObject {
        get {
            return _farmingPatchFlockObject;
        }
        set {
            _farmingPatchFlockObject = value;
            _resourceFlockObject = null;
        }
    }
    
    /// <summary>
    /// Created on first use by Splinter, Spark or HammerBash as a root-level object, then reused as
    /// the parent for their particle instances.
    /// </summary>
    GameObject particleEffectsContainer;

    public ParticleSystem dustParticles;
    /// <summary>
    /// When set, Dust plays the whole particle system; otherwise it emits a single particle.
    /// </summary>
    public bool isSplash;
    /// <summary>
    /// Lets DirectionToPrettyDirection keep backward idle facings instead of folding them to the
    /// front.
    /// </summary>
    public bool allowStandingBackwards;
    /// <summary>
    /// Forwards straight to the Animator's playback speed; RunRight sets it to 0.5, and nothing
    /// here restores it.
    /// </summary>
    public float speed {
        get {
            return animator.speed;
        }
        set {
            animator.speed = value;
        }
    }
    AnimationType _currentAnimationType;
    /// <summary>
    /// The public setter lets TakenOff and JumpPrepComplete relabel the type without playing a
    /// state, which changes how later SwitchAnimation, TakeOff and JumpPrep calls branch.
    /// </summary>
    public AnimationType currentAnimationType { 
	    get { 
		    return _currentAnimationType;
        } set { 
		    _currentAnimationType = value; 
	    } 
    } 
    /// <summary>
    /// Facing last applied by SwitchAnimation; several zero-input Vector3 overloads reuse it.
    /// </summary>
    internal Direction currentDirection;

    internal Animator animator;
    internal Avatar avatar;

    /// <summary>
    /// When true, the next SwitchAnimation takes the different-type branch even if the types match.
    /// SwitchAnimation resets it, and QueueAnimation overwrites it with forceChange.
    /// </summary>
    bool forceAnimation;
    (Direction direction, AnimationType animationType, string animationName) upcomingAnimation;
    /// <summary>
    /// Gate that Update checks before applying the stored upcomingAnimation; null means apply at
    /// once. The tuple's name starts out null, which SwitchAnimation ignores, and TakenOff sets it
    /// to an empty string, which Update skips.
    /// </summary>
    Func<bool> blockingCondition;
    /// <summary>
    /// True from QueueAnimation until its gate passes, and while set, new requests are dropped.
    /// Fall, JumpingProSlide, Snowboarding, FishingNetWaiting and FishingRodCast clear it first so
    /// that they always get through.
    /// </summary>
    bool blocked;

    /// <summary>
    /// Updated only when the facing changes. Most play conditions wait 0.1 s past it: a turn at t =
    /// 5.00 holds the next request until t &gt; 5.10.
    /// </summary>
    float timeLastChangedAnimation;

    /// <summary>
    /// Last Vector3 passed to Run, kept so the next call can tell whether the input is shrinking.
    /// </summary>
    Vector3 runDirection;

    /// <summary>
    /// Maps the run clip's loop phase (0 to 1) to a speed factor; the keys rise to 1 and fall once
    /// within the loop.
    /// </summary>
    AnimationCurve runCurve = new AnimationCurve(new Keyframe(0, 0.1015246f, 0.4451202f, 0.4451202f), new Keyframe(0.04198536f, 0.1222296f, 0.5734581f, 5.402854f), new Keyframe(0.4267949f, 1, 0.04751728f, 0.04751728f), new Keyframe(0.8034915f, 0.19544941f, -5.307608f, -1.494532f), new Keyframe(1f, 0.08811572f, -0.04293752f, -0.04293752f));
    /// <summary>
    /// Blends between 1 and the curve by slowPower. slowPower 0 gives 1 and slowPower 1 gives the
    /// raw curve; slowPower 0.5 with a curve value of 0.2 gives 1 - 0.5 + 0.1 = 0.6. Outside a run
    /// clip the phase reads 0, so the first key is used.
    /// </summary>
    public float GetRunSpeedMultiplier(float slowPower = 1f) {
        return 1f - slowPower + slowPower * runCurve.Evaluate(GetRunClipNormalisedTime());
    }

    /// <summary>
    /// Makes the stored request, which Update keeps re-applying, go through the full-transition
    /// branch again on the next frame its gate passes.
    /// </summary>
    public void ForceLastAnimation() {
        forceAnimation = true;
    }

    private void Awake() {
        animator = GetComponent<Animator>();
        avatar = GetComponent<Avatar>();
    }

    /// <summary>
    /// Re-applies the stored request on every frame its gate passes. SwitchAnimation returns early
    /// when nothing has changed, so the repeat only matters after a new request,
    /// ForceLastAnimation, or an outside change to currentAnimationType.
    /// </summary>
    private void Update() {
        if (blockingCondition == null || blockingCondition()) {
            // An empty name is the cleared state from TakenOff. A null name, meaning nothing has
            // been queued yet, passes this check and is rejected in SwitchAnimation.
            if (upcomingAnimation.animationName == "") return;
            SwitchAnimation(upcomingAnimation.direction, upcomingAnimation.animationType, upcomingAnimation.animationName);
        }
    }

    /// <summary>
    /// Draws from six idle kinds; Stand, Swim and GrabCliff are never returned.
    /// </summary>
    public static IdleType RandomIdleType() {
        return new IdleType[] {
            IdleType.Bob,
            IdleType.FootTap,
            IdleType.LookAround,
            IdleType.Breathe,
            IdleType.AntsyFeet,
            IdleType.ArmSwing,
        }.Random();
    }

    /// <summary>
    /// Places the dust 0.2 units along the camera's horizontal forward, normalised, with the local
    /// Y fixed at -0.45, then raises hopStartedAction after emitting.
    /// </summary>
    public void Dust() {
        dustParticles.transform.localPosition = (CameraFinder.main.transform.TransformDirection(Vector3.forward).WithY(0).normalized * 0.2f).WithY(-0.45f);
        if (isSplash) {
            dustParticles.Play();
        } else {
            dustParticles.Emit(1);
        }
        hopStartedAction?.Invoke();
    }

    /// <summary>
    /// Pairs each facing with the one opposite it. Aliases resolve by value, so
    /// OppositeDirection(Right) returns NorthWest, the same value as West. Any value outside the
    /// six throws.
    /// </summary>
    public static Direction OppositeDirection(Direction direction) {
        switch (direction) {
            case Direction.North: return Direction.South;
            case Direction.NorthEast: return Direction.SouthWest;
            case Direction.SouthEast: return Direction.NorthWest;
            case Direction.South: return Direction.North;
            case Direction.SouthWest: return Direction.NorthEast;
            case Direction.NorthWest: return Direction.SouthEast;
            default: throw new ArgumentException("Invalid direction", nameof(direction));
        }
    }

    /// <summary>
    /// Suffix for state names. East and west diagonals share one state set and are told apart by
    /// mirroring, so SouthEast and SouthWest add nothing and both north diagonals add Back; Run
    /// facing NorthWest plays RunBack mirrored.
    /// </summary>
    private string DirectionToName(Direction direction) {
        return direction switch {
            Direction.North => "Backward",
            Direction.NorthEast => "Back",
            Direction.SouthEast => "",
            Direction.South => "Forward",
            Direction.SouthWest => "",
            Direction.NorthWest => "Back",
            _ => throw new SwitchExpressionException(direction),
        };
    }
    /// <summary>
    /// Sign for the X scale: SouthWest and NorthWest give -1, which flips the east-facing art, and
    /// every other facing keeps 1.
    /// </summary>
    private int DirectionToScaleX(Direction direction) {
        return direction switch {
            Direction.North => 1,
            Direction.NorthEast => 1,
            Direction.SouthEast => 1,
            Direction.South => 1,
            Direction.SouthWest => -1,
            Direction.NorthWest => -1,
            _ => throw new SwitchExpressionException(direction),
        };
    }

    // Converts the given direction into the closest pretty direction (ones designed for the game).
    // If frontOnly, it always uses SouthEast instead of North (only 1 idle anim).
    private Direction DirectionToPrettyDirection(Direction direction, bool frontOnly = false) {
        // With standing backwards allowed, only South changes, to SouthWest. Otherwise each facing
        // folds onto its nearer front diagonal: North, NorthEast and SouthEast give SouthEast, and
        // the rest give SouthWest.
        if (allowStandingBackwards && !frontOnly) {
            return direction switch {
                Direction.North => Direction.North,
                Direction.NorthEast => Direction.NorthEast,
                Direction.SouthEast => Direction.SouthEast,
                Direction.South => Direction.SouthWest,
                Direction.SouthWest => Direction.SouthWest,
                Direction.NorthWest => Direction.NorthWest,
                _ => throw new SwitchExpressionException(direction),
            };
        } else {
            return direction switch {
                Direction.North => Direction.SouthEast,
                Direction.NorthEast => Direction.SouthEast,
                Direction.SouthEast => Direction.SouthEast,
                Direction.South => Direction.SouthWest,
                Direction.SouthWest => Direction.SouthWest,
                Direction.NorthWest => Direction.SouthWest,
                _ => throw new SwitchExpressionException(direction),
            };
        }
    }

    public void RunRight() {
        // Halves the Animator speed for every later clip, not just this run.
        animator.speed = 0.5f;
        Run(Direction.SouthEast);
    }

    /// <summary>
    /// Stores a request and its gate for Update, and is ignored entirely while an earlier gate is
    /// pending. The WaitUntil lambda reads the blockingCondition field rather than the argument, so
    /// if a caller clears blocked and queues again, the older wait also follows the newer gate.
    /// </summary>
    private void QueueAnimation(Direction direction, AnimationType animationType, string animationName, Func<bool> condition = null, bool forceChange = false) {
        if (blocked) return;
        upcomingAnimation = (direction, animationType, animationName);
        blockingCondition = condition;
        blocked = true;
        // Overwrites any pending ForceLastAnimation flag.
        forceAnimation = forceChange;
        Co.WaitUntil(() => blockingCondition == null || blockingCondition()).Then(() => {
            blocked = false;
        });
    }

    /// <summary>
    /// Fraction of the current layer-0 loop: 2.35 loops in gives 0.35.
    /// </summary>
    float normalisedTime => animator.GetCurrentAnimatorStateInfo(0).normalizedTime % 1f;

    /// <summary>
    /// Starts empty, so the first Pro check compares against a name without Pro.
    /// </summary>
    string currentAnimationName = "";
    /// <summary>
    /// Same type and not forced: it stays put when the facing and Pro-ness are unchanged. It
    /// cross-fades for 0.1 s when only the Pro variant changes (SwimBeginnerBack to SwimProBack),
    /// and otherwise jumps to the new facing at the same loop phase so a turn keeps the stride.
    /// Different type or forced: it clears the flag, then cross-fades if the facing is kept or
    /// plays directly if it changes.
    /// </summary>
    private void SwitchAnimation(Direction direction, AnimationType animationType, string newAnimationName) {
        if (newAnimationName == null) {
            return;
        }

        if (currentAnimationType == animationType && !forceAnimation) {
            // True when exactly one of the two names contains Pro.
            bool proChanged = newAnimationName.Contains("Pro") && !currentAnimationName.Contains("Pro") || !newAnimationName.Contains("Pro") && currentAnimationName.Contains("Pro");
            if ((currentDirection == direction && !proChanged)) return;

            if (proChanged) {
                animator.CrossFadeInFixedTime(newAnimationName, 0.1f);
            } else {
                animator.Play(newAnimationName, 0, normalisedTime);
            }
        } else {
            forceAnimation = false;
            if (direction == currentDirection) {
                animator.CrossFadeInFixedTime(newAnimationName, 0.1f);
            } else {
                animator.Play(newAnimationName);
            }

        }

        // Mirroring is reapplied on every switch, including forced replays.
        transform.SetScaleX(DirectionToScaleX(direction));

        // Only a facing change restarts the 0.1 s hold that most play conditions use.
        if (currentDirection != direction) timeLastChangedAnimation = Time.time;

        currentDirection = direction;
        currentAnimationType = animationType;
        currentAnimationName = newAnimationName;
    }

    public void Idle(Direction dir, IdleType idleType = IdleType.Breathe) {
        // Idle waits until the run clip is near its loop boundary, with a phase above 0.75 or
        // below 0.15. With no run clip playing the phase reads 0, so the request applies at once.
        Func<bool> playCondition = () => {
            var normTime = GetRunClipNormalisedTime();
            return normTime > 0.75f || normTime < 0.15f;
        };
        if (idleType == IdleType.Swim) {
            // Swim idles use the beginner swim loop with the facing suffix and are recorded as the
            // Swim type.
            QueueAnimation(dir, AnimationType.Swim, "SwimBeginner" + DirectionToName(dir), playCondition);
            return;
        }
        if (idleType == IdleType.GrabCliff) {
            // GrabCliff plays the single Climb state with no facing suffix.
            QueueAnimation(dir, AnimationType.Climb, "Climb", playCondition);
            return;
        }
        // Breathe facing North builds IdleBreatheBackward; facing SouthWest it builds IdleBreathe,
        // mirrored.
        string newAnimationName = "Idle" + idleType.ToString() + DirectionToName(dir);
        QueueAnimation(dir, AnimationType.Idle, newAnimationName, playCondition);
    }

    /// <summary>
    /// Checks the current layer-0 state, then the state being blended into, so the phase is still
    /// known mid-transition. It returns 0 when neither is a run state.
    /// </summary>
    private float GetRunClipNormalisedTime() {
        var currentAnimatorStateInfo = animator.GetCurrentAnimatorStateInfo(0);
        var nextAnimatorStateInfo = animator.GetNextAnimatorStateInfo(0);
        if (IsRunClip(currentAnimatorStateInfo)) {
            return currentAnimatorStateInfo.normalizedTime % 1f;
        }
        if (IsRunClip(nextAnimatorStateInfo)) {
            return nextAnimatorStateInfo.normalizedTime % 1f;
        }
        
        return 0f;
    }
    
    /// <summary>
    /// Only the four names that Run(Direction) can build count as run states.
    /// </summary>
    private bool IsRunClip(AnimatorStateInfo animatorStateInfo) {
        if (animatorStateInfo.IsName("Run")) {
            return true;
        }
        if (animatorStateInfo.IsName("RunBack")) {
            return true;
        }
        if (animatorStateInfo.IsName("RunForward")) {
            return true;
        }
        if (animatorStateInfo.IsName("RunBackward")) {
            return true;
        }

        return false;
    }
    public void Run(Direction direction, Func<bool> overridePlayCondition = null) {
        string newAnimationName = "Run" + DirectionToName(direction);
        // The default gate waits 0.1 s past the last facing change; overridePlayCondition replaces
        // it entirely.
        Func<bool> condition = () => Time.time > timeLastChangedAnimation + 0.1f;
        if (overridePlayCondition != null) condition = overridePlayCondition;
        QueueAnimation(direction, AnimationType.Run, newAnimationName, condition);
    }

    public void Run(Vector3 direction, IdleType idleAnimation = IdleType.Breathe, float northSouthBias = 2, bool allowAllIdleAngles = false, Func<bool> overridePlayCondition = null) {
        // Input that is shrinking since the last call uses the wider stopping deadzone.
        bool stopping = direction.sqrMagnitude < runDirection.sqrMagnitude;
        runDirection = direction;

        float deadzone = stopping ? 0.5f : 0.1f;
        // The threshold is the deadzone times (run curve + 0.01). When stopping with a curve value
        // of 0.1, the threshold is 0.5 * 0.11 = 0.055, so |x| + |z| = 0.2 keeps running; at a
        // curve value of 1 the threshold is 0.505, and the same input switches to idle.
        if (direction.x.Abs() + direction.z.Abs() < deadzone * (GetRunSpeedMultiplier() + 0.01f)) {
            var newDirection = DirectionToPrettyDirection(currentDirection);
            // Idles toward the pretty version of the current facing unless allowAllIdleAngles
            // keeps the exact one.
            if (allowAllIdleAngles) newDirection = currentDirection;
            Idle(newDirection, idleAnimation);
            return;
        }
        Run(direction.GetDirection(northSouthBias), overridePlayCondition);
    }

    public void HopComplete() {
        // Skipped entirely while a LoadingTutorial instance exists; otherwise it raises
        // hopCompleteAction and plays the step sound with a volume ceiling of 1.3.
        if (LoadingTutorial.instance) return;
        hopCompleteAction?.Invoke();
        if (transform == null) {
            return;
        }
        
        PlayFlockClip(step, gameObject, 1.3f);
    }
    
    public void Swim(Vector3 direction, bool pro = false, bool forceChange = false) {
        if (direction.x.Abs() + direction.z.Abs() < 0.1f) {
            var newDirection = DirectionToPrettyDirection(currentDirection);
            Swim(newDirection, pro, forceChange);
        }
        Swim(direction.GetDirection(), pro, forceChange);
    }

    public void Swim(Direction direction, bool pro = false, bool forceChange = false, bool facingNorth = false, bool toBreathe = false) {
        // Pro swims fold North and South onto the east diagonals, while beginner swims keep all
        // six facings. Pro South builds SwimPro, and beginner South builds SwimBeginnerForward.
        if (pro) {
            if (direction == Direction.North) {
                direction = Direction.NorthEast;
            }
            if (direction == Direction.South) {
                direction = Direction.SouthEast;
            }
        }

        string newAnimationName = "Swim" + (pro ? "Pro" : "Beginner") + DirectionToName(direction);
        Func<bool> playCondition = () => Time.time > timeLastChangedAnimation + 0.1f;
        QueueAnimation(direction, AnimationType.Swim, newAnimationName, playCondition, forceChange);
    }

    public void SwimFlat(Direction direction, bool air, bool crunch, bool forceChange = false) {
        // The facing only sets mirroring; the name comes from the flags, so air and crunch both
        // true give SwimProFlatAirCrunch.
        string newAnimationName = "SwimProFlat" + (air ? "Air" : "") + (crunch ? "Crunch" : "");
        Func<bool> playCondition = () => Time.time > timeLastChangedAnimation + 0.1f;
        QueueAnimation(direction, AnimationType.Swim, newAnimationName, playCondition, forceChange);
    }

    public void Fly(Vector3 direction, bool pro = false) {
        // Zero input keeps the pretty version of the current facing, so a stationary flyer turns
        // toward the front.
        if (direction.x.Abs() + direction.z.Abs() < 0.1f) {
            var newDirection = DirectionToPrettyDirection(currentDirection);
            Fly(newDirection, pro, true);
        } else {
            Fly(direction.GetDirection(), pro, true);
        }
    }

    public void Fly(Direction direction, bool pro, bool usePlayCondition = true) {
        // Fix for Fly animations not existing for N.
        if (direction == Direction.North) {
            direction = Direction.NorthEast;
        }
        
        if (direction == Direction.South) {
            direction = Direction.SouthEast;
        }

        var newAnimationName = "Fly" + (pro ? "Pro" : "Beginner") + DirectionToName(direction);
        // With usePlayCondition false, the gate always passes and there is no 0.1 s hold.
        Func<bool> playCondition = usePlayCondition ? () => Time.time > timeLastChangedAnimation + 0.1f : () => true;
        QueueAnimation(direction, AnimationType.Fly, newAnimationName, playCondition);
    }

    public void TakeOff(Vector3 direction, bool pro) {
        // Once the type is already Fly, take-off requests become Fly requests.
        if (currentAnimationType == AnimationType.Fly) {
            Fly(direction, pro);
            return;
            
        }
        // Zero input keeps the exact current facing, unlike Fly's pretty facing.
        if (direction.x.Abs() + direction.z.Abs() < 0.1f) {
            TakeOff(currentDirection, pro);
        } else {
            TakeOff(direction.GetDirection(), pro);
        }
    }

    public void TakeOff(Direction direction, bool pro) {
        // Fix for Fly animations not existing for N.
        if (direction == Direction.North) {
            direction = Direction.NorthEast;
        }
        if (direction == Direction.South) {
            direction = Direction.SouthEast;
        }

        string newAnimationName = "TakeOff" + (pro ? "Pro" : "Beginner") + DirectionToName(direction);
        // No gate, so the request applies on the next Update.
        QueueAnimation(direction, AnimationType.TakeOff, newAnimationName);
    }

    /// <summary>
    /// Records Fly without playing a state and empties the stored name so Update stops reapplying
    /// the take-off. Later TakeOff(Vector3) calls therefore route to Fly.
    /// </summary>
    public void TakenOff() {
        currentAnimationType = AnimationType.Fly;
        upcomingAnimation.animationName = "";
    }

    public void StartingTakeOff() {
        // Forwards only when a RaceDuck parent exists; otherwise nothing happens.
        if (GetComponentInParent<RaceDuck>()) {
            GetComponentInParent<RaceDuck>().TakeOff();
        }
    }

    public void FlyFlat(Direction direction, bool forceChange = false) {
        // A single flat fly state, where the facing only sets mirroring.
        string newAnimationName = "FlyProFlat";
        Func<bool> playCondition = () => Time.time > timeLastChangedAnimation + 0.1f;
        QueueAnimation(direction, AnimationType.Fly, newAnimationName, playCondition,forceChange);
    }

    public void Climb(Vector3 direction) {
        if (direction.x.Abs() + direction.z.Abs() < 0.1f) {
            Direction newDirection = DirectionToPrettyDirection(currentDirection);
            Climb(newDirection);
        } else {
            Climb(direction.GetDirection());
        }
    }

    public void Climb(Direction direction) {
        // Fix for Climb animations not existing for N and S.
        if (direction == Direction.North) {
            direction = Direction.NorthEast;
        }
        if (direction == Direction.South) {
            direction = Direction.SouthEast;
        }

        string newAnimationName = "Climb" + DirectionToName(direction);
        Func<bool> playCondition = () => Time.time > timeLastChangedAnimation + 0.1f;
        QueueAnimation(direction, AnimationType.Climb, newAnimationName, playCondition);
    }

    public void Jump(Vector3 direction, bool tilt = true) {
        if (direction.x.Abs() + direction.z.Abs() < 0.1f) {
            Direction newDirection = DirectionToPrettyDirection(currentDirection);
            Jump(newDirection, tilt, true);
        } else {
            Jump(direction.GetDirection(), tilt, true);
        }
    }

    public void Jump(Direction direction, bool tilt = true, bool usePlayCondition = true) {
        // Fix for Jump animations not existing for N and S.
        if (direction == Direction.North) {
            direction = Direction.NorthEast;
        }
        if (direction == Direction.South) {
            direction = Direction.SouthEast;
        }

        // With tilt false, NoTilt is appended: Jump facing NorthEast without tilt builds
        // JumpBackNoTilt.
        string newAnimationName = "Jump" + DirectionToName(direction) + (tilt ? "" : "NoTilt");
        Func<bool> playCondition = usePlayCondition ? () => Time.time > timeLastChangedAnimation + 0.1f : () => true;
        QueueAnimation(direction, AnimationType.Jump, newAnimationName, playCondition);
    }

    public void JumpPrep(Vector3 direction, bool tilt = true) {
        // Once JumpPrepComplete has marked the type as Jump, further prep requests turn into Jump
        // requests.
        if (currentAnimationType == AnimationType.Jump) {
            Jump(direction, tilt);
            return;
        }
        if (direction.x.Abs() + direction.z.Abs() < 0.1f) {
            // Zero input keeps the exact current facing.
            JumpPrep(currentDirection, tilt);
        } else {
            JumpPrep(direction.GetDirection(), tilt);
        }
    }

    public void JumpPrep(Direction direction, bool tilt = true) {
        // Fix for JumpPrep animations not existing for N and S.
        if (direction == Direction.North) {
            direction = Direction.NorthEast;
        }
        if (direction == Direction.South) {
            direction = Direction.SouthEast;
        }

        string newAnimationName = "JumpPrep" + DirectionToName(direction);
        // No gate, so the request applies on the next Update.
        QueueAnimation(direction, AnimationType.JumpPrep, newAnimationName);
    }

    /// <summary>
    /// Raised by FinishedLand and ExpressionComplete; each Expression call replaces
    /// onExpressionComplete.
    /// </summary>
    public System.Action onFinishedLand;
    public System.Action onExpressionComplete;

    /// <summary>
    /// Raises the callback, then relabels the type as Jump without playing a state, which reroutes
    /// later JumpPrep(Vector3) calls.
    /// </summary>
    public void JumpPrepComplete() {
        jumpPrepCompleteAction?.Invoke();
        currentAnimationType = AnimationType.Jump;
    }

    public void Land(Vector3 direction) {
        if (direction.x.Abs() + direction.z.Abs() < 0.1f) {
            Land(currentDirection);
        } else {
            Land(direction.GetDirection());
        }
    }

    public void Land(Direction direction) {
        // Fix for Land animations not existing for N and S.
        if (direction == Direction.North) {
            direction = Direction.NorthEast;
        }
        if (direction == Direction.South) {
            direction = Direction.SouthEast;
        }

        string newAnimationName = "Land" + DirectionToName(direction);
        QueueAnimation(direction, AnimationType.Land, newAnimationName);
    }

    public void FinishedLand() {
        onFinishedLand?.Invoke();
    }

    public void Balance(Vector3 direction) {
        if (direction.x.Abs() + direction.z.Abs() < 0.1f) {
            Balance(currentDirection);
        } else {
            Balance(direction.GetDirection());
        }
    }

    public void Balance(Direction direction) {
        // Fix for Balance animations not existing for N and S.
        if (direction == Direction.North) {
            direction = Direction.NorthEast;
        }
        if (direction == Direction.South) {
            direction = Direction.SouthEast;
        }

        string newAnimationName = "Balance" + DirectionToName(direction);
        Func<bool> playCondition = () => Time.time > timeLastChangedAnimation + 0.1f;
        QueueAnimation(direction, AnimationType.Balance, newAnimationName, playCondition);
    }

    public void ReadyToLoseBalance() {
        readyToLoseBalanceAction?.Invoke();
    }
    public void Fall(Vector3 direction) {
        if (direction.x.Abs() + direction.z.Abs() < 0.1f) {
            Direction newDirection = DirectionToPrettyDirection(currentDirection);
            Fall(newDirection);
        } else {
            Fall(direction.GetDirection());
        }
    }

    /// <summary>
    /// Every facing plays FallForwards, and the facing only decides mirroring.
    /// </summary>
    public void Fall(Direction direction) {
        if (direction == Direction.North) {
            direction = Direction.NorthEast;
        }
        if (direction == Direction.South) {
            direction = Direction.SouthEast;
        }

        string newAnimationName = "FallForwards";
        // Clearing blocked lets the fall replace a request still waiting on its gate.
        blocked = false;
        QueueAnimation(direction, AnimationType.Fall, newAnimationName);
    }

    /// <summary>
    /// Expressions face only SouthEast or SouthWest, and the then callback is stored for
    /// ExpressionComplete.
    /// </summary>
    private void Expression(Direction direction, string name, Action then) {
        direction = DirectionToPrettyDirection(direction, true); ;
        Func<bool> playCondition = () => Time.time > timeLastChangedAnimation + 0.1f;
        QueueAnimation(direction, AnimationType.Expression, name, playCondition);
        onExpressionComplete = then;
    }

    public void ExpressionHappy(Direction direction, Action then) {
        Expression(direction, "ExpressionHappy", then);
    }
    public void ExpressionSuspicious(Direction direction, Action then) {
        Expression(direction, "ExpressionSuspicious", then);
    }
    public void ExpressionSad(Direction direction, Action then) {
        Expression(direction, "ExpressionSad", then);
    }
    public void ExpressionShocked(Direction direction, Action then) {
        Expression(direction, "ExpressionShocked", then);
    }

    public void ExpressionComplete() {
        onExpressionComplete?.Invoke();
    }

    /// <summary>
    /// Tool states have no facing suffix and face only the front diagonals. forceChange lets one
    /// tool state follow another, because both share the UseItem type and would otherwise stop at
    /// SwitchAnimation's same-type check when the facing is unchanged.
    /// </summary>
    private void UseItem(Direction direction, string name, bool forceChange = false) {
        direction = DirectionToPrettyDirection(direction, true);
        Func<bool> playCondition = () => Time.time > timeLastChangedAnimation + 0.1f;
        QueueAnimation(direction, AnimationType.UseItem, name, playCondition, forceChange);
    }

    public void ItemHammer(Direction direction, bool forceChange = false) {
        UseItem(direction, "Hammer", forceChange);
    }
    public void ItemPickaxe(Direction direction, bool forceChange = false) {
        UseItem(direction, "Pickaxe", forceChange);
    }
    public void ItemHatchet(Direction direction, bool forceChange = false) {
        UseItem(direction, "Hatchet", forceChange);
    }
    public void ItemWateringCan(Direction direction, bool forceChange = false) {
        UseItem(direction, "WateringCan", forceChange);
    }
    public void ItemRake(Direction direction, bool forceChange = false) {
        UseItem(direction, "Rake", forceChange);
    }
    public void ItemPlanting(Direction direction, bool forceChange = false) {
        UseItem(direction, "Plant", forceChange);
    }
    public void ItemPlucking(Direction direction, bool forceChange = false) {
        UseItem(direction, "Pluck", forceChange);
    }

    /// <summary>
    /// Needs a DuckAI parent and a set resourceFlockObject. The hit point is (1, 1.66) in the
    /// back-hand item's local space. A tool of sufficient level spawns splinters, wobbles the
    /// resource graphic for 0.3 s and plays the cut at a ceiling of 0.5 with its pitch
    /// re-randomised; an under-levelled tool only plays a thud. Hit runs either way.
    /// </summary>
    public void Splinter() {
        if (!particleEffectsContainer) {
            particleEffectsContainer = new GameObject("ParticleEffects");
        }

        DuckAI duck = GetComponentInParent<DuckAI>();
        if (!duck) {
            return;
        }
        Vector3 toolPosition = duck.backHandItem.TransformPoint(new Vector3(1, 1.66f));
        if (!resourceFlockObject.toolUnderLeveled) {
            var splinter = ResourcesCache.Instantiate("Splinter Particles", particleEffectsContainer.transform, false);
            splinter.transform.position = toolPosition;
            Co.Animate(0.3f, (float f) => {
                // Perlin noise sampled along time gives a smooth wobble angle, which is multiplied
                // by the eased progress f.
                float angle = Mathf.PerlinNoise(Time.time * 8, 0).Lerp(-8, 8) * f;
                resourceFlockObject.graphicContainer.SetLocalRotation(angle);
            }, Co.Ease.Squash);
            PlayFlockClip(treeCut, gameObject, 0.5f).pitch = UnityEngine.Random.Range(0.9f, 1.1f);
        } else {
            PlayFlockClip(treeThud, gameObject, 3f);
        }
        resourceFlockObject.Hit(toolPosition);
    }

    /// <summary>
    /// Passes the frame number to the parent DuckAI's watering-can sprite, and does nothing without
    /// one.
    /// </summary>
    public void WaterNextSprite(int spriteNumber) {
        DuckAI duck = GetComponentInParent<DuckAI>();
        if (!duck) {
            return;
        }
        duck.SetWaterCanAnimationSprite(spriteNumber);
    }

    /// <summary>
    /// Wobbles whichever target is set, the crop image or the resource graphic, for 0.3 s. Only a
    /// resource target receives Hit, at the duck's own position.
    /// </summary>
    public void Pluck() {
        DuckAI duck = GetComponentInParent<DuckAI>();
        if (!duck) {
            return;
        }
        Co.Animate(0.3f, (float f) => {
            float angle = Mathf.PerlinNoise(Time.time * 8, 0).Lerp(-8, 8) * f;
            if (farmingPatchFlockObject) {
                farmingPatchFlockObject.cropImage.transform.SetLocalRotation(angle);
            }
            if (resourceFlockObject) {
                resourceFlockObject.graphicContainer.SetLocalRotation(angle);
            }
        }, Co.Ease.Squash);
        if (resourceFlockObject) {
            resourceFlockObject.Hit(transform.position);
        }
        PlayFlockClip(pluck, gameObject, 1);
    }

    public void WingFlap() {
        // Viewport X from 0 to 1 becomes a stereo pan from -1 to 1.
        var pan = CameraFinder.main.WorldToViewportPoint(transform.position).x.Lerp(-1, 1);
        SFX.PlayClip(new SFX.Clip {
            clip = wingFlaps.Random(),
            pitch = UnityEngine.Random.Range(0.9f, 1.1f),
            volume = transform.position.GetVolumeAtPosition(20),
            pan = pan,
        });
    }

    /// <summary>
    /// Same flow as Splinter, with spark particles and sounds. The spark clip field is reached
    /// through this. because the local variable shadows it.
    /// </summary>
    public void Spark() {
        if (!particleEffectsContainer) {
            particleEffectsContainer = new GameObject("ParticleEffects");
        }

        DuckAI duck = GetComponentInParent<DuckAI>();
        if (!duck) {
            return;
        }
        Vector3 toolPosition = duck.backHandItem.TransformPoint(new Vector3(1, 1.66f));
        if (!resourceFlockObject.toolUnderLeveled) {
            var spark = ResourcesCache.Instantiate("Spark Particles", particleEffectsContainer.transform, false);
            spark.transform.position = toolPosition;
            Co.Animate(0.3f, (float f) => {
                float angle = Mathf.PerlinNoise(Time.time * 8, 0).Lerp(-8, 8) * f;
                resourceFlockObject.graphicContainer.SetLocalRotation(angle);
            }, Co.Ease.Squash);
            PlayFlockClip(this.spark, gameObject, 0.3f).pitch = UnityEngine.Random.Range(0.9f, 1.1f);
        } else {
            PlayFlockClip(sparkDud, gameObject, 3f);
        }
        resourceFlockObject.Hit(toolPosition);
    }

    /// <summary>
    /// Always spawns hammer particles and a random hit sound; it neither checks tool level nor
    /// calls Hit.
    /// </summary>
    public void HammerBash() {
        if (!particleEffectsContainer) {
            particleEffectsContainer = new GameObject("ParticleEffects");
        }

        DuckAI duck = GetComponentInParent<DuckAI>();
        if (!duck) {
            return;
        }
        Vector3 toolPosition = duck.backHandItem.TransformPoint(new Vector3(1, 1.66f));
        var spark = ResourcesCache.Instantiate("Hammer Particles", particleEffectsContainer.transform, false);
        spark.transform.position = toolPosition;
        PlayFlockClip(hammerHits.Random(), gameObject, 1);
    }
    
    public AudioClip treeCut;
    public AudioClip step;
    public AudioClip spark;
    public AudioClip pluck;
    public AudioClip treeThud;
    public AudioClip sparkDud;
    public AudioClip jump;
    /// <summary>
    /// hammerHits and wingFlaps are drawn from at random by HammerBash and WingFlap.
    /// </summary>
    public AudioClip[] hammerHits;
    public AudioClip[] wingFlaps;
    
    /// <summary>
    /// Volume is 1 unless a TheFlockManager instance exists. In that case it is the product of two
    /// fades: distance to the camera centre between 90 and 20, scaled up to maxVolume, and camera
    /// width distance between 25 and 5. Pitch varies from 0.9 to 1.1 and pan follows viewport X.
    /// The source is returned so callers can adjust it, as Splinter and Spark do with pitch.
    /// </summary>
    public static AudioSource PlayFlockClip(AudioClip clip, GameObject gameObject, float maxVolume = 1f) {
        var volume = 1f;
        if (TheFlockManager.instance) {
            volume = SFX.DistanceToCameraCentre(gameObject).InverseLerp(90, 20).Lerp(0, maxVolume);
            volume *= SFX.DistanceWidthToCamera(gameObject).InverseLerp(25, 5).Lerp(0, 1);
        }
        return SFX.PlayClip(new SFX.Clip {
            clip = clip,
            volume = volume,
            pitch = UnityEngine.Random.Range(0.9f, 1.1f),
            pan = CameraFinder.main.WorldToViewportPoint(gameObject.transform.position).x.Lerp(-1, 1),
        });
    }

    public void GroundSlamHit() {
        // Forwards to the parent RaceDuck, which must exist.
        GetComponentInParent<RaceDuck>().GroundSlamHit();
    }

    public void EatSeed() {
        // Forwards to the parent DuckAI, which must exist.
        GetComponentInParent<DuckAI>().EatSeed();
    }

    public void NoShoesElectrocution() {
        Debug.Log("no shoes electrocution");
        // Forced so that it replays even when the current type is already Misc.
        QueueAnimation(Direction.SouthEast, AnimationType.Misc, "NoShoesElectrocution", forceChange: true);
    }

    public void JumpingProSlide() {
        // Clears any pending request first, then forces the slide.
        blocked = false;
        QueueAnimation(Direction.South, AnimationType.JumpingPro, "JumpingProSlide", forceChange: true);
    }

    public void JumpingProFlutter() {
        // Recorded under the Fly type.
        QueueAnimation(Direction.South, AnimationType.Fly, "JumpingProFlutter", forceChange: true);
    }

    /// <summary>
    /// Returns to the moving loop. It is forced because SnowboardJump shares the Snowboarding type,
    /// so with the facing unchanged SwitchAnimation would otherwise see no change.
    /// </summary>
    public void Snowboarding(Direction direction = Direction.SouthEast) {
        direction = DirectionToPrettyDirection(direction, true);
        blocked = false;
        QueueAnimation(direction, AnimationType.Snowboarding, "SnowboardMoving", forceChange: true);
    }

    public void SnowboardJump(Direction direction = Direction.SouthEast) {
        direction = DirectionToPrettyDirection(direction, true);
        QueueAnimation(direction, AnimationType.Snowboarding, "SnowboardJump", forceChange: true);
    }

    public void SnowboardJumpComplete() {
        // Goes back to the moving loop unless the current type is a trick.
        if (currentAnimationType != AnimationType.SnowboardingTrick) {
            Snowboarding();
        }
    }


    public enum SnowboardTrick {
        Duckstar,
        OneWingWonder,
        Seducktion,
        EggRoll
    }


    public Action onSnowboardTrickComplete;

    public void PerformSnowboardTrick(SnowboardTrick trick) {
        // The g format gives the member name, so EggRoll builds SnowboardTrick_EggRoll; tricks
        // always face SouthEast.
        var newAnimationName = $"SnowboardTrick_{trick:g}";
        QueueAnimation(Direction.SouthEast, AnimationType.SnowboardingTrick, newAnimationName, forceChange: true);
    }

    public void SnowboardTrickComplete() {
        // Raises the callback before queuing the moving loop.
        onSnowboardTrickComplete?.Invoke();
        Snowboarding();
    }

    public void SnowboardObstacleHit() {
        // Plays Stand under the Idle type, facing SouthEast.
        QueueAnimation(Direction.SouthEast, AnimationType.Idle, "Stand", forceChange: true);
    }

    public void SnowboardHoleFall(Direction direction = Direction.SouthEast) {
        direction = DirectionToPrettyDirection(direction, true);
        QueueAnimation(direction, AnimationType.Snowboarding, "SnowboardHoleFall", forceChange: true);
    }

    /// <summary>
    /// All fishing states share one type, so each is forced; otherwise SwitchAnimation would return
    /// early on an unchanged facing and never play the new state.
    /// </summary>
    public void FishingNetWaiting(Direction direction) {
        direction = DirectionToPrettyDirection(direction, true);
        blocked = false;
        QueueAnimation(direction, AnimationType.Fishing, "FishingNetWaiting", forceChange: true);
    }

    public void FishingNetSwing(Direction direction) {
        direction = DirectionToPrettyDirection(direction, true);
        QueueAnimation(direction, AnimationType.Fishing, "FishingNetSwing", forceChange: true);
    }

    public void FishingNetSwingComplete() {
        // Returns to waiting at the facing already shown.
        QueueAnimation(currentDirection, AnimationType.Fishing, "FishingNetWaiting", forceChange: true);
    }

    public void FishingRodCast(Direction direction) {
        direction = DirectionToPrettyDirection(direction, true);
        blocked = false;
        QueueAnimation(direction, AnimationType.Fishing, "FishingRodCast", forceChange: true);
    }

    public System.Action fishingRodCastComplete;
    public void FishingRodCastComplete() {
        // Moves into the FishingRodFishing loop, then raises the callback.
        QueueAnimation(currentDirection, AnimationType.Fishing, "FishingRodFishing", forceChange: true);
        fishingRodCastComplete?.Invoke();
    }

    public void FishingRodNibble() {
        QueueAnimation(currentDirection, AnimationType.Fishing, "FishingRodNibble", forceChange: true);
    }

    public void FishingRodBite() {
        QueueAnimation(currentDirection, AnimationType.Fishing, "FishingRodBite", forceChange: true);
    }

    public void FishingRodNibbleOrBiteComplete() {
        // Nibble and bite both return to the FishingRodFishing loop.
        QueueAnimation(currentDirection, AnimationType.Fishing, "FishingRodFishing", forceChange: true);
    }

    public void FishingRodPullOut() {
        QueueAnimation(currentDirection, AnimationType.Fishing, "FishingRodPullOut", forceChange: true);
    }

    public System.Action fishingRodPullOutComplete;
    /// <summary>
    /// Only raises the callback and queues no state.
    /// </summary>
    public void FishingRodPullOutComplete() {
        fishingRodPullOutComplete?.Invoke();
    }

    public void FishingRodFighting() {
        QueueAnimation(currentDirection, AnimationType.Fishing, "FishingRodFighting", forceChange: true);
    }

    public void FishingRodCatch() {
        QueueAnimation(currentDirection, AnimationType.Fishing, "FishingRodCatch", forceChange: true);
    }

    /// <summary>
    /// Results face only the front diagonals and wait 0.1 s past the last turn.
    /// </summary>
    private void Results(Direction direction, string name) {
        direction = DirectionToPrettyDirection(direction, true);
        Func<bool> playCondition = () => Time.time > timeLastChangedAnimation + 0.1f;
        QueueAnimation(direction, AnimationType.Results, name, playCondition);
    }

    public void ResultsWave(Direction direction) {
        Results(direction, "ResultsWave");
    }

    public void ResultsHop(Direction direction) {
        Results(direction, "ResultsHop");
    }

    public void ResultsSad(Direction direction) {
        Results(direction, "ResultsSad");
    }

    public void RefereeStart(Direction direction) {
        direction = DirectionToPrettyDirection(direction, true);
        var newAnimationName = "RefereeRaceStart";
        // Recorded under the GroundSlam type without a gate.
        QueueAnimation(direction, AnimationType.GroundSlam, newAnimationName);
    }

    public void GroundSlam(Vector3 direction) {
        if (direction.x.Abs() + direction.z.Abs() < 0.1f) {
            GroundSlam(currentDirection);
        } else {
            GroundSlam(direction.GetDirection());
        }
    }

    public void GroundSlam(Direction direction) {
        // Fix for GroundSlam animations not existing for N and S.
        if (direction == Direction.North) {
            direction = Direction.NorthEast;
        }
        if (direction == Direction.South) {
            direction = Direction.SouthEast;
        }

        // After these folds every facing is SouthEast or SouthWest, so DirectionToName adds
        // nothing and the name is always GroundSlam; only mirroring differs. The request is
        // recorded as RaceStart.
        if (direction == Direction.NorthEast) {
            direction = Direction.SouthEast;
        }
        if (direction == Direction.NorthWest) {
            direction = Direction.SouthWest;
        }
        string newAnimationName = "GroundSlam" + DirectionToName(direction);
        Func<bool> playCondition = () => Time.time > timeLastChangedAnimation + 0.1f;
        QueueAnimation(direction, AnimationType.RaceStart, newAnimationName, playCondition);
    }

    public void Dig(Direction direction) {
        direction = DirectionToPrettyDirection(direction, true);
        // No gate and not forced.
        QueueAnimation(direction, AnimationType.Misc, "Dig");
    }

    public void Think(Direction direction) {
        Debug.Log("Thinking...");
        direction = DirectionToPrettyDirection(direction, true);
        QueueAnimation(direction, AnimationType.Misc, "Think", forceChange: true);
    }

    public void Think(Vector3 direction) {
        // Positive X faces SouthEast; zero or negative X faces SouthWest.
        Direction newDirection = direction.x > 0f ? Direction.SouthEast : Direction.SouthWest;
        Think(newDirection);
    }
}
