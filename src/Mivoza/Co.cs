using System;
using System.Collections.Generic;
using UnityEngine;

namespace Mivoza
{
    /// <summary>
    /// Example usage: Co.Wait(1).Animate(0.5f, f => x = f.Lerp(a, b), Co.Ease.Out).Then(Done);
    ///
    /// Waiting and tweening without writing coroutines. Every starter returns a Routine, a chain of
    /// steps run one after another by the Co object: ordinary steps in its Update (in its LateUpdate
    /// once LateUpdate() is called on the chain), the Fixed ones in its FixedUpdate.
    /// </summary>
    public class Co : MonoBehaviour
    {
        public enum Ease
        {
            Linear,
            In,
            Out,
            InOut,
            InSoft,
            OutSoft,
            OutQuint,
            OutElastic,
            Squash,
            Hump,
            EaseIn,
            EaseOut
        }

        private static Co _instance;

        /// <summary>
        /// Created on first use and kept alive across scene loads, so a chain started just before a
        /// scene change still finishes.
        /// </summary>
        public static Co instance
        {
            get
            {
                if (!_instance)
                {
                    GameObject go = new GameObject("Co");
                    DontDestroyOnLoad(go);
                    _instance = go.AddComponent<Co>();
                }

                return _instance;
            }
        }

        private readonly List<Routine> routines = new List<Routine>();

        /// <summary>
        /// Calls action every frame for duration seconds with the eased progress, and last of all
        /// with the eased value at 1. Without an ease the progress is linear.
        /// </summary>
        public static Routine Animate(float duration, Action<float> action, Ease EaseType = Ease.Linear) => new Routine().Animate(duration, action, EaseType);

        public static Routine Animate(float duration, Action<float> action, AnimationCurve curve) => new Routine().Animate(duration, action, curve);

        public static Routine AnimateFixed(float duration, Action<float> action, Ease EaseType = Ease.Linear) => new Routine().AnimateFixed(duration, action, EaseType);

        public static Routine AnimateFixed(float duration, Action<float> action, AnimationCurve curve) => new Routine().AddAnimate(Routine.Phase.FixedUpdate, duration, action, curve.Evaluate);

        public static Routine Wait(float seconds) => new Routine().Wait(seconds);

        public static Routine WaitUntil(Func<bool> condition) => new Routine().WaitUntil(condition);

        public static Routine WaitOneFrame() => new Routine().WaitForFrames(1);

        public static Routine WaitForFrames(int frames) => new Routine().WaitForFrames(frames);

        public static Routine DoForDuration(float duration, Action action) => new Routine().DoForDuration(duration, action);

        public static Routine DoUntil(Func<bool> until, Action action) => new Routine().DoUntil(until, action);

        /// <summary>
        /// Calls action every frame while gameObject is active, until it is destroyed.
        /// </summary>
        public static Routine UpdateObject(GameObject gameObject, Action action) => new Routine().AddEveryStep(Routine.Phase.Update, gameObject, action);

        /// <summary>
        /// Calls action every physics step while gameObject is active, until it is destroyed.
        /// </summary>
        public static Routine FixedUpdateObject(GameObject gameObject, Action action) => new Routine().AddEveryStep(Routine.Phase.FixedUpdate, gameObject, action);

        public static float Lerp(float t, float a, float b) => Mathf.Lerp(a, b, t);
        public static Vector3 Lerp(float t, Vector3 a, Vector3 b) => Vector3.Lerp(a, b, t);
        public static float LerpUnclamped(float t, float a, float b) => Mathf.LerpUnclamped(a, b, t);
        public static float InverseLerp(float value, float a, float b) => Mathf.InverseLerp(a, b, value);
        public static float Clamp(float value, float min, float max) => Mathf.Clamp(value, min, max);
        public static float Max(float a, float b) => Mathf.Max(a, b);

        /// <summary>
        /// The ease as a curve over 0..1, sampled finely enough that Evaluate matches what Animate
        /// passes. A new curve each call, so callers may change its settings.
        /// </summary>
        public static AnimationCurve GetCurve(Ease ease)
        {
            const int segments = 32;
            const float h = 0.001f;
            Keyframe[] keys = new Keyframe[segments + 1];
            for (int i = 0; i <= segments; i++)
            {
                float t = (float)i / segments;
                float inTangent = i > 0 ? (Evaluate(ease, t) - Evaluate(ease, t - h)) / h : (Evaluate(ease, h) - Evaluate(ease, 0)) / h;
                float outTangent = i < segments ? (Evaluate(ease, t + h) - Evaluate(ease, t)) / h : inTangent;
                keys[i] = new Keyframe(t, Evaluate(ease, t), inTangent, outTangent);
            }

            return new AnimationCurve(keys);
        }

        /// <summary>
        /// Eased value of t in 0..1. Every ease starts at 0. Squash and Hump are bumps that peak at 1
        /// (Squash early, at 0.25; Hump at 0.5) and end back at 0; all the others end at exactly 1.
        /// </summary>
        private static float Evaluate(Ease ease, float t)
        {
            switch (ease)
            {
                case Ease.In:
                case Ease.EaseIn:
                    return t * t;
                case Ease.Out:
                case Ease.EaseOut:
                    return t * (2 - t);
                case Ease.InOut:
                    return t * t * (3 - 2 * t);
                case Ease.InSoft:
                    return 1 - Mathf.Cos(t * Mathf.PI / 2);
                case Ease.OutSoft:
                    return Mathf.Sin(t * Mathf.PI / 2);
                case Ease.OutQuint:
                    return 1 - Mathf.Pow(1 - t, 5);
                case Ease.OutElastic:
                    // Overshoots to about 1.37 early on, then settles in shrinking swings.
                    if (t <= 0) return 0;
                    if (t >= 1) return 1;
                    return Mathf.Pow(2, -10 * t) * Mathf.Sin((10 * t - 0.75f) * (2 * Mathf.PI / 3)) + 1;
                case Ease.Squash:
                    // Rises quickly to 1 at 0.25, then falls smoothly back to 0 at 1.
                    if (t < 0.25f)
                    {
                        float u = t / 0.25f;
                        return u + u * u - u * u * u;
                    }

                    float v = (t - 0.25f) / 0.75f;
                    return 1 - v * v * (3 - 2 * v);
                case Ease.Hump:
                    return 4 * t * (1 - t);
                default:
                    return t;
            }
        }

        private void Update() => Tick(Routine.Phase.Update);

        private void LateUpdate() => Tick(Routine.Phase.LateUpdate);

        private void FixedUpdate() => Tick(Routine.Phase.FixedUpdate);

        private void Tick(Routine.Phase phase)
        {
            // Runs a copy, because steps start new chains and stop others while the list is run.
            foreach (Routine routine in routines.ToArray())
            {
                routine.Tick(phase);
            }

            routines.RemoveAll(routine =>
            {
                if (routine.running) return false;
                routine.scheduled = false;
                return true;
            });
        }

        /// <summary>
        /// A chain of steps, taking its first step on the frame after the one it was started in. Each
        /// step starts when the one before it ends; a step that ends during a frame lets the next one
        /// start in that same frame. Stop ends the whole chain.
        /// </summary>
        public class Routine
        {
            internal enum Phase
            {
                Any,
                Update,
                LateUpdate,
                FixedUpdate
            }

            private class Step
            {
                public Phase phase;
                // Gets the time since its last call (on its first, since the step was reached) and answers whether it has ended.
                public Func<float, bool> tick;
                // Run every frame: an exception ends only that frame's call, not the chain.
                public bool everyFrame;
            }

            private readonly List<Step> steps = new List<Step>();
            private int current;
            private bool stopped;
            private readonly int startFrame = Time.frameCount;
            // The frame the current step was reached in, and whether it has been called yet.
            private int reachedFrame = Time.frameCount;
            private bool stepCalled;
            /// <summary>
            /// Set (or Unscaled()) to run the whole chain on unscaled time.
            /// </summary>
            public bool unscaled;
            private bool lateUpdate;
            internal bool scheduled;

            /// <summary>
            /// True until the last step has ended or the chain is stopped.
            /// </summary>
            public bool running => !stopped && current < steps.Count;

            public Routine Then(Action action) => Add(Phase.Any, _ =>
            {
                action();
                return true;
            });

            /// <summary>
            /// Carries on only if condition is true when this step is reached; otherwise the chain ends.
            /// </summary>
            public Routine If(Func<bool> condition) => Add(Phase.Any, _ =>
            {
                if (!condition()) Stop();
                return true;
            });

            public Routine Animate(float duration, Action<float> action, Ease EaseType = Ease.Linear) => AddAnimate(Phase.Update, duration, action, t => Evaluate(EaseType, t));

            public Routine Animate(float duration, Action<float> action, AnimationCurve curve) => AddAnimate(Phase.Update, duration, action, curve.Evaluate);

            public Routine AnimateFixed(float duration, Action<float> action, Ease EaseType = Ease.Linear) => AddAnimate(Phase.FixedUpdate, duration, action, t => Evaluate(EaseType, t));

            public Routine Wait(float seconds)
            {
                float elapsed = 0;
                return Add(Phase.Update, deltaTime => (elapsed += deltaTime) >= seconds);
            }

            public Routine WaitUntil(Func<bool> condition) => Add(Phase.Update, _ => condition());

            public Routine WaitUntilFixed(Func<bool> condition) => Add(Phase.FixedUpdate, _ => condition());

            public Routine WaitForFrames(int frames)
            {
                return Add(Phase.Update, _ => Time.frameCount - reachedFrame >= frames);
            }

            /// <summary>
            /// Calls action every frame until duration seconds have passed.
            /// </summary>
            public Routine DoForDuration(float duration, Action action)
            {
                float elapsed = 0;
                return Add(Phase.Update, deltaTime =>
                {
                    elapsed += deltaTime;
                    if (elapsed >= duration) return true;
                    action();
                    return false;
                }, true);
            }

            /// <summary>
            /// Calls action every frame until until() is true; until is asked first each frame.
            /// </summary>
            public Routine DoUntil(Func<bool> until, Action action) => Add(Phase.Update, _ =>
            {
                if (until()) return true;
                action();
                return false;
            }, true);

            /// <summary>
            /// The whole chain, before and after this call, runs on unscaled time.
            /// </summary>
            public Routine Unscaled()
            {
                unscaled = true;
                return this;
            }

            /// <summary>
            /// The chain's ordinary steps run after every Update of the frame instead of among them.
            /// </summary>
            public Routine LateUpdate()
            {
                lateUpdate = true;
                return this;
            }

            public void Stop()
            {
                stopped = true;
            }

            internal Routine AddAnimate(Phase phase, float duration, Action<float> action, Func<float, float> ease)
            {
                float elapsed = 0;
                return Add(phase, deltaTime =>
                {
                    elapsed += deltaTime;
                    if (elapsed >= duration)
                    {
                        action(ease(1));
                        return true;
                    }

                    action(ease(elapsed / duration));
                    return false;
                });
            }

            internal Routine AddEveryStep(Phase phase, GameObject gameObject, Action action) => Add(phase, _ =>
            {
                if (!gameObject) return true;
                if (gameObject.activeInHierarchy) action();
                return false;
            }, true);

            private Routine Add(Phase phase, Func<float, bool> tick, bool everyFrame = false)
            {
                steps.Add(new Step { phase = phase, tick = tick, everyFrame = everyFrame });
                if (!stopped && !scheduled)
                {
                    scheduled = true;
                    instance.routines.Add(this);
                }

                return this;
            }

            internal void Tick(Phase phase)
            {
                if (Time.frameCount == startFrame) return;
                while (running)
                {
                    Step step = steps[current];
                    Phase stepPhase = step.phase == Phase.Update && lateUpdate ? Phase.LateUpdate : step.phase;
                    if (stepPhase != Phase.Any && stepPhase != phase) return;

                    float deltaTime = !stepCalled && reachedFrame == Time.frameCount ? 0 : stepPhase == Phase.FixedUpdate ? Time.fixedDeltaTime : unscaled ? Time.unscaledDeltaTime : Time.deltaTime;
                    stepCalled = true;
                    bool ended;
                    try
                    {
                        ended = step.tick(deltaTime);
                    }
                    catch (Exception exception)
                    {
                        // As with a coroutine, an exception in a one-off step ends only its own chain; a
                        // step run every frame runs again next frame, as an Update would.
                        Debug.LogError(exception.ToString());
                        if (!step.everyFrame) Stop();
                        return;
                    }

                    if (!ended) return;
                    current++;
                    reachedFrame = Time.frameCount;
                    stepCalled = false;
                }
            }
        }
    }

    public static class CoExtensions
    {
        public static AnimationCurve GetCurve(this Co.Ease ease) => Co.GetCurve(ease);

        // Some callers start a chain from the Routine type itself (Routine.Wait(3.2f)). A class cannot
        // declare a static and an instance Wait(float) side by side, so these starters are static
        // extension members of Routine.
        extension(Co.Routine)
        {
            public static Co.Routine Wait(float seconds) => Co.Wait(seconds);

            public static Co.Routine WaitUntil(Func<bool> condition) => Co.WaitUntil(condition);

            public static Co.Routine WaitOneFrame() => Co.WaitOneFrame();

            public static Co.Routine Animate(float duration, Action<float> action, Co.Ease EaseType = Co.Ease.Linear) => Co.Animate(duration, action, EaseType);
        }
    }
}
