/*
 * Holds a race scene's inspector data: intro flag, main curve, named race settings, fog values and
 * colour grading swatch.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class RaceSettings : MonoBehaviour
{
    [Serializable]
    public class Settings
    {
        public string raceName;
        public Duck.Skill[] skillsInvolved;
        /// <summary>
        /// Inspector sliders keep both lines within 0..1; the finish line defaults to 1.
        /// </summary>
        [Range(0, 1)] public float startLine;
        [Range(0, 1)] public float finishLine = 1;
    }

    public bool introRace;
    public Curve mainRaceCurve;
    public List<Settings> raceSettings = new List<Settings>();

    [Header("Fog")]
    public bool useFog;
    public float fogStart;
    public float fogEnd;
    public Color fogColour;

    public SwatchName colourGradingSwatch;
}
