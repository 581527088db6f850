/*
 * Defines the base for items, which holds an id and takes name and description from abstract
 * getters. Alongside it are plain serialisable classes for item data read from JSON: a list
 * wrapper, a per-item record of price, name, description and stats, and the stats as six per-skill
 * bonuses.
 */
using System;
using System.Linq;
using UnityEngine;

using UnityEngine.SceneManagement;
using Mivoza;

#pragma warning disable 0612
[Serializable]
public abstract class Item
{
    public int id;

    public string name => GetName();
    public string description => GetDescription();

    public abstract string GetName();

    public abstract string GetDescription();

    protected Item(int id)
    {
        this.id = id;
    }
}

[Serializable]
public class ItemInfos
{
    public ItemInfo[] itemInfos;
}

[Serializable]
public class ItemInfo
{
    public int id;
    public int price;
    public string name;
    public string description;
    public ItemStats stats;
}


[Serializable]
public class ItemStats
{
    public int f;
    public int r;
    public int s;
    public int c;
    public int j;
    public int b;

    /// <summary>
    /// Counts only positive bonuses: f 2, s 1 and the rest 0 gives 2.
    /// </summary>
    public int statCount => new[] { f, r, s, c, j, b }.Count(i => i > 0);

    public int ForSkill(Duck.Skill skill)
    {
        switch (skill)
        {
            case Duck.Skill.Running:
                return r;
            case Duck.Skill.Swimming:
                return s;
            case Duck.Skill.Flying:
                return f;
            case Duck.Skill.Climbing:
                return c;
            case Duck.Skill.Jumping:
                return j;
            case Duck.Skill.Balancing:
                return b;
            default:
                return 0;
        }
    }

    /// <summary>
    /// Declared with new, so it hides object.ToString and runs only when the static type is
    /// ItemStats. Lists the positive skills in a fixed order, one per line; r 3 gives "Running:
    /// +3\n".
    /// </summary>
    public new string ToString()
    {
        return GetString(Duck.Skill.Running) + GetString(Duck.Skill.Swimming)
            + GetString(Duck.Skill.Flying) + GetString(Duck.Skill.Climbing) + GetString(Duck.Skill.Jumping) + GetString(Duck.Skill.Balancing);
    }

    private string GetString(Duck.Skill skill)
    {
        var f = ForSkill(skill);
        if (f <= 0) return "";
        return $"{skill}: +{f}" + "\n";
    }
}
