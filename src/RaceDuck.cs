using System.Collections.Generic;
using UnityEngine;
using Mivoza;
using UnityEngine.VFX;
using static RaceDuck;

public class RaceDuck : MonoBehaviour {

    private Vector3 debugLineStart, debugLineEnd;

    public AudioClip splash;
    public AudioClip groundHit;
    public UnityEngine.Rendering.Universal.DecalProjector shadow;
    public OffScreenIndicator offScreenIndicator;
    public Avatar avatar;
    public Curve raceTrackCurve;
    public Duck duck;
    public float offset;
    public ParticleSystem waterRipples;
    public PhysicMaterial fallingDuckMaterial;
    public PhysicMaterial slipperyMaterial;
    public Transform headBack, headFront;
    public Transform head {
        get {
            return headBack.gameObject.activeInHierarchy ? headBack : headFront;
        }
    }
    [HideInInspector] internal Curve.CurveContainer offsetCurveContainer;
    [HideInInspector] internal new Rigidbody rigidbody;
    public UnityEngine.VFX.VisualEffect swimmingTrail;
    public ParticleSystem splashParticles;
    public TrailRenderer trailRenderer;
    Animator animator;
    List<float> scheduledBoosts = new();
    float rushTime;
    internal bool rushing { get { return rushTime > 0; } }
    internal float energy, totalEnergy;
    bool tired;
    bool sluggish {
        get {
            return energy <= 0;
        }
    }
    public float cameraWeight = 1;
    public Vector3 targetPosition;
    public State state;
    float speedMultiplier {
        get {
            if (sluggish) return 0.5f;
            return rushing ? 2f : 1f;
        }
    }
    [HideInInspector] internal Vector3 tightropeEndPosition, tightropeStartPosition;
    float timeStartedBalancing;
    [HideInInspector] internal JumpTrigger currentJumpTrigger;
    bool stoppedWhileBalancing;
    bool preparingToJump, jumping;
    Vector3 jumpStartPosition, jumpLandPosition;
    float standTimer;
    bool hopping;
    float animatorVelocity, rotationVelocity;
    float animationTime { get => animator.GetCurrentAnimatorStateInfo(0).normalizedTime % 1f; }
    float timeUntilClimbingBreak, climbingBreakTimeLeft;
    bool readyToWeary;
    bool readyToGetUp = true;
    bool takenOff;
    float flyFallVelocity;
    float fallTime = 1;
    float avatarOffsetZ;
    float avatarOffsetZVelocity;
    public bool dead;
    Vector3 oldPosition;
    float timeLastStood;
    bool showingTrail;
    Vector3 avatarVelocity;
    Vector3 flightTarget;
    Vector3 climbTarget;
    public AnimationCurve balanceSpeedCurve;
    float takeOffTime;
    Curve flyTargetCurve;
    ClimbingTrigger currentClimbingTrigger;
    float currentDistance;
    float timeStoppedSwimming;
    public BalanceRope currentTightrope;
    public bool caffeinated;
    public enum Jump {
        Tiny,
        Small,
        Medium,
        Large,
        Massive
    }

    public enum State {
        WaitingToStart,
        Running,
        Swimming,
        Flying,
        Climbing,
        Jumping,
        Balancing,
        Finished,
        Falling,
        GroundSlamming,
        Diving
    }

    private void Awake() {
        rigidbody = GetComponentInChildren<Rigidbody>();
        animator = GetComponentInChildren<Animator>();
        avatar = GetComponentInChildren<Avatar>();
        avatar.useSilhouette = false;
        CollisionHelper.OnCollisionEnter(rigidbody, collision => {
            if (state == State.Falling) {
                if (collision.relativeVelocity.magnitude > 2f) {
                    SFX.PlayClip(groundHit).volume = SFX.GetVolumeAtPosition(transform.position, distanceToPlayer);
                }
            }
        });
        trailRenderer.emitting = false;
    }
    private void Start() {
        swimmingTrail.Stop();
    }
    private void OnDrawGizmosSelected() {
        if (!raceTrackCurve) return;
        float numberOfGizmoPoints = 1000f;
        for (int i = 0; i < numberOfGizmoPoints; i++) {
            Gizmos.color = Color.red;
            Gizmos.DrawLine(raceTrackCurve.Evaluate(i / numberOfGizmoPoints), raceTrackCurve.Evaluate((i + 1) / numberOfGizmoPoints));
            Gizmos.color = Color.white;
            Gizmos.DrawLine(raceTrackCurve.Evaluate(i / numberOfGizmoPoints, offsetCurveContainer), raceTrackCurve.Evaluate((i + 1) / numberOfGizmoPoints, offsetCurveContainer));
        }
    }
    void SetRaceCurve(Curve raceCurve) {
        raceTrackCurve = raceCurve;
        if (!raceTrackCurve.gameObject.activeInHierarchy) {
            Debug.Log("WARNING: this duck is trying to follow an inactive road");
        }
        offsetCurveContainer = raceTrackCurve.GetOffsetCurveContainer(offset);
    }
    public void Init(Curve mainRaceCurve, float startDistance) {
        SetRaceCurve(mainRaceCurve);
        transform.position = raceTrackCurve.Evaluate(startDistance) + Vector3.up * 0.55f;
        transform.position += raceTrackCurve.EvaluateRotation(startDistance) * Vector3.forward * offset;
        rigidbody.transform.localPosition = Vector3.zero;
        rigidbody.isKinematic = true;
        var duckAnimation = avatar.duckAnimation;
        duckAnimation.hopCompleteAction += HopComplete;
        duckAnimation.jumpPrepCompleteAction += JumpPrepComplete;
        duckAnimation.readyToLoseBalanceAction += LoseBalance;
        avatar.SetAppearance(duck.appearance);
        avatar.SetWaterLine(-999f);
        Co.Wait(1f).Then(() => {
            avatar.SetAppearance(duck.appearance);
            if (this != Race.instance.playerDuck && !Race.instance.raceSettings.introRace) offScreenIndicator.Init(this);
        });
        //Logic to determine how much energy each duck has, and how boosted they are
        totalEnergy = 60 + GetSkillPoints(Duck.Skill.Energy) / 1.2f;
        energy = totalEnergy;
        GetTargetPosition();
        int raceId = Overworld.OverworldMainDuck.GetCachedRaceDuckId();
        bool introRace = (raceId == 0 || raceId == 1) && (SaveData.profile.currentArea == WorldMap.Area.SpringMeadows && !Tournament.inQualifiers) && !Tournament.inChampionRace;
        if (Race.instance.playerDuck != this && !introRace && !Race.instance.raceSettings.introRace) {
            var raceSettings = Race.instance.raceSettings.raceSettings[Race.instance.raceId];
            float bestRoadLength = (raceSettings.finishLine - raceSettings.startLine) * mainRaceCurve.length;
            float avgPointsPerStat = (3f + GetSkillPoints(Duck.Skill.Running) / 200f).Remap(3f, 10f, 1f, 0.25f);
            float cheersExpected = totalEnergy - avgPointsPerStat * bestRoadLength - 30;
            float expectedApples = cheersExpected.Floor(25) / 25;
            for (int i = 1; i < expectedApples + 1; i++) {
                float idealScheduledBoost = bestRoadLength / (expectedApples + 1);
                float timeToSchedule = (bestRoadLength * i / (expectedApples + 1) + UnityEngine.Random.Range(-idealScheduledBoost / 4, idealScheduledBoost / 4)) / mainRaceCurve.length + raceSettings.startLine;
                scheduledBoosts.Add(timeToSchedule);
            }
            totalEnergy = 99999f;
            energy = 99999f;
        }

    }
    void LoseBalance() {
        if (Time.time < takeOffTime + 2f) {
            return;
        }
        bool loseBalance = Random.value > 0.8f + GetSkillPoints(Duck.Skill.Balancing) / 2000f;
        bool fall = Random.value > 0.75f + GetSkillPoints(Duck.Skill.Balancing) / 10000f;
        float timeLostBalancing = Random.Range(0.5f, 1f) - GetSkillPoints(Duck.Skill.Balancing) / 5000f;
        if (loseBalance) {
            stoppedWhileBalancing = true;
            if (!sluggish) {
                avatar.Nervous(timeLostBalancing);
            }
            Co.Wait(timeLostBalancing).Then(() => {
                stoppedWhileBalancing = false;
                float progressAlongRope = currentTightrope.GetProgress(rigidbody.position + Vector3.down * 0.5f);
                if (fall && progressAlongRope > 0.2f && progressAlongRope < currentTightrope.noFallingAfter && currentTightrope.canFall) {
                    ChangeState(State.Falling);
                    fallTime = 1f;
                }
            });
        }
    }
    void JumpPrepComplete() {
        if (jumping) return;
        jumping = true;
        preparingToJump = false;
        var landingPoint = currentJumpTrigger.GetLandingPoint(GetSkillPoints(Duck.Skill.Jumping));
        var jumpCurve = landingPoint.GetOffsetCurve(offset, rigidbody.position);
        jumpLandPosition = jumpCurve.endPosition + Vector3.up * 0.5f;
        jumpStartPosition = rigidbody.position;
        avatar.duckAnimation.Jump(jumpLandPosition - jumpStartPosition);
        trailRenderer.emitting = true;
        rigidbody.isKinematic = true;
        Co.Animate(0.2f + jumpCurve.length / 10f, f => {
            rigidbody.position = jumpCurve.Evaluate(f * 0.99f) + Vector3.up * 0.5f;
        }, Co.Ease.Linear).Then(() => {
            jumping = false;
            ChangeCurve(landingPoint.curve);
            ChangeState(State.Running);
            trailRenderer.emitting = false;
            ResourcesCache.Instantiate("Smoke Particles Small").transform.position = rigidbody.position + Vector3.down * 0.5f;
        });
        ResourcesCache.Instantiate("Smoke Particles Small").transform.position = rigidbody.position + Vector3.down * 0.5f;
    }
    void ChangeCurve(Curve newCurve) {
        raceTrackCurve = newCurve;
        offsetCurveContainer = raceTrackCurve.GetOffsetCurveContainer(offset);
    }
    void HopComplete() {
        if (GetSkillPoints(Duck.Skill.Running) < 500f && state == State.Running) {
            if (hopping) {
                hopping = false;
            }
        }
    }
    Vector3 movementDirection => state == State.Flying ? (flightTarget - rigidbody.position).WithY(0).normalized : (targetPosition - rigidbody.position).WithY(0).normalized;
    float flySpeed => 1f + GetSkillPoints(Duck.Skill.Flying) / 500f;
    float GetSkillPoints(Duck.Skill skill) {
        return duck.stats.GetSkillPoints(skill) + duck.GetEquipmentSkillPointsBonus(skill);
    }

    public void ManualUpdate() {
        if (dead) return;
        if (!Race.instance.loadedRace) return;
        Debug.DrawLine(rigidbody.position, rigidbody.position + movementDirection * 3f, Color.red);
        targetPosition = GetTargetPosition();
        float offsetAngle = 0f;
        if (this == Race.instance.playerDuck) {
            avatar.tired = sluggish;
        }
        rigidbody.GetComponent<Collider>().sharedMaterial = state == State.Falling ? fallingDuckMaterial : slipperyMaterial;
        if (state == State.Falling) {
            avatar.duckAnimation.Fall((targetPosition - rigidbody.position));
            if (readyToGetUp) {
                if (Physics.Raycast(rigidbody.position, Vector3.down, out RaycastHit hit, 0.7f)) {
                    readyToGetUp = false;
                    if (hit.transform.GetComponent<Curve>()) {
                        ChangeCurve(hit.transform.GetComponent<Curve>());
                    }
                    Co.Wait(fallTime).Then(() => {
                        ChangeState(State.Running);
                    });
                    ResourcesCache.Instantiate("Smoke Particles Small").transform.position = hit.point;
                }
            }
        } else {
            readyToGetUp = true;
        }
        if (state == State.Balancing) {
            targetPosition = tightropeEndPosition + Vector3.up * 0.5f;
            if (Time.time < takeOffTime + 0.5f) {
                Vector3 tightropeStart = tightropeStartPosition + Vector3.up * 0.5f;
                if ((tightropeStart - rigidbody.position).magnitude < 0.1f) {
                    takeOffTime = 0f;
                } else {
                    targetPosition = tightropeStart;
                }
            }
            float runSpeed = 0.75f + GetSkillPoints(Duck.Skill.Balancing) / 2000f;
            runSpeed *= speedMultiplier;
            if (crashing) runSpeed /= 4;
            float currentRunSpeed = runSpeed * balanceSpeedCurve.Evaluate(animationTime) * 2;
            animator.speed = stoppedWhileBalancing ? 0 : runSpeed;
            rigidbody.velocity = (targetPosition - rigidbody.position).normalized * currentRunSpeed;
            avatar.duckAnimation.Balance(movementDirection);
        }
        if (state == State.Jumping) {
            if (preparingToJump) {
                avatar.duckAnimation.JumpPrep(jumpLandPosition - rigidbody.position);
            } else {
                avatar.duckAnimation.Jump(jumpLandPosition - jumpStartPosition);
            }
        }
        if (state == State.Flying) {
            if (Time.time - takeOffTime < 2f) {
                float closestDistance = raceTrackCurve.GetClosestNormalisedDistance(rigidbody.position, offsetCurveContainer, true);
                targetPosition = rigidbody.position + raceTrackCurve.EvaluateRotationAtDistance(closestDistance) * Vector3.right * 3f;
            }
            if (takenOff) {

                if (Physics.Raycast(rigidbody.position, movementDirection, out RaycastHit hit, 0.5f + 0.16f)) {
                    if (hit.collider.CompareTag("Floor")) ChangeState(State.Climbing);
                }
                rigidbody.useGravity = false;

                float flyMultiplier = speedMultiplier;
                if (crashing) flyMultiplier /= 4;

                rigidbody.velocity = (flightTarget - rigidbody.position).normalized * (flySpeed * flyMultiplier);
                if (Time.time > takeOffTime + 2f) {
                    Debug.DrawLine(rigidbody.position, rigidbody.position + Vector3.down * 0.7f);
                    if (Physics.Raycast(rigidbody.position, Vector3.down, out hit, 0.7f)) {
                        print($"Hit {hit.collider.name}");
                        if (hit.collider.CompareTag("Floor")) ChangeState(State.Running);
                        SetRaceCurve(flyTargetCurve);
                    }
                }
            }
            avatar.duckAnimation.TakeOff(movementDirection, GetSkillPoints(Duck.Skill.Flying) >= 500 && !crashing);
        } else {
            takenOff = false;
        }

        if (state == State.Swimming) {
            targetPosition.y = rigidbody.position.y - 0.1f;
            float runSpeed = 1f + GetSkillPoints(Duck.Skill.Swimming) / 800f;
            runSpeed *= speedMultiplier;
            bool fourSwims = GetSkillPoints(Duck.Skill.Swimming) >= 500;
            if (crashing) {
                runSpeed /= 4;
                fourSwims = false;
            }
            animator.speed = fourSwims ? runSpeed / 2 : runSpeed;
            rigidbody.velocity = (targetPosition - rigidbody.position).normalized * runSpeed;
            avatar.duckAnimation.Swim(movementDirection, fourSwims);
            if (Physics.Raycast(avatar.transform.position, Vector3.down, out RaycastHit hit, 1f, "Water".GetLayerMask())) {
                print($"Hitting {hit.transform.gameObject.name}");
                waterRipples.transform.SetPosY(hit.point.y + 0.6f);
                Limiter.DoEveryFiveFrames(() => {
                    waterRipples.Emit(1);
                });
            }
        }
        if (state == State.Climbing && !rigidbody.isKinematic) {
            targetPosition += Vector3.up * 0.5f;
            float climbSpeed = 1f + GetSkillPoints(Duck.Skill.Climbing) / 1000;
            climbSpeed *= speedMultiplier.Clamp(0.75f, 1.3f);
            float speed = 1.5f + GetSkillPoints(Duck.Skill.Climbing) / 1000;
            speed *= speedMultiplier;
            timeUntilClimbingBreak -= Time.deltaTime;
            if (timeUntilClimbingBreak < 0 && !sluggish) {
                if (readyToWeary) {
                    avatar.Panting(climbingBreakTimeLeft);
                    readyToWeary = false;
                    currentClimbingTrigger.ReleaseRockParticles(rigidbody.position);
                }
                speed = 0;
                climbSpeed = 0;
                climbingBreakTimeLeft -= Time.deltaTime;
                if (climbingBreakTimeLeft < 0) {
                    ResetClimbingBreakTimeLeft();
                    ResetTimeUntilClimbingBreak();
                }
            } else {
                readyToWeary = true;
            }
            animator.speed = Mathf.SmoothDamp(animator.speed, speed, ref animatorVelocity, 0.2f);
            rigidbody.velocity = (climbTarget - rigidbody.position).normalized * (climbSpeed * speedMultiplier);
            avatar.duckAnimation.Climb(movementDirection);
        }
        float avatarOffsetZTarget = state == State.Climbing ? 0.5f : 0f;
        if (sluggish || crashing) {
            avatar.SetTint(Color.red, Mathf.Sin(Time.time * 6).InverseLerp(-1f, 1f).Lerp(0f, 0.5f));
        } else if (rushing) {
            avatar.SetTint(Color.white, (rushTime.InverseLerp(0f, 2f)) * (Mathf.Sin(Time.time * 20).InverseLerp(-1f, 1f).Lerp(0f, 0.5f)));
        } else {
            avatar.SetTint(Color.red, 0);
        }
        avatar.rotationOffset = Mathf.SmoothDampAngle(avatar.rotationOffset, offsetAngle, ref rotationVelocity, 0.1f);
        if (state == State.GroundSlamming) {
            avatar.duckAnimation.GroundSlam(targetPosition - rigidbody.position);
        }
        if (state == State.Running) {
            rigidbody.isKinematic = false;
            if (GetSkillPoints(Duck.Skill.Running) < 500 && Time.timeSinceLevelLoad > timeStoppedSwimming + 1f) {
                //legacy hopping
                if (rushing) hopping = true;
                if (!hopping && standTimer < 0) {
                    hopping = true;
                    standTimer = 0.4f - GetSkillPoints(Duck.Skill.Running) / 1300;
                }
                if (!hopping) {
                    standTimer -= Time.deltaTime;
                    timeLastStood = Time.timeSinceLevelLoad;
                }
                if (hopping) {
                    float hopSpeed = 3f + GetSkillPoints(Duck.Skill.Running) / 200;
                    hopSpeed *= Mathf.Min(speedMultiplier, 1.5f);
                    animator.speed = 0.75f + GetSkillPoints(Duck.Skill.Running) / 3000;
                    animator.speed *= speedMultiplier.Clamp(0.75f, 1.25f);
                    float nextFrameVelocityy = rigidbody.velocity.y - 1;
                    rigidbody.velocity = (targetPosition - rigidbody.position).normalized * hopSpeed;
                    rigidbody.velocity *= avatar.duckAnimation.GetRunSpeedMultiplier(1) * (Time.timeSinceLevelLoad - timeLastStood).InverseLerp(0f, 0.05f);
                    rigidbody.velocity = new Vector3(rigidbody.velocity.x, nextFrameVelocityy, rigidbody.velocity.z);
                } else {
                    rigidbody.velocity = new Vector3(0, rigidbody.velocity.y, 0);
                }
            } else {
                hopping = true;
                //overclocked duck animation
                float hopSpeed = 1f + GetSkillPoints(Duck.Skill.Running) / 200;
                hopSpeed *= Mathf.Min(speedMultiplier, 1.5f);
                animator.speed = 0.75f + GetSkillPoints(Duck.Skill.Running) / 3000;
                animator.speed *= speedMultiplier.Clamp(0.75f, 1.25f);
                float nextFrameVelocityy = rigidbody.velocity.y - 1;
                rigidbody.velocity = (targetPosition - rigidbody.position).normalized * hopSpeed;
                rigidbody.velocity *= avatar.duckAnimation.GetRunSpeedMultiplier(1);
                rigidbody.velocity = new Vector3(rigidbody.velocity.x, nextFrameVelocityy, rigidbody.velocity.z);
            }
            avatar.duckAnimation.Run(movementDirection * (hopping ? 1 : 0), DuckAnimation.IdleType.Breathe, 3f, true, () => true);
        }
        avatarOffsetZ = Mathf.SmoothDamp(avatarOffsetZ, avatarOffsetZTarget, ref avatarOffsetZVelocity, 0.2f);
        Vector3 avatarTargetPosition = rigidbody.position + Mivoza.CameraFinder.DirectionToCamera(rigidbody.position) * avatarOffsetZ;
        avatar.transform.position = Vector3.SmoothDamp(avatar.transform.position, avatarTargetPosition, ref avatarVelocity, 0.02f);

        if (Physics.Raycast(rigidbody.position, Vector3.down, out RaycastHit raceHit, 3f, Mivoza.LayerExtensions.GetLayerMask("Terrain"))) {
            shadow.size = CollisionHelper.WithZ(shadow.size, raceHit.distance + 0.25f);
            shadow.pivot = ((raceHit.distance + 0.25f) / 2 + 0.3f) * Vector3.forward;
            shadow.fadeFactor = raceHit.distance.Remap(1.5f, 2.5f, 0.37f, 0f);
        }
        swimmingTrail.transform.position = CollisionHelper.WithY(rigidbody.position, avatar.waterSettings.surfaceYPosition - 0.05f);
        if (energy < 0) {
            energy = 0;
        }
        if (energy < totalEnergy * 0.25f && !tired) {
            tired = true;
            avatar.SleepyUntil(() => !tired);
        }
        if (energy >= totalEnergy * 0.25f) {
            tired = false;
        }
        rushTime -= Time.deltaTime;
        if (rushTime < 0) {
            rushTime = 0;
        }
        if (raceTrackCurve == Race.instance.raceSettings.mainRaceCurve && scheduledBoosts.Count > 0) {
            if (!rushing && state != State.WaitingToStart && currentDistanceNormalised > scheduledBoosts[0]) {
                Cheer();
                scheduledBoosts.RemoveAt(0);
            }
        }

    }
    private void FixedUpdate() {
#if !UNITY_WEBGL
        float runEnergyCost;
        switch (state) {
            case State.Running:
                runEnergyCost = 1.35f;
                break;
            case State.Swimming:
                runEnergyCost = 1.35f;
                break;
            case State.Flying:
                runEnergyCost = 1.35f * 1f;
                break;
            case State.Climbing:
                runEnergyCost = 1.5f;
                break;
            case State.Jumping:
                runEnergyCost = 1.35f;
                break;
            case State.Balancing:
                runEnergyCost = 1.35f * 1.33333f;
                break;
            case State.Finished:
                runEnergyCost = 0f;
                break;
            case State.Falling:
                runEnergyCost = 0f;
                break;
            default:
                runEnergyCost = 0f;
                break;
        }
        if (!Race.instance.raceSettings.introRace) energy -= Vector3.Distance(rigidbody.position, oldPosition) * runEnergyCost;
        oldPosition = rigidbody.position;
#endif
    }
    public void Splash() {
        splashParticles.Play();
        SFX.PlayClip(new SFX.Clip() {
            clip = splash,
            pitch = UnityEngine.Random.Range(0.9f, 1.1f),
            volume = 0.5f * SFX.GetVolumeAtPosition(transform.position, distanceToPlayer)
        });
    }
    public void FlyToPoint(Vector3 point, Curve targetCurve) {
        if (state == State.Flying) return;
        ChangeState(RaceDuck.State.Flying);
        flightTarget = point;
        flyTargetCurve = targetCurve;
    }
    public void ClimbToPoint(Vector3 point, Vector3 bottomPoint, ClimbingTrigger climbingTrigger) {

        if (state == State.Climbing) return;
        ChangeState(State.Climbing);
        currentClimbingTrigger = climbingTrigger;
        climbTarget = point;
        rigidbody.isKinematic = true;
        Vector3 startPosition = rigidbody.position;
        Co.Animate(0.4f, f => {
            rigidbody.position = f.Lerp(startPosition, bottomPoint + Vector3.up * 0.5f);
        }, Co.Ease.InOut).Then(() => {
            rigidbody.isKinematic = false;
        });
    }
    float currentDistanceNormalised {
        get {
            return currentDistance;
        }
    }
    Vector3 GetTargetPosition() {
        bool raceRoad = !(state == State.Flying || state == State.Balancing || state == State.Swimming);
        currentDistance = raceTrackCurve.GetClosestNormalisedDistance(rigidbody.position, offsetCurveContainer, raceRoad);
        float targetDistance = currentDistance + 2f / raceTrackCurve.length;
        Vector3 rawTargetPosition = raceTrackCurve.Evaluate(targetDistance, offsetCurveContainer) + Vector3.up * 0.5f;
        if ((rawTargetPosition - rigidbody.position).sqrMagnitude < 1f) rawTargetPosition = raceTrackCurve.Evaluate(currentDistance + 0.0075f, offsetCurveContainer) + Vector3.up * 0.5f;
        if (targetDistance > 1 && raceTrackCurve != Race.instance.raceSettings.mainRaceCurve) {
            Vector3 dotOnPath = rigidbody.position + (rawTargetPosition - rigidbody.position).normalized * 1f;
            float distanceToMainRace = ((dotOnPath - Race.instance.raceSettings.mainRaceCurve.GetClosestPoint(dotOnPath)).sqrMagnitude);
            float distanceToPath = ((dotOnPath - rawTargetPosition).sqrMagnitude);
            if (distanceToMainRace < distanceToPath) {
                raceTrackCurve = Race.instance.raceSettings.mainRaceCurve;
                offsetCurveContainer = raceTrackCurve.GetOffsetCurveContainer(offset);
                return GetTargetPosition();
            }
        }
        return rawTargetPosition;
    }
    public float GetCurrentProgress() {
        bool raceRoad = !(state == State.Flying || state == State.Balancing || state == State.Swimming);
        return Race.instance.raceSettings.mainRaceCurve.GetClosestNormalisedDistance(rigidbody.position, raceRoad);
    }

    public (float distanceTravelled, float end) GetTravelInfo() {
        var raceCurve = Race.instance.raceSettings.mainRaceCurve;
        float start = raceCurve.GetClosestNormalisedDistance(Race.instance.startLine.transform.position) * raceCurve.length;
        float end   = raceCurve.GetClosestNormalisedDistance(Race.instance.finishLine.transform.position) * raceCurve.length;
        return (raceCurve.GetClosestNormalisedDistance(rigidbody.position) * raceCurve.length - start, end - start);
    }
    void ResetTimeUntilClimbingBreak() {
        if (GetSkillPoints(Duck.Skill.Climbing) > 500) {
            timeUntilClimbingBreak = 9999f;
        } else {
            timeUntilClimbingBreak = 2 + GetSkillPoints(Duck.Skill.Climbing) / 200f;
        }
    }
    void ResetClimbingBreakTimeLeft() {
        climbingBreakTimeLeft = 1 - GetSkillPoints(Duck.Skill.Climbing) / 1000f;
    }
    public void PrepareToFinishClimbing() {
        if (state != State.Climbing) return;
        AnimateTopOfClimb();
    }
    void AnimateTopOfClimb(float topDistance = 1f) {
        if (rigidbody.isKinematic) return;
        float yOffset = 2f;
        rigidbody.isKinematic = true;
        Vector3 startPos = rigidbody.position;
        Vector3 directionToTarget = (climbTarget - rigidbody.position).WithY(0).normalized;
        Log($"I'm trying to AnimateTopOfClimb");

        Vector3 rayPosition = startPos + directionToTarget * topDistance + Vector3.up * yOffset;

        debugLineStart = rayPosition;
        debugLineEnd = rayPosition + Vector3.down * 4;

        if (Physics.Raycast(rayPosition, Vector3.down, out RaycastHit hit, 4f)) {
            Vector3 endPos = hit.point + Vector3.up * 0.5f;
            Vector3 anchorPos = startPos.WithY(endPos.y + 0.5f);
            BezierCurve curve = new BezierCurve(startPos, endPos, anchorPos);

            Co.Animate(0.5f, f => {
                rigidbody.position = curve.Evaluate(f);
                Debug.DrawLine(startPos, anchorPos);
                Debug.DrawLine(anchorPos, endPos);
            }, Co.Ease.Linear).Then(() => {
                if (currentClimbingTrigger.transitionsToDifferentCurve) {
                    ChangeCurve(currentClimbingTrigger.transitionCurve);
                }
                ChangeState(State.Running);
            });
        } else if (topDistance < 5) {
            //retry the thing, but with a larger top distance
            Log("Uh oh - something went wrong with climbing. I'm gonna try again");
            rigidbody.isKinematic = false;
            AnimateTopOfClimb(topDistance + 0.5f);
        } else {
            Log("I'm giving up on the climb top. Time to die I guess");
        }
    }
    void Log(string message) {
        string gameObjectString = gameObject.name;
        string[] possibleColors = { "#ff4444", "green", "#00ffff", "yellow" };
        int duckIndex = System.Array.IndexOf(Race.instance.raceDucks.ToArray(), this);
        Debug.Log($"<color={possibleColors[duckIndex]}>{gameObjectString} - {message}");
    }
    public void ChangeState(State newState) {
        if (state == newState) return;
        if (state == State.Finished) return;
        if (newState == State.Swimming && Time.timeSinceLevelLoad < timeStoppedSwimming + 0.5f) return; //don't change to swimming if you just stopped swimming
        if (state == State.Swimming) {
            timeStoppedSwimming = Time.timeSinceLevelLoad;
        }
        Log($"Changing state to {newState.ToString()}");
        state = newState;
        rigidbody.isKinematic = (state == State.WaitingToStart || state == State.Finished || state == State.Jumping || state == State.GroundSlamming);
        rigidbody.useGravity = state != State.Balancing;
        animator.speed = 1f;
        if (state == State.Climbing) {
            ResetTimeUntilClimbingBreak();
            ResetClimbingBreakTimeLeft();
        }
        if (state == State.Flying) {
            takeOffTime = Time.time;
            rigidbody.velocity = Vector3.zero;
        }
        if (state == State.Jumping) {
            preparingToJump = true;
            BezierCurve jumpCurve = currentJumpTrigger.GetLandingPoint(GetSkillPoints(Duck.Skill.Jumping)).GetOffsetCurve(offset, rigidbody.position);
            jumpLandPosition = jumpCurve.endPosition;
            animator.speed = 1f + GetSkillPoints(Duck.Skill.Jumping) / 1000f;
        }
        if (state == State.Balancing) {
            takeOffTime = Time.time;
        }
        if (state == State.Swimming) {
            Splash();
            swimmingTrail.Play();
        } else {
            swimmingTrail.Stop();
        }
        if (state == State.GroundSlamming) {
            Co.Wait(1f).Then(() => ChangeState(State.Running));
        }
    }
    float distanceToPlayer => Vector3.Distance(Mivoza.CameraFinder.main.transform.position, Race.instance.playerDuck.transform.position);
    private void OnDrawGizmos() {
        if (!raceTrackCurve) return;
        Gizmos.color = duck.appearance.bodyColour;
        Gizmos.DrawLine(rigidbody.position, targetPosition);
        Gizmos.DrawWireSphere(targetPosition, 0.25f);
        Gizmos.color = Color.cyan;
        Gizmos.DrawSphere(raceTrackCurve.GetClosestPoint(rigidbody.position, offsetCurveContainer), 0.2f);
        if (state == State.Jumping) {
            Gizmos.DrawSphere(jumpLandPosition, 0.1f);
        }
        Gizmos.DrawLine(debugLineStart, debugLineEnd);
    }
    Color RandomColourFromString(string input) {
        int randomInt = 0;
        for (int i = 0; i < input.Length; i++) {
            randomInt += input[i];
        }
        return Color.HSVToRGB((float)new System.Random(randomInt).NextDouble(), 1, 1);
    }
    public void TakeOff() {
        if (takenOff) return;
        Vector3 takeOffPoint = rigidbody.position;
        Vector3 takeOffTarget = (flightTarget - rigidbody.position).WithY(0).normalized;
        Vector3 takeOffVelocity = takeOffPoint + takeOffTarget * flySpeed * speedMultiplier;
        Co.AnimateFixed(0.333f, f => {
            float easedValue = Co.GetCurve(Co.Ease.Out).Evaluate(f);
            rigidbody.velocity = takeOffTarget * flySpeed * speedMultiplier;
            rigidbody.position = f.Lerp(takeOffPoint, takeOffVelocity) + easedValue * Vector3.up * 0.85f;
        }, Co.Ease.Linear).Then(() => {
            takenOff = true;
            rigidbody.velocity = takeOffTarget * flySpeed * speedMultiplier;
        });
    }
    public void Finish() {
        Co.WaitUntil(() => state == State.Running).Then(() => {
            ChangeState(State.Finished);
            avatar.duckAnimation.ResultsHop(DuckAnimation.Direction.SouthEast);
        });
    }
    public void LoseEnergy() {
        Race.instance.playerDuck.energy -= 25f;
    }

    public float cheerEnergyCost => 10f + totalEnergy * 0.1f;
    public void Cheer() {
        rushTime += 2f;
        energy -= cheerEnergyCost;
        avatar.ForceStraining(2f, true);
    }
    public void Apple() {
        energy += cheerEnergyCost;
        if (energy > totalEnergy) {
            totalEnergy = energy;
        }
        Co.Animate(0.5f, f => {
            avatar.SetTint(Color.green, (1 - f) / 2);
        }, Co.Ease.Linear).LateUpdate();
        avatar.Happy(0.5f);
    }
    public void Coffee() {
        rushTime += 4f;
        avatar.Happy(4f);
        caffeinated = true;
        Co.Wait(4f).Then(CoffeeCrash);
    }
    void CoffeeCrash() {
        caffeinated = false;
        if (state == State.Running) {
            rigidbody.velocity = Vector3.zero;
            ChangeState(State.Falling);
            fallTime = Random.Range(2f, 3f);
            avatar.Sleepy(1f);
        }
        if (state == State.Balancing) {
            if (currentTightrope.canFall) {
                ChangeState(State.Falling);
                fallTime = 1f;
            } else {
                crashing = true;
                float caffeineCrashDuration = Random.Range(2f, 3f);
                avatar.Sleepy(caffeineCrashDuration);
                Co.Wait(caffeineCrashDuration).Then(() => {
                    crashing = false;
                });
            }
        }
        if (state == State.Swimming || state == State.Flying) {
            crashing = true;
            float caffeineCrashDuration = Random.Range(2f, 3f);
            avatar.Sleepy(caffeineCrashDuration);
            Co.Wait(caffeineCrashDuration).Then(() => {
                crashing = false;
            });
        }
        if (state == State.Climbing) {
            crashing = true;
            float caffeineCrashDuration = Random.Range(2f, 3f);
            climbingBreakTimeLeft = caffeineCrashDuration;
            timeUntilClimbingBreak = -1f;
            avatar.Sleepy(caffeineCrashDuration);
            Co.Wait(caffeineCrashDuration).Then(() => {
                crashing = false;
            });
        }
    }

    internal bool crashing;

    public void GroundSlam() {
        ChangeState(State.GroundSlamming);
    }


    public void GroundSlamHit() {
        ResourcesCache.Instantiate("Smoke Particles Medium").transform.position = rigidbody.position;

        CameraShaker.RattleLarge();
        SFX.PlayClip(groundHit);
        foreach (RaceDuck currentDuck in Race.instance.npcDucks) {
            if (currentDuck.state == State.Running) {
                currentDuck.ChangeState(State.Falling);
                currentDuck.fallTime = Random.Range(4f, 5f);
            }
        }
    }
}
