/*
 * Asset describing one race: its id, track, prizes and enemies. Each enemy builds a Duck on
 * demand, with either hand-set stats or stats generated around an average level, seeded from a
 * hash of the enemy's name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrizeRevealScene;
using UnityEngine;
using UnityEngine.Serialization;
using Mivoza;

[CreateAssetMenu]
public class RaceConfig : ScriptableObject
{
    public int raceId;
    public string trackName = "SpringMeadowsRaceA";
    public List<PrizeRevealManager.Prize> prizes;
    [Space(10)] public bool overworldNPCIsFirstEnemy;
    
    [Space(10)]
    public List<Enemy> enemies;

    /// <summary>
    /// Builds new Duck objects on every access, so each call returns a fresh list.
    /// </summary>
    public List<Duck> enemyDucks => enemies.Select(e => e.duck).ToList();

    string GetEnemyLabel()
    {
        return overworldNPCIsFirstEnemy ? "Other Enemies" : "Enemies";
    }

    [Serializable]
    public class Enemy
    {
        public string name;
        [Space]
        public Duck.Appearance appearance;
        [Space]
        public bool customStats;
        public Duck.Stats stats;
        public int averageLevel;
        [Tooltip("The max amount of levels off the average")]
        public int maxOffset = 5;

        /// <summary>
        /// The seed is a rolling hash that multiplies by 31 and adds each character, so a given
        /// name always yields the same seed; an empty name gives 0.
        /// </summary>
        public Duck duck => new Duck
        {
            appearance = appearance,
            stats = customStats ? stats : Duck.Stats.RandomStats(averageLevel, maxOffset, name.Aggregate(0, (hash, c) => hash * 31 + c)),
            name = name
        };
    }
}
