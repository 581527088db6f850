/*
 * Maps each skill to a display name and description read from the "SkillInfo" JSON resource.
 */
using System.Linq;
using UnityEngine;

[System.Serializable]
public class SkillInfos
{
    public SkillInfo[] skillInfos;
}

[System.Serializable]
public class SkillInfo
{
    public Duck.Skill skill;
    public string name, description;

    /// <summary>
    /// Reparses the whole JSON resource on every call and logs it; First throws if no entry matches
    /// the skill.
    /// </summary>
    public static SkillInfo GetInfo(Duck.Skill skill)
    {
        var json = Mivoza.ResourcesCache.LoadTextAsset("SkillInfo").text;
        Debug.Log("Loading SkillInfo text asset: " + json);
        var container = JsonUtility.FromJson<SkillInfos>(json);
        Debug.Log(container);
        Debug.Log(container.skillInfos);
        Debug.Log("Getting skill: " + skill.ToString());
        Debug.Log("Info count: " + container.skillInfos.Count().ToString());
        return container.skillInfos.First(i => i.skill == skill);
    }
}
