/*
 * Models a duck as a serializable record: its appearance, seven skill stats, four need attributes,
 * a short memory of thoughts, friendship progress with other ducks and a home area. Stat keeps raw
 * XP and derives the level from a quadratic curve, and Stats groups seven Stat objects in Skill
 * order so any skill can be looked up by its enum value. Mood, affinity, equipment bonuses and
 * friendship are worked out from those parts. Random ducks draw names, looks and stats from random
 * sources and take ids from a static counter. Friendship and school checks read the shared
 * SaveData.profile.
 */
using System.Collections.Generic;
using System.Linq;
using Duck_Systems;
using System;
using UI.Notifications;
using UnityEngine;
using UnityEngine.Serialization;
using Random = UnityEngine.Random;
using Mivoza;

[System.Serializable]
public class Duck
{
    /// <summary>
    /// The numeric values matter: Stats.GetStat indexes allStats by (int)skill, so that array must
    /// list the stats in this exact order.
    /// </summary>
    public enum Skill { Running = 0, Swimming = 1, Flying = 2, Climbing = 3, Jumping = 4, Balancing = 5, Energy = 6 }

    /// <summary>
    /// Area race ids of the named rival ducks of Spring Meadows, as SaveData.HasDefeatedDuck takes them.
    /// </summary>
    public static class Id
    {
        public const int Flink = 0, Spranvic = 1;
    }
    
    [System.Serializable]
    public class Thoughts
    {
        /// <summary>
        /// Oldest thought sits at index 0; AddThought keeps at most ten entries.
        /// </summary>
        public List<Thought> thoughts = new List<Thought>();

        /// <summary>
        /// When the list already holds ten, the oldest entry is dropped before the duplicate check
        /// runs. A repeated thought can therefore shrink a full list to nine. Duplicates are judged
        /// by GetText, so a custom thought whose text matches a stock message counts as the same
        /// thought.
        /// </summary>
        public void AddThought(Thought thought)
        {
            if (thoughts.Count >= 10)
            {
                thoughts.RemoveAt(0);
            }

            if (thoughts.Count == 0)
            {
                thoughts.Add(thought);
                return;
            }

            if (thoughts.All(x => x.GetText() != thought.GetText()))
            {
                thoughts.Add(thought);
            }

        }
    }

    [System.Serializable]
    public class Thought
    {
        public float time;
        public TalkativeAIDuck.ThoughtType type;
        public bool customThought;
        public string customText;

        public string GetText()
        {
            // A custom thought ignores type completely and shows only customText.
            if (customThought)
            {
                return customText;
            }

            switch (type)
            {
                case TalkativeAIDuck.ThoughtType.Amazed:
                    return "Wow, that was soo cool!";
                case TalkativeAIDuck.ThoughtType.Angry:
                    return "Grrr the world is against me";
                case TalkativeAIDuck.ThoughtType.Bad:
                    return "That was really bad";
                case TalkativeAIDuck.ThoughtType.Confused:
                    return "Ummm... what was I doing again??";
                case TalkativeAIDuck.ThoughtType.Cross:
                    return "I've been told I'm not allowed";
                case TalkativeAIDuck.ThoughtType.Delicious:
                    return "Oh yum!! I ate something delicious";
                case TalkativeAIDuck.ThoughtType.Distress:
                    return "ahhhhhhhh, how do I get out of here";
                case TalkativeAIDuck.ThoughtType.Farming:
                    return "Time to get my hands dirty and grow some crops";
                case TalkativeAIDuck.ThoughtType.Chopping:
                    return "Time to chop some trees down";
                case TalkativeAIDuck.ThoughtType.Good:
                    return "I feel good right now";
                case TalkativeAIDuck.ThoughtType.Greet:
                    return "Nothing can bring me down, I feel great";
                case TalkativeAIDuck.ThoughtType.Heartbroken:
                    return "I thought we were friends...";
                case TalkativeAIDuck.ThoughtType.Inaccessible:
                    return "Something keeps stopping me from going somewhere";
                case TalkativeAIDuck.ThoughtType.Joy:
                    return "Yayy I'm so happy";
                case TalkativeAIDuck.ThoughtType.Mining:
                    return "Where did I leave my pickaxe it's time to get rich";
                case TalkativeAIDuck.ThoughtType.Music:
                    return "I could listen to that all day";
                case TalkativeAIDuck.ThoughtType.SevereNeglect:
                    return "I thought we would get taken care of here ...";
                case TalkativeAIDuck.ThoughtType.Strong:
                    return "I feel like I could carry a mountain";
                case TalkativeAIDuck.ThoughtType.Tick:
                    return "Gold star for me";
                case TalkativeAIDuck.ThoughtType.Toilet:
                    return "I hope I find a toilet soon";
                case TalkativeAIDuck.ThoughtType.Trapped:
                    return "Good thing I like being stuck here, someone might let me out soon";
                case TalkativeAIDuck.ThoughtType.TrashBall:
                    return "Wow, this place is filthy";
                case TalkativeAIDuck.ThoughtType.Weather:
                    return "Who knew ducks are waterproof, rain has nothing on me";
                case TalkativeAIDuck.ThoughtType.ZZZ:
                    return "zzzzzzzzzzzzz";
                case TalkativeAIDuck.ThoughtType.ChatWithDuck:
                    return "I had such a cool chat with another duck today.";
            }

            // Any ThoughtType without a case above lands here, so new enum members show this text
            // until a case is added.
            return "Error: no text for thought type " + type;
        }
    }
    
    /// <summary>
    /// Each need runs from 0 to 1 and starts full at 1. The Add methods clamp, but the public
    /// fields can be written directly without clamping.
    /// </summary>
    [System.Serializable]
    public class Attributes
    {
        public float happiness = 1f;
        public float hunger = 1f;
        public float sleepiness = 1f;
        public float toilet = 1f;

        /// <summary>
        /// One need under 0.05 is enough, even when the other three are full.
        /// </summary>
        public bool inDistress => happiness < 0.05f || hunger < 0.05f || sleepiness < 0.05f || toilet < 0.05f;
        public void AddHappiness(float value) { happiness += value; happiness = happiness.Clamp(0f, 1f); }
        public void AddHunger(float value) { hunger += value; hunger = hunger.Clamp(0f, 1f); }
        public void AddSleepiness(float value) { sleepiness += value; sleepiness = sleepiness.Clamp(0f, 1f); }
        public void AddToilet(float value) { toilet += value; toilet = toilet.Clamp(0f, 1f); }

        /// <summary>
        /// Plain mean of the four needs, which Duck.mood buckets into positive, neutral or
        /// negative.
        /// </summary>
        public float GetAverageAttribute()
        {
            return (happiness + hunger + sleepiness + toilet) / 4f;
        }

        public void ResetAttributes()
        {
            happiness = 1f;
            toilet = 1f;
            sleepiness = 1f;
            hunger = 1f;
        }

        /// <summary>
        /// Overwrites all four needs in place from the given instance.
        /// </summary>
        public void Copy(Attributes attributes)
        {
            happiness = attributes.happiness;
            toilet = attributes.toilet;
            sleepiness = attributes.sleepiness;
            hunger = attributes.hunger;
        }
    }

    [System.Serializable]
    public class Appearance
    {
        /// <summary>
        /// Range only limits the inspector slider; UpdateInspectorPreview clamps to the real
        /// catalogue size.
        /// </summary>
        [Range(0,16)] public int hairId = 0;
        public bool tufts = true;
        public int bodyColourId = 0;
        /// <summary>
        /// hairName, eyeName, tattooName and the preview fields are filled only by
        /// UpdateInspectorPreview and are not copied by Copy.
        /// </summary>
        public string hairName;

        /// <summary>
        /// Filled with the body colour, not a hair colour.
        /// </summary>
        public UnityEngine.Color hairColourPreview;

        [Range(0,11)] public int eyeId = 0;
        public int eyeColourId = 0;

        public string eyeName;

        public Gradient eyeColourPreview;
        public bool crystalPupils = false;
        [Range(0,26)] public int tattooId = 0;
        public UnityEngine.Color tattooColour = UnityEngine.Color.white;
        public string tattooName;

        /// <summary>
        /// Each read builds a new Hair from hairId; changing hairId changes what later reads
        /// return.
        /// </summary>
        public Hair hair => new Hair(hairId);
        public UnityEngine.Color bodyColour => ColourPalette.GetColour(ColourPalette.Palette.BodyColours, bodyColourId);
        public Eye eye => new Eye(eyeId);

        /// <summary>
        /// Built fresh on every read as a two-key gradient: the palette entry fetched with true at
        /// time 0 and the one fetched with false at time 1.
        /// </summary>
        public Gradient eyeColour
        {
            get
            {
                Gradient gradient = new Gradient();
                gradient.colorKeys = new GradientColorKey[]
                {
                    new GradientColorKey(GradientPalette.GetColour(ColourPalette.Palette.EyeColours, eyeColourId, true), 0.0f),
                    new GradientColorKey(GradientPalette.GetColour(ColourPalette.Palette.EyeColours, eyeColourId, false), 1.0f)
                };

                return gradient;
            }
        }
        public Tattoo tattoo => new Tattoo(tattooId);

        /// <summary>
        /// Duck's equipment bonus methods count an item only when its id is above -1.
        /// </summary>
        public Hat hat = new Hat();
        public Costume costume = new Costume();
        public Shoe shoe = new Shoe();

        /// <summary>
        /// Clamps each id to its catalogue count minus one, then refreshes the matching name and
        /// preview field from the clamped id.
        /// </summary>
        void UpdateInspectorPreview()
        {
            hairId = hairId.Clamp(0, (new Hair(0).GetCount()) - 1);
            hairName = new Hair(hairId).name;

            bodyColourId = bodyColourId.Clamp(0, ColourPalette.GetPaletteSize(ColourPalette.Palette.BodyColours) - 1);
            hairColourPreview = bodyColour;

            eyeId = eyeId.Clamp(0, new Eye(0).GetCount() - 1);
            eyeName = new Eye(eyeId).name;

            eyeColourId = eyeColourId.Clamp(0, GradientPalette.GetPaletteSize(ColourPalette.Palette.EyeColours) - 1);
            eyeColourPreview = eyeColour;

            tattooId = tattooId.Clamp(0, new Tattoo(0).GetCount() - 1);
            tattooName = new Tattoo(tattooId).name;
        }

        /// <summary>
        /// Integer Random.Range excludes its upper bound, so each id can be any index from 0 to
        /// count-1. A coin flip decides whether the tattoo is random or 0, and another decides
        /// whether the tattoo colour is blended at 0.5 toward black or toward white. All three
        /// clothing slots are reset to default items.
        /// </summary>
        public void RandomiseNaked()
        {
            hairId = UnityEngine.Random.Range(0, new Hair(0).GetCount());
            bodyColourId = UnityEngine.Random.Range(0, ColourPalette.GetPaletteSize(ColourPalette.Palette.BodyColours));
            eyeId = UnityEngine.Random.Range(0, new Eye(0).GetCount());
            eyeColourId = UnityEngine.Random.Range(0, GradientPalette.GetPaletteSize(ColourPalette.Palette.EyeColours));
            tattooId = UnityEngine.Random.value > 0.5f ? UnityEngine.Random.Range(0, new Tattoo(0).GetCount()) : 0;
            tattooColour = 0.5f.Lerp(ColourPalette.GetColour(ColourPalette.Palette.BodyColours, bodyColourId), UnityEngine.Random.value > 0.5f ? UnityEngine.Color.black : UnityEngine.Color.white);
            costume = new Costume();
            hat = new Hat();
            shoe = new Shoe();
        }

        /// <summary>
        /// Clothing is rebuilt from each item's id and colourId so the copy shares no item objects
        /// with the source. Fields not set here, such as tufts, crystalPupils, the names and the
        /// previews, keep their defaults in the copy.
        /// </summary>
        public Appearance Copy()
        {
            Appearance appearance = new Appearance();

            appearance.hairId = this.hairId;
            appearance.bodyColourId = this.bodyColourId;
            appearance.eyeId = this.eyeId;
            appearance.eyeColourId = this.eyeColourId;
            appearance.tattooId = this.tattooId;
            appearance.tattooColour = this.tattooColour;

            appearance.costume = new Costume(this.costume.id);
            appearance.costume.colourId = this.costume.colourId;
            appearance.hat = new Hat(this.hat.id);
            appearance.hat.colourId = this.hat.colourId;
            appearance.shoe = new Shoe(this.shoe.id);
            appearance.shoe.colourId = this.shoe.colourId;
            
            return appearance;
        }
        
        /// <summary>
        /// The body is randomised first, and then clothing is drawn from 0 to count-2, because
        /// integer Random.Range excludes count-1. For example, a catalogue of 5 hats gives ids 0 to
        /// 3.
        /// </summary>
        public void RandomiseClothed()
        {
            RandomiseNaked();
            hat = new Hat(Random.Range(0, new Hat(0).GetCount() - 1));
            costume = new Costume(Random.Range(0, new Costume(0).GetCount() - 1));
            shoe = new Shoe(Random.Range(0, new Shoe(0).GetCount() - 1));
        }

        public static Appearance RandomAppearance()
        {
            Appearance appearance = new Appearance();
            appearance.RandomiseNaked();
            
            return appearance;
        }

        /// <summary>
        /// Same clothing ranges as RandomiseClothed, but applied to a new instance.
        /// </summary>
        public static Appearance RandomAppearanceWithClothes()
        {
            Appearance appearance = RandomAppearance();
            appearance.hat = new Hat(Random.Range(0, new Hat(0).GetCount() - 1));
            appearance.costume = new Costume(Random.Range(0, new Costume(0).GetCount() - 1));
            appearance.shoe = new Shoe(Random.Range(0, new Shoe(0).GetCount() - 1));

            return appearance;
        }
    }

    [System.Serializable]
    public class Stat
    {
        /// <summary>
        /// The cap covers the XP for level 100, which is 5225.01.
        /// </summary>
        [Range(0, 5250)] public float xp;
        public Duck.Stats.Grade grade;

        /// <summary>
        /// The getter inverts xp = 10L + (0.65L)^2 + 0.01 with the quadratic formula and floors the
        /// result. The setter writes the XP at the exact start of the level, capped at 100.
        /// Example: level 10 stores 100 + 42.25 + 0.01 = 142.26, and reading it back gives (-10 +
        /// sqrt(100 + 240.42)) / 0.845 ≈ 10.0005, which floors to 10. The +0.01 keeps float error
        /// from flooring to 9.
        /// </summary>
        public int level
        {
            get { return Mathf.FloorToInt((-10f + Mathf.Sqrt(100f + 1.69f * xp)) / 0.845f); }
            set { xp = 10 * Mathf.Min(value, 100) + Mathf.Min(value, 100) * 0.65f * (Mathf.Min(value, 100) * 0.65f) + 0.01f; }
        }

        /// <summary>
        /// Going through the level setter resets XP to the start of the new level, so any progress
        /// inside the current level is lost. The sum is clamped to 0..100.
        /// </summary>
        public void AddLevel(int level)
        {
            this.level = (this.level + level).Clamp(0,100);
        }

        /// <summary>
        /// Grade E..S gives a multiplier of 10 to 20. Example: grade B (3) at level 12 gives (6 +
        /// 10) × 12 = 192.
        /// </summary>
        public float skillPoints => (((int)grade) * 2 + 10) * level;

        private string GetXpLabel()
        {
            return "XP (Level " + level + ")";
        }
        
        public Stat()
        {
            
        }

        /// <summary>
        /// Level is set through the setter, so xp becomes the threshold for that level.
        /// </summary>
        public Stat(int level, Duck.Stats.Grade grade)
        {
            this.level = level;
            this.grade = grade;
        }
    }

    [System.Serializable]
    public class Stats
    {
        /// <summary>
        /// The integer values 0..5 feed the skill point multiplier, so the order of these grades
        /// matters.
        /// </summary>
        public enum Grade { E, D, C, B, A, S }

        public static Color GetSkillColour(Skill skill) => Duck.GetSkillColour(skill);

        public Stats()
        {
        }

        /// <summary>
        /// Each tuple is written to the field of the same name. Callers must pass the tuples in
        /// this parameter order, which puts flying before swimming.
        /// </summary>
        public Stats((int, Grade) running, (int, Grade) flying, (int, Grade) swimming, (int, Grade) climbing, (int, Grade) jumping, (int, Grade) balancing, (int, Grade) energy)
        {
            this.running.level = running.Item1;
            this.running.grade = running.Item2;
            this.swimming.level = swimming.Item1;
            this.swimming.grade = swimming.Item2;
            this.flying.level = flying.Item1;
            this.flying.grade = flying.Item2;
            this.climbing.level = climbing.Item1;
            this.climbing.grade = climbing.Item2;
            this.jumping.level = jumping.Item1;
            this.jumping.grade = jumping.Item2;
            this.balancing.level = balancing.Item1;
            this.balancing.grade = balancing.Item2;
            this.energy.level = energy.Item1;
            this.energy.grade = energy.Item2;
        }
        
        public float GetSkillPoints(Grade grade, int level)
        {
            return (((int)grade) * 2 + 10) * level;
        }

        public float GetSkillPoints(Skill skill)
        {
            return GetSkillPoints(GetStat(skill).grade, GetLevel(skill));
        }
        
        /// <summary>
        /// Same curve as Stat.level, but without the level 100 cap.
        /// </summary>
        public int GetLevel(float xp)
        {
            return Mathf.FloorToInt((-10f + Mathf.Sqrt(100f + 1.69f * xp)) / 0.845f);
        }

        public float GetXp(int level)
        {
            return 10 * level + level * 0.65f * (level * 0.65f) + 0.01f;
        }

        public int GetLevel(Skill skill)
        {
            return GetStat(skill).level;
        }

        public float GetXp(Skill skill)
        {
            return GetStat(skill).xp;
        }

        /// <summary>
        /// The gap works out to 10 + 0.4225 × (2L + 1). At level 10, 161.1325 - 142.26 = 18.8725.
        /// </summary>
        public float GetXPGapAtLevel(Skill skill)
        {
            return GetXp(GetLevel(skill) + 1) - GetXp(GetLevel(skill));
        }
        
        public Stat running = new Stat();
        public Stat flying = new Stat();
        public Stat swimming = new Stat();
        public Stat climbing = new Stat();
        public Stat jumping = new Stat();
        public Stat balancing = new Stat();
        public Stat energy = new Stat();

        /// <summary>
        /// A new array is built on every access, but it holds the live Stat objects, so changing an
        /// element changes this Stats.
        /// </summary>
        public Stat[] allStats => new Stat[7] { running, swimming, flying, climbing, jumping, balancing, energy };

        public Stat GetStat(Skill skill)
        {
            return allStats[(int)skill];
        }

        /// <summary>
        /// Uses a strict comparison, so on a tie the skill earliest in enum order wins, starting
        /// from Running. Energy is included.
        /// </summary>
        public Skill GetSkillWithHighestSkillPoints()
        {
            Skill returnSkill = Skill.Running;
            float skillPoints = GetSkillPoints(returnSkill);

            foreach (Skill skill in System.Enum.GetValues(typeof(Skill)))
            {
                float newSkillPoints = GetSkillPoints(skill);
                if (newSkillPoints > skillPoints)
                {
                    skillPoints = newSkillPoints;
                    returnSkill = skill;
                }
            }

            return returnSkill;
        }

        /// <summary>
        /// Adds up all seven skills, Energy included.
        /// </summary>
        public int GetTotalLevel()
        {
            int level = 0;
            
            foreach (Skill skill in System.Enum.GetValues(typeof(Skill)).Cast<Skill>())
            {
                level += GetLevel(skill);
            }

            return level;
        }

        /// <summary>
        /// True as soon as any skill other than Energy is higher here than in the other stats.
        /// </summary>
        public bool CanTeach(Stats stats)
        {
            foreach (Skill skill in System.Enum.GetValues(typeof(Skill)).Cast<Skill>())
            {
                if (skill != Skill.Energy && GetLevel(skill) > stats.GetLevel(skill))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Compares only the net total over the six non-Energy skills, so this can be true while
        /// several single skills are worse.
        /// </summary>
        public bool HasBetterOverallStats(Stats stats)
        {
            return GetSkillDifference(stats) > 0;
        }

        /// <summary>
        /// Only swimming, balancing, climbing, flying and running are compared; jumping and energy
        /// never appear in the list. Returns whether the list is non-empty.
        /// </summary>
        public static bool GetAllBetterSkills(Stats baseStats, Stats comparisonStats, out List<Skill> returnSkills) 
        {
            returnSkills = new List<Skill>();
            
            if(baseStats.swimming.level > comparisonStats.swimming.level) returnSkills.Add(Skill.Swimming);
            if(baseStats.balancing.level > comparisonStats.balancing.level) returnSkills.Add(Skill.Balancing);
            if(baseStats.climbing.level > comparisonStats.climbing.level) returnSkills.Add(Skill.Climbing);
            if(baseStats.flying.level > comparisonStats.flying.level) returnSkills.Add(Skill.Flying);
            if(baseStats.running.level > comparisonStats.running.level) returnSkills.Add(Skill.Running);

            return returnSkills.Count > 0;
        }

        /// <summary>
        /// Example: +3 running and -1 swimming, with the rest equal, gives 2. Energy is skipped.
        /// </summary>
        public int GetSkillDifference(Stats stats)
        {
            int skillDifference = 0;
         
            foreach (Skill skill in System.Enum.GetValues(typeof(Skill)).Cast<Skill>()) 
            {
                if(skill != Skill.Energy)
                    skillDifference += GetLevel(skill) - stats.GetLevel(skill);
            }

            return skillDifference;
        }

        public int totalLevel => GetTotalLevel();

        /// <summary>
        /// The float Random.Range includes both ends, so each level is rounded from base ±
        /// maxOffset with a floor at zero. With base 20 and offset 5, levels fall in 15..25. The
        /// level setter caps them at 100. Each grade is drawn on its own from the six grades.
        /// </summary>
        public static Stats RandomStats(int baseLevel, float maxOffset = 5f) 
        {
            Stats stats = new Stats();

            stats.running.level = (baseLevel + Random.Range(-maxOffset, maxOffset)).Max(0).RoundToInt();
            stats.swimming.level = (baseLevel + Random.Range(-maxOffset, maxOffset)).Max(0).RoundToInt();
            stats.flying.level = (baseLevel + Random.Range(-maxOffset, maxOffset)).Max(0).RoundToInt();
            stats.climbing.level = (baseLevel + Random.Range(-maxOffset, maxOffset)).Max(0).RoundToInt();
            stats.jumping.level = (baseLevel + Random.Range(-maxOffset, maxOffset)).Max(0).RoundToInt();
            stats.balancing.level = (baseLevel + Random.Range(-maxOffset, maxOffset)).Max(0).RoundToInt();
            stats.energy.level = (baseLevel + Random.Range(-maxOffset, maxOffset)).Max(0).RoundToInt();

            stats.running.grade = GetRandomGrade();
            stats.swimming.grade = GetRandomGrade();
            stats.flying.grade = GetRandomGrade();
            stats.climbing.grade = GetRandomGrade();
            stats.jumping.grade = GetRandomGrade();
            stats.balancing.grade = GetRandomGrade();
            stats.energy.grade = GetRandomGrade();

            return stats;
        }

        /// <summary>
        /// Fully reproducible from the seed, because the grade seeds also come from the same
        /// generator. System.Random.Next excludes its upper bound, so with base 20 and offset 5 the
        /// levels fall in 15..24.
        /// </summary>
        public static Stats RandomStats(int baseLevel, int maxOffset, int seed) 
        {
            System.Random r = new System.Random(seed);
            Stats stats = new Stats();
            stats.running.level = (baseLevel + r.Next(-maxOffset, maxOffset)).Max(0);
            stats.swimming.level = (baseLevel + r.Next(-maxOffset, maxOffset)).Max(0);
            stats.flying.level = (baseLevel + r.Next(-maxOffset, maxOffset)).Max(0);
            stats.climbing.level = (baseLevel + r.Next(-maxOffset, maxOffset)).Max(0);
            stats.jumping.level = (baseLevel + r.Next(-maxOffset, maxOffset)).Max(0);
            stats.balancing.level = (baseLevel + r.Next(-maxOffset, maxOffset)).Max(0);
            stats.energy.level = (baseLevel + r.Next(-maxOffset, maxOffset)).Max(0);

            stats.running.grade = GetRandomGrade(r.Next());
            stats.swimming.grade = GetRandomGrade(r.Next());
            stats.flying.grade = GetRandomGrade(r.Next());
            stats.climbing.grade = GetRandomGrade(r.Next());
            stats.jumping.grade = GetRandomGrade(r.Next());
            stats.balancing.grade = GetRandomGrade(r.Next());
            stats.energy.grade = GetRandomGrade(r.Next());

            return stats;
        }

        /// <summary>
        /// Gives the fraction of the way to the next level. Example: 150 XP at level 10 gives (150
        /// - 142.26) / 18.8725 ≈ 0.41.
        /// </summary>
        public float GetProgressThroughCurrentLevel(Skill skill)
        {
            Stat stat = GetStat(skill);
            float upperXPRequirement = GetXp(stat.level + 1) - GetXp(stat.level);
            return (stat.xp - GetXp(stat.level)) / upperXPRequirement;
        }

        /// <summary>
        /// Returns only the item's own value for the skill; the duck's level is not used.
        /// </summary>
        public int GetEquipmentAdjustedLevel(Skill skill, EquippableItem equippableItem)
        {
            return equippableItem.stats.ForSkill(skill);
        }

        /// <summary>
        /// Applies the duck's grade multiplier to the item's value. Example: grade A (18×) with an
        /// item value of 3 gives 54.
        /// </summary>
        public float GetEquipmentAdjustedSkillPoints(Skill skill, EquippableItem equippableItem)
        {
            return GetSkillPoints(GetStat(skill).grade, equippableItem.stats.ForSkill(skill));
        }

        /// <summary>
        /// True only when all seven grades are S.
        /// </summary>
        public bool MaxedOutGrades()
        {
            return new Grade[7] { running.grade, swimming.grade, flying.grade, climbing.grade, jumping.grade, balancing.grade, energy.grade }.All(g => g == Grade.S);
        }

        public int HighestLevel()
        {
            return new int[7] { running.level, swimming.level, flying.level, climbing.level, jumping.level, balancing.level, energy.level }.Max();
        }
    }

    private static Stats.Grade GetRandomGrade()
    {
        return System.Enum.GetValues(typeof(Stats.Grade)).Cast<Stats.Grade>().Random();
    }
    
    /// <summary>
    /// A new generator is made from the seed, so the same seed always gives the same grade out of
    /// the six.
    /// </summary>
    private static Stats.Grade GetRandomGrade(int seed)
    {
        System.Random r = new System.Random(seed);
        IEnumerable<Stats.Grade> allGrades = System.Enum.GetValues(typeof(Stats.Grade)).Cast<Stats.Grade>();
        return allGrades.ElementAt(r.Next(allGrades.Count()));
    }

    [System.Serializable]
    public class FriendProgression
    {
        public int duckId;
        /// <summary>
        /// Added to by AddFriendship with no clamp; a value of 1 or more means friends, as
        /// AreFriends reads it.
        /// </summary>
        public float progression;
        /// <summary>
        /// Set only when AddFriendship pushes an existing entry to 1 or more.
        /// </summary>
        public bool isFriend;
    }
    

    public float timeLastSelected;
    /// <summary>
    /// Stays -1 until an id is assigned; RandomDuck uses the static counter for it.
    /// </summary>
    public int id = -1;
    public string name = "Unnamed Duck";
    public Appearance appearance = new Appearance();
    public Stats stats = new Stats();
    public Attributes attributes = new Attributes();
    public Thoughts thoughts = new Thoughts();
    public List<FriendProgression> friendProgressions = new List<FriendProgression>();
    public WorldMap.Area homeArea;
    /// <summary>
    /// Example: needs of 1, 0.5, 0.5 and 0.2 average 0.55, which is above 0.4 but not above 0.6, so
    /// the mood is Neutral.
    /// </summary>
    internal TalkativeAIDuck.ThoughtPositivity mood { get {
            {
                float average = attributes.GetAverageAttribute();
                if (average > 0.6f) return TalkativeAIDuck.ThoughtPositivity.Positive;
                if (average > 0.4f) return TalkativeAIDuck.ThoughtPositivity.Neutral;
                return TalkativeAIDuck.ThoughtPositivity.Negative;
            }
        }
    }

    /// <summary>
    /// Neutral mood, like any other value that has no case here, gives white.
    /// </summary>
    internal Color moodColour
    {
        get
        {
            switch (mood)
            {
                case TalkativeAIDuck.ThoughtPositivity.Positive:
                    return new Color(0.9359085f, 0.9433962f, 0.5740477f, 1f);
                case TalkativeAIDuck.ThoughtPositivity.Negative:
                    return new Color(0.572549f, 0.7066587f, 0.945098f, 1f);
            }

            return Color.white;
        }
    }

    public class Animation
    {
        
    }

    /// <summary>
    /// The switch has no default arm, so a value outside the seven Skill members throws a
    /// SwitchExpressionException.
    /// </summary>
    public static Color GetSkillColour(Skill skill)
    {
        return skill switch
        {
            Skill.Running => "f27438".HexToColor(),
            Skill.Swimming => "5598f0".HexToColor(),
            Skill.Flying => "755edc".HexToColor(),
            Skill.Climbing => "929292".HexToColor(),
            Skill.Jumping => "e3b545".HexToColor(),
            Skill.Balancing => "cf57af".HexToColor(),
            Skill.Energy => "7cbf3e".HexToColor()
        };
    }

    public static UnityEngine.Color GetSkillColourLight(Skill skill)
    {
        return skill switch
        {
            Skill.Running => "f9be43".HexToColor(),
            Skill.Swimming => "68d7ff".HexToColor(),
            Skill.Flying => "bc8aff".HexToColor(),
            Skill.Climbing => "cfcfcf".HexToColor(),
            Skill.Jumping => "ead758".HexToColor(),
            Skill.Balancing => "ee94e0".HexToColor(),
            Skill.Energy => "68e55d".HexToColor()
        };
    }






    /// <summary>
    /// The static counter is incremented before use, so the first duck made in a run gets id 1. The
    /// home area is drawn from every WorldMap.Area value.
    /// </summary>
    public static Duck RandomDuck(int baseLevel = 20)
    {
        WorldMap.Area[] areas = (WorldMap.Area[])System.Enum.GetValues(typeof(WorldMap.Area));
        
        randomId++;
        return new Duck()
        {
            id = randomId,
            name = DuckNameGenerator.GetRandomDuckName(),
            appearance = Appearance.RandomAppearance(),
            stats = Stats.RandomStats(baseLevel),
            homeArea = areas.Random()
        };
    }

    /// <summary>
    /// Shared by every RandomDuck call and starts at 0 each time the program runs.
    /// </summary>
    private static int randomId = 0;

    
    /// <summary>
    /// Ties follow GetSkillWithHighestSkillPoints, so the skill earlier in enum order wins.
    /// </summary>
    public string GetDuckAffinity()
    {
        Skill skill = stats.GetSkillWithHighestSkillPoints();

        return skill switch
        {
            Skill.Running => "Runner",
            Skill.Swimming => "Swimmer",
            Skill.Flying => "Flyer",
            Skill.Climbing => "Climber",
            Skill.Jumping => "Jumper",
            Skill.Balancing => "Balancer",
            Skill.Energy => "Energizer",
            _ => "Undefined"
        };
    }
    
    /// <summary>
    /// Adds the item values for the skill from each equipped slot (id above -1).
    /// </summary>
    public int GetEquipmentLevelBonus(Skill skill)
    {
        int returnBonus = 0;
        if (appearance.costume.id > -1)
        {
            returnBonus += stats.GetEquipmentAdjustedLevel(skill, appearance.costume);
        }

        if (appearance.hat.id > -1)
        {
            returnBonus += stats.GetEquipmentAdjustedLevel(skill, appearance.hat);
        }

        if (appearance.shoe.id > -1)
        {
            returnBonus += stats.GetEquipmentAdjustedLevel(skill, appearance.shoe);
        }

        return returnBonus;
    }
    
    /// <summary>
    /// Each slot is scaled by the duck's own grade for that skill before the values are summed.
    /// </summary>
    public float GetEquipmentSkillPointsBonus(Skill skill)
    {
        float returnBonus = 0;
        if (appearance.costume.id > -1)
        {
            returnBonus += stats.GetEquipmentAdjustedSkillPoints(skill, appearance.costume);
        }

        if (appearance.hat.id > -1)
        {
            returnBonus += stats.GetEquipmentAdjustedSkillPoints(skill, appearance.hat);
        }

        if (appearance.shoe.id > -1)
        {
            returnBonus += stats.GetEquipmentAdjustedSkillPoints(skill, appearance.shoe);
        }

        return returnBonus;
    }

    /// <summary>
    /// Reads the shared save profile and skips null school slots.
    /// </summary>
    public bool isTrainingInSchool => SaveData.profile.schoolDucks.Any(s => s != null && s.duckId == id);
    
    /// <summary>
    /// Only an existing entry can become a friendship here. A new pair is stored with progression =
    /// value and no threshold check, so a first value of 1 or more makes AreFriends true while
    /// isFriend stays false.
    /// </summary>
    public void AddFriendship(int duckId, float value)
    {
        foreach (var friendProgression in friendProgressions)
        {
            if (friendProgression.duckId == duckId)
            {
                friendProgression.progression += value;
                if (friendProgression.progression >= 1 && friendProgression.isFriend == false)
                {
                    friendProgression.isFriend = true;
                    
                    // Names are collected in flock order, not in this-duck/other-duck order. Both
                    // ducks must be in the flock, or names[1] is out of range.
                    List<string> names = new List<string>();
                    foreach (Duck flockDuck in SaveData.profile.flockDucks)
                    {
                        if(flockDuck.id == duckId) names.Add(flockDuck.name);
                        if(flockDuck.id == id) names.Add(flockDuck.name);
                    }

                    // The notification is skipped when the other duck has already marked this duck
                    // as a friend, so a pair is announced only once. First throws if the other
                    // duck is not in the flock.
                    if (SaveData.profile.flockDucks.First(d => d.id == friendProgression.duckId).friendProgressions.All(fp => fp.duckId != id || !fp.isFriend))
                        NotificationsManager.instance.PushNotificationImmediately(NotificationData.NotificationType.DuckBefriendsDuck, names[0], names[1]);
                }

                return;
            }
        }

        friendProgressions.Add(new FriendProgression() { duckId = duckId, progression = value});
    }

    /// <summary>
    /// Checks only the first matching entry and uses progression, not isFriend.
    /// </summary>
    public bool AreFriends(int duckId)
    {
        foreach (FriendProgression friendProgression in friendProgressions)
        {
            if (friendProgression.duckId == duckId)
            {
                return friendProgression.progression >= 1;
            }
        }

        return false;
    }
    
    public enum AttributesEnum { Happiness, Hunger, Sleepiness, Toilet }
}
