/*
 * Shakes the camera by offsetting its position and rotation with Perlin noise for a short time.
 * Shake records the camera's current local position, its euler angles and a random seed, then
 * returns a CameraShake settings object right away. The animation starts only after one frame, so
 * setters chained onto the returned object in the same frame are in place before duration is read.
 * On every animated frame the settings are read again, and the offsets are added to the recorded
 * start pose, scaled by a Squash curve. The presets call Shake and then overwrite all settings.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Mivoza
{
    public static class CameraShaker
    {
        public static CameraShake Shake()
        {
            // The pose is captured now, before the wait frame, and offsets are always added to it
            // rather than to the camera's pose in that frame.
            Vector3 startPosition = CameraFinder.localPosition;
            Vector3 startEulerAngles = CameraFinder.eulerAngles;
            // Each shake gets its own seed, and the multiples 2 to 6 below give each axis a
            // different row of the noise field.
            float seed = Random.value * 999;

            CameraShake cameraShake = new();

            // Waiting a frame lets calls such as SetDuration, made on the returned object, take
            // effect before Co.Animate receives the duration.
            Co.WaitOneFrame().Then(() =>
            {
                Co.Animate(cameraShake.duration, f =>
                {
                    // Each step of 1 in f moves the noise input by frequency × duration, e.g. 20 ×
                    // 0.25 = 5, so a longer shake passes through more noise.
                    float animatedFrequency = cameraShake.frequency * cameraShake.duration;

                    // Noise is mapped between -power and power; negating f for Y and swapping the
                    // arguments for Z send each axis along a different path.
                    float offsetX = Mathf.PerlinNoise(f * animatedFrequency, seed).Lerp(-cameraShake.power, cameraShake.power);
                    float offsetY = Mathf.PerlinNoise(-f * animatedFrequency, seed * 2).Lerp(-cameraShake.power, cameraShake.power);
                    float offsetZ = Mathf.PerlinNoise(seed * 3, f * animatedFrequency).Lerp(-cameraShake.power, cameraShake.power);
                    // In 2D mode the depth offset is dropped, so the camera keeps its distance
                    // from the scene.
                    if (cameraShake.twoDimensional)
                    {
                        offsetZ = 0;
                    }

                    // With allowCameraMovement set, the position is written back unchanged, so
                    // movement made by other code is not overwritten by the start pose.
                    CameraFinder.localPosition =
                        cameraShake.allowCameraMovement
                            ? CameraFinder.localPosition
                            : startPosition + new Vector3(offsetX, offsetY, offsetZ) * Co.GetCurve(Co.Ease.Squash).Evaluate(f);

                    // A rotationPower of 0 skips rotation entirely, as in the Rattle presets.
                    if (cameraShake.rotationPower > 0)
                    {
                        float animatedRotationFrequency = cameraShake.rotationFrequency * cameraShake.duration;

                        float rotationOffsetX = Mathf.PerlinNoise(f * animatedRotationFrequency, seed * 4).Lerp(-cameraShake.rotationPower, cameraShake.rotationPower);
                        float rotationOffsetY = Mathf.PerlinNoise(-f * animatedRotationFrequency, seed * 5).Lerp(-cameraShake.rotationPower, cameraShake.rotationPower);
                        float rotationOffsetZ = Mathf.PerlinNoise(seed * 6, f * animatedRotationFrequency).Lerp(-cameraShake.rotationPower, cameraShake.rotationPower);
                        // In 2D mode only roll around Z is kept, so the view does not tilt out of
                        // the plane.
                        if (cameraShake.twoDimensional)
                        {
                            rotationOffsetX = 0;
                            rotationOffsetY = 0;
                        }

                        CameraFinder.eulerAngles =
                            cameraShake.allowCameraMovement
                                ? CameraFinder.eulerAngles
                                : startEulerAngles + new Vector3(rotationOffsetX, rotationOffsetY, rotationOffsetZ) * Co.GetCurve(Co.Ease.Squash).Evaluate(f);
                    }
                }, Co.Ease.Linear).Unscaled().LateUpdate();
            });

            return cameraShake;
        }

        /// <summary>
        /// Arguments follow SetSettings' order: movement allowed, duration, frequency, power,
        /// rotation power, rotation frequency, 2D.
        /// </summary>
        public static CameraShake ShakeSmall()
        {
            return Shake().SetSettings(false, 0.2f, 20, 0.5f, 1, 13, false);
        }

        public static CameraShake ShakeLarge()
        {
            return Shake().SetSettings(false, 0.5f, 20, 1.5f, 5, 13, false);
        }

        /// <summary>
        /// The Daze presets set power to 0, so they only rotate the camera.
        /// </summary>
        public static CameraShake Daze()
        {
            return Shake().SetSettings(false, 0.5f, 20, 0, 5, 30, false);
        }

        public static CameraShake DazeSmall()
        {
            return Shake().SetSettings(false, 0.5f, 20, 0, 3, 30, false);
        }

        public static CameraShake DazeLarge()
        {
            return Shake().SetSettings(false, 1f, 20, 0, 10, 20, false);
        }

        /// <summary>
        /// The Rattle presets set rotationPower to 0, so they only move the camera.
        /// </summary>
        public static CameraShake Rattle()
        {
            return Shake().SetSettings(false, 0.2f, 30, 0.5f, 0, 13, false);
        }

        public static CameraShake RattleSmall()
        {
            return Shake().SetSettings(false, 0.2f, 30, 0.25f, 0, 13, false);
        }

        public static CameraShake RattleLarge()
        {
            return Shake().SetSettings(false, 0.4f, 30, 1f, 0, 13, false);
        }

        /// <summary>
        /// Settings are read by the running animation on every frame, so changing frequency or
        /// power later still affects a shake already running.
        /// </summary>
        public class CameraShake
        {
            internal bool allowCameraMovement = false;

            internal float duration = 0.25f;
            internal float frequency = 20;
            internal bool twoDimensional = false;
            internal float power = 1;
            internal float rotationPower = 5;
            internal float rotationFrequency = 13;

            /// <summary>
            /// Every field is overwritten, including those left at their defaults, so this resets
            /// any setters called earlier.
            /// </summary>
            public CameraShake SetSettings(bool allowCameraMovement = false, float duration = 0.25f, float frequency = 20, float power = 1, float rotationPower = 5, float rotationFrequency = 13, bool twoDimensional = false)
            {
                this.allowCameraMovement = allowCameraMovement;
                this.duration = duration;
                this.frequency = frequency;
                this.power = power;
                this.rotationPower = rotationPower;
                this.rotationFrequency = rotationFrequency;
                this.twoDimensional = twoDimensional;
                
                return this;
            }
            
            public CameraShake SetAllowCameraMovement(bool allowCameraMovement)
            {
                this.allowCameraMovement = allowCameraMovement;

                return this;
            }

            public CameraShake Set2D(bool twoDimensional)
            {
                this.twoDimensional = twoDimensional;

                return this;
            }

            public CameraShake SetDuration(float duration)
            {
                this.duration = duration;

                return this;
            }

            public CameraShake SetFrequency(float frequency)
            {
                this.frequency = frequency;

                return this;
            }

            public CameraShake SetPower(float power)
            {
                this.power = power;

                return this;
            }

            public CameraShake SetRotationPower(float rotationPower)
            {
                this.rotationPower = rotationPower;

                return this;
            }

            public CameraShake SetRotationFrequency(float rotationFrequency)
            {
                this.rotationFrequency = rotationFrequency;

                return this;
            }
        }
    }
}
