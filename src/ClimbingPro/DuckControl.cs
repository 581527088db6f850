/*
 * Moves the player duck up and across a climbing wall and handles its deaths, side swaps and tile
 * flips. Each frame it reads the main input axis, sets the rigidbody's velocity from that input
 * scaled by the training difficulty, and smooths the avatar toward the body plus a depth offset.
 * That offset depends on backSide, which marks whether the duck is on the front or back of the
 * wall. Jumping near a flip tile or pushing outward into an Attach trigger swaps the side, and
 * each swap changes backSide, direction and the offset together. Trigger handlers registered in
 * Start kill the duck on obstacles only when the duck is on the same side as the obstacle, and
 * Dead ends the run once.
 */
using System;
using System.Linq;
using JetBrains.Annotations;
using Lofelt.NiceVibrations;
using UnityEngine;
using Mivoza;
using static Mivoza.CameraShaker;
using Random = System.Random;

namespace ClimbingPro
{
    public class DuckControl : MonoBehaviour
    {
        /// <summary>
        /// The physics body that input moves; the avatar only follows it visually.
        /// </summary>
        public Rigidbody rigidbody;
        public Avatar avatar;
        public float minClimbSpeed;
        public float maxClimbSpeed;
        Vector3 avatarSmooth;
        Vector3 cameraSmooth;
        Vector3 directionVector;
        /// <summary>
        /// Smoothing time for the avatar's SmoothDamp; a tile flip briefly eases it from .15 back
        /// to .05.
        /// </summary>
        float smoothDampSpeed = .05f;
        Vector3 cameraOffset;
        /// <summary>
        /// X of the body at Start, used as the wall's centre line for the attach-side test and for
        /// focusPosition.
        /// </summary>
        float startX;
        public bool dead;
        public Transform focusObject;
        bool backSide;
        /// <summary>
        /// Seconds since the last attach swap, paused while immortal; another swap needs more than
        /// .4.
        /// </summary>
        float swapTimer;
        bool immortal;
        public DuckAnimation.Direction direction;
        public Transform originalParent;
        /// <summary>
        /// Z offset of the avatar from the body: .4 on the back side, -.2 on the front.
        /// </summary>
        float avatarOffset = 0;
        public AnimationCurve grateAvatarLocationFlip;
        public ParticleSystem bonkParticles;
        ClimbingProTraining climbingProTraining;

        public static DuckControl instance;

        Vector3 avatarTargetPosition => rigidbody.position + Vector3.forward * avatarOffset;

        /// <summary>
        /// Halfway between the focus object and the same point moved to startX, so only x is pulled
        /// in: focus x 2 with startX 0 gives x 1.
        /// </summary>
        public Vector3 focusPosition => GetMidpoint(CollisionHelper.WithX(focusObject.position,startX),focusObject.position);
        public float movementSpeed => climbingProTraining.difficulty.Lerp(minClimbSpeed, maxClimbSpeed);

        /// <summary>
        /// Set in Awake so other scripts can reach it in their Start.
        /// </summary>
        private void Awake()
        {
            instance = this;
        }

        void Start()
        {

            climbingProTraining = TrainingGame.GetInstance<ClimbingProTraining>();


            startX = rigidbody.position.x;
            // Hands the rigidbody the handlers, so that its trigger enter and stay events call
            // TriggerEnter and OnTriggerStay.
            rigidbody.OnTriggerEnter(TriggerEnter);
            rigidbody.OnTriggerStay(OnTriggerStay);

            // Kept so FixedUpdate can undo the parenting to a floor that OnTriggerStay sets.
            originalParent = transform.parent;

            avatarOffset = backSide ? .4f : -.2f;

        }

        void Update()
        {

            // Runs before the dead check so the avatar still trails the body while it falls after
            // Dead.
            avatar.transform.position = Vector3.SmoothDamp(avatar.transform.position, avatarTargetPosition ,ref avatarSmooth, smoothDampSpeed);

            if(dead)
            {
                avatar.duckAnimation.speed = 0;
                return;
            }

            var v = GameInputManager.GetNormalizedAxisMain();

            directionVector = new Vector3(v.x, v.y,0);

            // Z is zero, so the body moves only in the wall plane; the velocity is overwritten
            // every frame while the duck is alive.
            rigidbody.velocity = directionVector * movementSpeed ;

            if (v.magnitude > .01f)
            {
                avatar.duckAnimation.speed = 1.9f;
            }
            else
            {
                avatar.duckAnimation.speed = 0;
            }


            avatar.duckAnimation.Climb(direction);



            // Full vertical input moves the focus 4 units per second, e.g. 2 units in half a
            // second, before the local y clamp to between -3.1 and .06.
            focusObject.localPosition += Vector3.up * (v.y * Time.deltaTime * 4);

            focusObject.localPosition = CollisionHelper.WithY(focusObject.localPosition, focusObject.localPosition.y.Clamp(-3.1f,.06f));

            if (!immortal)
            {
                swapTimer += Time.deltaTime;
            }


            var closestObstacle = ClosestObstacle();

            HandleTileFlip(closestObstacle);
        }

        void HandleTileFlip(ObstacleSpawner.Obstacle closestObstacle)
        {
            // A flip needs Jump pressed this frame, the nearest obstacle to be a flip tile and the
            // body within 1 unit of the point 1.25 above that tile.
            if (!GameInputManager.GetKeyDown(GameInputManager.Control.Jump))
            {
                return;
            }

            if (closestObstacle.tileType != ObstacleSpawner.TileType.TileFlip) return;

            // Z is zeroed on both points so only distance across the wall face counts.
            if (Vector3.Distance(CollisionHelper.WithZ(closestObstacle.gameObject.transform.position + new Vector3(0, 1.25f, 0), 0), CollisionHelper.WithZ(rigidbody.position, 0)) > 1)
            {
                return;
            }

            var duration = .35f;

            var tile = closestObstacle.gameObject.GetComponent<TileFlip>();

            // The flag is true when the duck is right of the tile on the back side or left of it
            // on the front; if FlipTile returns false, nothing else changes.
            if (!tile.FlipTile(duration, (rigidbody.position.x > tile.tile.transform.position.x && backSide) || (rigidbody.position.x < tile.tile.transform.position.x &&
                 !backSide)))
            {
                return;
            }

            var originalPosition = backSide ? .4f : -.2f;
            var newPosition = backSide ? -.2f : .4f;

            // Starting on the front, the offset's lerp runs from -.2 toward .8, shaped by
            // grateAvatarLocationFlip.
            Co.Animate(duration,(f) =>
            {
                avatarOffset = f.Lerp(originalPosition, newPosition * 2);
            },grateAvatarLocationFlip);

            // The side and climb direction switch at the halfway point of the flip.
            Co.Wait(duration/2f).Then(() =>
            {
                backSide = !backSide;
                direction = backSide ? DuckAnimation.Direction.upBack : DuckAnimation.Direction.upFront;
            });

            // The body's position is stored in the tile's local space and mapped back each step,
            // so the body's x follows the tile as it turns.
            var localMarker = tile.tile.gameObject.transform.InverseTransformPoint(rigidbody.position);

            Co.Animate(duration,(f) =>
            {
                rigidbody.transform.position = CollisionHelper.WithX(rigidbody.transform.position, tile.tile.gameObject.transform.TransformPoint(localMarker).x);
                smoothDampSpeed = f.Lerp(.15f, .05f);
            },Co.Ease.Linear);

        }

        /// <summary>
        /// Sorts the spawned obstacles by distance to a point 1.25 above each one. Without skipData
        /// it returns the nearest, or null if there are none; with skipData it returns the nearest
        /// whose type EnumMatches does not match, or null.
        /// </summary>
        ObstacleSpawner.Obstacle ClosestObstacle( ObstacleSpawner.Obstacle startTile = null,[CanBeNull] ObstacleSpawner.ExtraTileData[] skipData = null)
        {
            var obstacles = ObstacleSpawner.instance.spawnedObstacles.OrderBy(obstacle => Vector3.Distance(rigidbody.position, obstacle.gameObject.transform.position + Vector3.up * 1.25f)).ToList();

            if (skipData == null)
            {
                return obstacles.FirstOrDefault();
            }

            foreach (var obstacle in obstacles)
            {
               if(!ObstacleSpawner.EnumMatches(obstacle.tileType, skipData, out var data))
               {
                    return obstacle;
               }
            }

            return null;

        }

        void TriggerEnter(Collider collider)
        {
            if(immortal)
            {
                return;
            }
            // Enemy3 kills whatever the side; if the Obstacle path then calls Dead as well, the
            // dead guard stops it there.
            if (collider.gameObject.CompareTag("Enemy3"))
            {
                Dead();
            }


            if (!collider.gameObject.CompareTag("Obstacle"))
            {
                return;
            }

            // Ammo and spiders on the other side of the wall pass by without harm.
            if(collider.gameObject.TryGetComponent<Ammo>(out var ammo) && ammo.backSide != backSide)
            {
                return;
            }

            if (collider.gameObject.TryGetComponent<Spider>(out var spider) && spider.behind != backSide)
            {
                return;
            }
            collider.GetComponent<Ammo>()?.Hit();
            Dead();

        }

        /// <summary>
        /// Undoes the floor parenting each physics step; OnTriggerStay sets it again while the
        /// floor is still touched, so the duck rides a floor only while in contact with it.
        /// </summary>
        void FixedUpdate()
        {
            transform.parent = originalParent;
        }

        void OnTriggerStay(Collider collider)
        {
            if(immortal)
            {
                return;
            }

            if(collider.gameObject.CompareTag("Floor"))
            {
                transform.parent = collider.transform;
            }

            // Runs before the Obstacle tag filter because an Attach collider is not tagged
            // Obstacle and would be filtered out.
            HandleAttach(collider);
            if (!collider.gameObject.CompareTag("Obstacle"))
            {
                return;
            }

            HandleSpider(collider);



        }

        /// <summary>
        /// A spider can be killed only when it is on the other side of the wall from the duck, on a
        /// Jump press, and at game level 3 or above.
        /// </summary>
        void HandleSpider(Collider collider)
        {
            if (collider.gameObject.TryGetComponent<Spider>(out var spider))
            {
                if (spider.behind == backSide)
                {
                    return;
                }
            }
            else return;


            if (GameInputManager.GetKeyDown(GameInputManager.Control.Jump) && TrainingGame.GetInstance<ClimbingProTraining>().gameLevel >= 3)
            {
                spider.Kill();
            }
        }


        void HandleAttach(Collider collider)
        {
            if (!collider.gameObject.CompareTag("Attach"))
            {
                return;
            }

            // Rules out a second swap within .4 seconds of the last one.
            if (!(swapTimer > .4f))
            {
                return;
            }

            // The push must point away from the centre: right of startX it needs x input of at
            // least .6, otherwise at most -.6.
            if (rigidbody.transform.position.x > startX)
            {
                if (directionVector.x < .6f)
                {
                    return;
                }
            }
            else
            {
                if (directionVector.x > -.6f)
                {
                    return;
                }
            }


            Debug.Log("SWAP");
            swapTimer = 0;
            // Triggers are ignored and physics is held off while the body is moved by hand.
            immortal = true;
            rigidbody.isKinematic = true;

            var originalPosition = rigidbody.transform.position.x;
            // The body moves .75 outward in .1 seconds, switches side, then comes back in another
            // .1 seconds.
            float newPosition = originalPosition + (rigidbody.transform.position.x > startX ? .75f : -.75f);
            Co.AnimateFixed(.1f, (f => rigidbody.transform.position = CollisionHelper.WithX(rigidbody.transform.position, f.Lerp(originalPosition,newPosition))),Co.Ease.Linear).Then(() =>
            {
                backSide = !backSide;
                direction = backSide ? DuckAnimation.Direction.upBack : DuckAnimation.Direction.upFront;
                avatarOffset= backSide ? .4f : -.2f;
            }).AnimateFixed(.1f, (f => rigidbody.transform.position = CollisionHelper.WithX(rigidbody.transform.position, f.Lerp(newPosition, originalPosition))),Co.Ease.Linear).Then(() =>
            {
                // Triggers and physics resume only after the return move has ended.
                immortal = false;
                rigidbody.isKinematic = false;
            });

        }

        public static Vector3 GetMidpoint(Vector3 a, Vector3 b)
        {
            float midpointX = (a.x + b.x) / 2;
            float midpointY = (a.y + b.y) / 2;
            float midpointZ = (a.z + b.z) / 2;
            return new Vector3(midpointX, midpointY, midpointZ);
        }

        public void Dead()
        {
            // Stops repeated triggers from playing the effects or ending the game a second time.
            if(dead)
            {
                return;
            }
            dead = true;
            bonkParticles.Play();
            RattleSmall();

            RumbleManager.Regular();
            // Update returns early once dead, so this downward velocity is not overwritten by
            // input.
            rigidbody.velocity = new Vector3(0,-12.5f,0);
            TrainingGame.GetInstance<ClimbingProTraining>().AddXp(0,rigidbody.position,true,1,.5f);
            TrainingGame.GetInstance<ClimbingProTraining>().GameOver(.5f);
        }
    }
}
