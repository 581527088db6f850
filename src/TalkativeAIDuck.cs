using UnityEngine;

public class TalkativeAIDuck : DuckAI
{
    public enum ThoughtType
    {
        Amazed,
        Angry,
        Bad,
        ChatWithDuck,
        Chopping,
        Confused,
        Cross,
        Delicious,
        Distress,
        Farming,
        Good,
        Greet,
        Heartbroken,
        Inaccessible,
        Joy,
        Mining,
        Music,
        SevereNeglect,
        Strong,
        Tick,
        Toilet,
        Trapped,
        TrashBall,
        Weather,
        ZZZ
    }

    public enum ThoughtPositivity
    {
        Negative,
        Neutral,
        Positive
    }
}
