/*
 * Screen-shape helpers for Unity layouts. They read Screen.width and Screen.height, or the safe
 * area, and do one of three things: classify orientation, match the ratio to common devices, or
 * blend a value between two reference ratios. Aspect is width divided by height, so portrait
 * values are below 1.
 */
using System;
using UnityEngine;

namespace Mivoza
{
    public class Aspect
    {
        /// <summary>
        /// A square screen is neither portrait nor landscape, because both checks compare strictly.
        /// </summary>
        public static bool isPortrait => Screen.width < Screen.height;
        public static bool isLandscape => Screen.width > Screen.height;
        [Obsolete] public static bool is43Portrait => IsCloseToValue(3 / 4f);
        /// <summary>
        /// A ratio check passes when width/height is within 0.01 of the target, so 1920x1080
        /// (1.7778) matches is16Landscape.
        /// </summary>
        public static bool is43Landscape => IsCloseToValue(4 / 3f);
        public static bool is16Portrait => IsCloseToValue(9 / 16f);
        public static bool is16Landscape => IsCloseToValue(16 / 9f);
        public static bool is19Portrait => IsCloseToValue(6 / 13f);
        public static bool is19Landscape => IsCloseToValue(13 / 6f);

        //Use one of these 2 to determine if a design work on tall mobile phones or tablets

        //This represents the majority of phones - tall narrow ones and will fix design to that but will also work on other devices still
        public static bool isPhonePortrait => aspect < 0.581f;

        /// <summary>
        /// Covers aspects from 0.581 up to just below 0.760. A 3:4 screen (0.75) counts here, while
        /// 9:16 (0.5625) falls to isPhonePortrait instead.
        /// </summary>
        public static bool isTabletPortrait => aspect < 0.760f && isPhonePortrait == false;

        public static float aspect => ((float)Screen.width / Screen.height);
        public static float safeAspect => Screen.safeArea.width / Screen.safeArea.height;

        /// <summary>
        /// Mathf.InverseLerp gives t = 0 at 9:16 (0.5625) and t = 1 at 6:13 (about 0.4615). It
        /// clamps, so a 3:4 screen gets valueAt916 and anything taller than 6:13 gets valueAt9195.
        /// A screen at about 0.512 gets roughly the midpoint. With safeArea set, the safe-area
        /// rectangle's ratio is used instead.
        /// </summary>
        public static float LerpPortraitPhone(float valueAt916, float valueAt9195, bool safeArea = false)
        {
            return Mathf.InverseLerp(9f / 16, 6f / 13, safeArea ? safeAspect : aspect).Lerp(valueAt916, valueAt9195);
        }

        public static Vector3 LerpPortraitPhone(Vector3 valueAt916, Vector3 valueAt9195, bool safeArea = false)
        {
            return Mathf.InverseLerp(9f / 16, 6f / 13, safeArea ? safeAspect : aspect).Lerp(valueAt916, valueAt9195);
        }

        /// <summary>
        /// Same scheme, with t = 0 at 3:4 (0.75) and t = 1 at 9:16.
        /// </summary>
        public static float LerpPortraitTablet(float valueAt34, float valueAt916, bool safeArea = false)
        {
            return Mathf.InverseLerp(3f / 4, 9f / 16, safeArea ? safeAspect : aspect).Lerp(valueAt34, valueAt916);
        }

        public static Vector3 LerpPortraitTablet(Vector3 valueAt34, Vector3 valueAt916, bool safeArea = false)
        {
            return Mathf.InverseLerp(3f / 4, 9f / 16, safeArea ? safeAspect : aspect).Lerp(valueAt34, valueAt916);
        }

        /// <summary>
        /// Landscape form, with t = 0 at 4:3 (1.333) and t = 1 at 16:9 (1.778).
        /// </summary>
        public static float LerpLandscapeTablet(float valueAt43, float valueAt169, bool safeArea = false)
        {
            return Mathf.InverseLerp(4f / 3, 16f / 9, safeArea ? safeAspect : aspect).Lerp(valueAt43, valueAt169);
        }

        static bool IsCloseToValue(float aspectValue)
        {
            return (((float)Screen.width / Screen.height)).IsBetween(aspectValue - 0.01f, aspectValue + 0.01f);
        }
    }
}
