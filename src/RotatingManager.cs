/*
 * Rotating obstacle that, on Awake, picks three roller arms and one intermediate post at random
 * (repeats are possible) and sets each active or inactive by coin flip. HidePosts turns all posts
 * off.
 */
using Sirenix.Utilities;
using UnityEngine;
using Mivoza;

public class RotatingManager : Rotate
{
    public GameObject[] intermediatePosts;

    public GameObject[] rollerArms;

    protected override void Awake()
    {
        base.Awake();
        rollerArms.Random().SetActive(RandomExtended.RandomBool());
        rollerArms.Random().SetActive(RandomExtended.RandomBool());
        rollerArms.Random().SetActive(RandomExtended.RandomBool());
        intermediatePosts.Random().SetActive(RandomExtended.RandomBool());
    }

    public void HidePosts()
    {
        intermediatePosts.ForEach(x => x.gameObject.SetActive(false));
    }
}
