using System;
using UnityEngine;

namespace Mivoza
{
    /// <summary>
    /// One transition's look, loaded from Resources/TransitionSettings: the texture the cover
    /// shader wipes with, and the cover (animationIn) and reveal (animationOut) animations.
    /// </summary>
    public class TransitionSettings : ScriptableObject
    {
        [Serializable]
        public class AnimationSettings
        {
            public Vector2 offset;
            public Vector2 scale = Vector2.one;
            public float duration = 0.5f;
            public AnimationCurve curve = Co.GetCurve(Co.Ease.Linear);
            public float startValue;
            public float endValue;
            public float startBlur;
            public float endBlur;
        }

        public Transition.Type type;
        public Texture texture;
        public AnimationSettings animationIn = new AnimationSettings();
        public AnimationSettings animationOut = new AnimationSettings();
    }
}
