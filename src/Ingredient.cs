/// <summary>
/// Abstract stackable item that derives the cooking level requirement from its id. For a Crop, ids
/// 0 and 1 both give 1 and any higher id gives the id itself; for any other ingredient the level is
/// id + 1, so id 4 gives 5.
/// </summary>
public abstract class Ingredient : StackableItem
{
    protected Ingredient(int id, int stackCount) : base(id, stackCount) { }

    public int GetLevelRequiredForCooking()
    {
        if (this is Crop)
        {
            return id == 0 ? 1 : id;
        }
        else
        {
            return id + 1;
        }
    }
}
