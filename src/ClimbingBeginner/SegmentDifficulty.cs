namespace ClimbingBeginner
{
    /// <summary>
    /// A segment's difficulty band, rolled from 0 to 2.
    /// </summary>
    public enum SegmentDifficulty
    {
        Easy,
        Medium,
        Hard
    }
}
