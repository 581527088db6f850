/// <summary>
/// What a flock object satisfies for a duck: one of its attributes, an activity, or a resource.
/// Utility items and the need data lists are matched by value, not by position.
/// </summary>
public enum FlockNeed
{
    Other,
    Happiness,
    Hunger,
    Sleep,
    Toilet,
    HungerEnergy,
    Construction,
    Speaking,
    Training,
    Food,
    Lumber,
    Hardwood,
    Flower,
    Sunflower,
    Ruby,
    Gold,
    JellyCoin
}
