namespace ClimbingBeginner
{
    /// <summary>
    /// Which part of the duck a gripper belongs to.
    /// </summary>
    public enum GripperPosition
    {
        FrontWing,
        BackWing,
        Mouth
    }
}
